/*
 * Serves as the base of the entity services. Reads go straight to the repository. SaveAsync adds
 * the entity when its Id is null and updates it otherwise, then raises a created or updated event
 * carrying the saved entity.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;
using Shared.Events;
using Shared.Events.Interfaces;

namespace Shared.DB.Services;

public class DBBaseEntityService<T>(AppDbContext dbContext, IBaseRepository<T> repository, IEntityEventStore entityEventStore) where T : BaseEntity
{
    protected readonly AppDbContext _dbContext = dbContext;
    protected readonly IBaseRepository<T> _repository = repository;
    protected readonly IEntityEventStore _entityEventStore = entityEventStore;

    public Task<T?> FindByIdAsync(Guid id, string[]? includes = null)
    {
        return _repository.FindByIdAsync(id, includes);
    }

    public virtual async Task<T> SaveAsync(T entity)
    {
        if (entity.Id == null)
        {
            // The event is raised only after the write succeeded; a failing save throws before any
            // event.
            var result = await _repository.AddAsync(entity);
            await _entityEventStore.Raise(new EntityCreatedEvent<T>(result));
            return result;
        }
        else
        {
            var result = await _repository.UpdateAsync(entity);
            await _entityEventStore.Raise(new EntityUpdatedEvent<T>(result));
            return result;
        }
    }
}
