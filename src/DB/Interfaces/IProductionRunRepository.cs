/*
 * Adds lookups of unfinished production runs, either all of them or those of one egg grader, to
 * the base repository.
 */
using Shared.Data.Entities;

namespace Shared.DB.Interfaces;

public interface IProductionRunRepository : IBaseRepository<ProductionRun>
{
    Task<ProductionRun?> FindUnfinishedByEggGraderIdAsync(Guid eggGraderId, string[]? includes = null);
    Task<List<ProductionRun>> GetUnfinishedAsync(string[]? includes = null);
}
