/*
 * Location lookup by Id with optional include paths.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface ILocationService
{
    Task<Location?> FindByIdAsync(Guid id, string[]? includes = null);
}
