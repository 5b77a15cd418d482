/*
 * Implements the repositories on the shared AppDbContext. Reads go through Query as untracked
 * results with optional include paths. Every write attaches one entity in a chosen state, saves
 * it, and then empties the change tracker.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;

namespace Shared.DB.Repositories;

public class BaseRepository<T>(AppDbContext dbContext) : IBaseRepository<T> where T : BaseEntity
{
    protected readonly AppDbContext _dbContext = dbContext;

    protected IQueryable<T> Query(string[]? includes = null)
    {
        // Identity resolution makes a row reached by several include paths a single instance;
        // include strings are dot-separated navigation paths.
        return (includes ?? []).Aggregate(_dbContext.Set<T>().AsNoTrackingWithIdentityResolution(), (query, include) => query.Include(include));
    }

    public Task<T?> FindByIdAsync(Guid id, string[]? includes = null)
    {
        return Query(includes).FirstOrDefaultAsync(e => e.Id == id);
    }

    public Task<T> AddAsync(T entity) => WriteAsync(entity, EntityState.Added);

    public Task<T> UpdateAsync(T entity) => WriteAsync(entity, EntityState.Modified);

    public Task DeleteAsync(T entity) => WriteAsync(entity, EntityState.Deleted);

    async Task<T> WriteAsync(T entity, EntityState state)
    {
        try
        {
            // Only this entity's state is set, and Modified marks all of its columns as changed.
            _dbContext.Entry(entity).State = state;
            await _dbContext.SaveChangesAsync();
            return entity;
        }
        finally
        {
            // Runs on failure too and detaches everything the shared context tracks, so a later
            // write can attach another instance with the same key.
            _dbContext.ChangeTracker.Clear();
        }
    }
}
