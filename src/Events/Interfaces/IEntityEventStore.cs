/*
 * Sink for the entity events that services raise after saving.
 */
namespace Shared.Events.Interfaces;

public interface IEntityEventStore
{
    Task Raise(object entityEvent);
}
