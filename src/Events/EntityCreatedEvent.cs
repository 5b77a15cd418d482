/*
 * Event carrying an entity just created through a service save.
 */
namespace Shared.Events;

public class EntityCreatedEvent<T>(T entity)
{
    public T Entity { get; } = entity;
}
