/*
 * Loads one production run's product rows through the base query, untracked and without
 * navigations, matching on the ProductionRunId foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;

namespace Shared.DB.Repositories;

public class ProductionRunProductRepository(AppDbContext dbContext) : BaseRepository<ProductionRunProduct>(dbContext), IProductionRunProductRepository
{
    public Task<List<ProductionRunProduct>> GetByProductionRunIdAsync(Guid productionRunId)
    {
        return Query().Where(prp => prp.ProductionRunId == productionRunId).ToListAsync();
    }
}
