/*
 * Adds lookup of one production run's supply rows to the base repository.
 */
using Shared.Data.Entities;

namespace Shared.DB.Interfaces;

public interface IProductionRunSupplyRepository : IBaseRepository<ProductionRunSupply>
{
    Task<List<ProductionRunSupply>> GetByProductionRunIdAsync(Guid productionRunId);
}
