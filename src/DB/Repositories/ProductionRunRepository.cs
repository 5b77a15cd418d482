/*
 * Finds production runs whose status is not Finished, either all of them or one for a given egg
 * grader, with optional include paths.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;

namespace Shared.DB.Repositories;

public class ProductionRunRepository(AppDbContext dbContext) : BaseRepository<ProductionRun>(dbContext), IProductionRunRepository
{
    public Task<ProductionRun?> FindUnfinishedByEggGraderIdAsync(Guid eggGraderId, string[]? includes = null)
    {
        // A run with no status counts as unfinished, because EF Core's default null semantics
        // treat null as different from FinishedId; with several unfinished runs for a grader, the
        // one returned is not ordered.
        return Query(includes).FirstOrDefaultAsync(pr => pr.EggGraderId == eggGraderId && pr.ProductionRunStatusId != ProductionRunStatus.FinishedId);
    }

    public Task<List<ProductionRun>> GetUnfinishedAsync(string[]? includes = null)
    {
        return Query(includes).Where(pr => pr.ProductionRunStatusId != ProductionRunStatus.FinishedId).ToListAsync();
    }
}
