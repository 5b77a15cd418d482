/*
 * Keeps events in memory: Raise appends synchronously, so Events holds every raised event in order
 * and is never emptied.
 */
using Shared.Events.Interfaces;

namespace Shared.Events;

public class EntityEventStore : IEntityEventStore
{
    public List<object> Events { get; } = [];

    public Task Raise(object entityEvent)
    {
        Events.Add(entityEvent);
        return Task.CompletedTask;
    }
}
