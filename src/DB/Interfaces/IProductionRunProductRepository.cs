/*
 * Adds lookup of one production run's product rows to the base repository.
 */
using Shared.Data.Entities;

namespace Shared.DB.Interfaces;

public interface IProductionRunProductRepository : IBaseRepository<ProductionRunProduct>
{
    Task<List<ProductionRunProduct>> GetByProductionRunIdAsync(Guid productionRunId);
}
