/*
 * Event carrying an entity just updated through a service save.
 */
namespace Shared.Events;

public class EntityUpdatedEvent<T>(T entity)
{
    public T Entity { get; } = entity;
}
