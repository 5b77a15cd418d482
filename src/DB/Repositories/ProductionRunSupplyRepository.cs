/*
 * Loads one production run's supply rows through the base query, untracked and without
 * navigations, matching on the ProductionRunId foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;

namespace Shared.DB.Repositories;

public class ProductionRunSupplyRepository(AppDbContext dbContext) : BaseRepository<ProductionRunSupply>(dbContext), IProductionRunSupplyRepository
{
    public Task<List<ProductionRunSupply>> GetByProductionRunIdAsync(Guid productionRunId)
    {
        return Query().Where(prs => prs.ProductionRunId == productionRunId).ToListAsync();
    }
}
