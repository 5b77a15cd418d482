/*
 * Single-entity persistence for BaseEntity types: lookup by Id with include paths, plus add,
 * update and delete.
 */
using Shared.Data.Entities;

namespace Shared.DB.Interfaces;

public interface IBaseRepository<T> where T : BaseEntity
{
    Task<T?> FindByIdAsync(Guid id, string[]? includes = null);
    Task<T> AddAsync(T entity);
    Task<T> UpdateAsync(T entity);
    Task DeleteAsync(T entity);
}
