/*
 * Contract for production-run work: listing unfinished runs, finding one egg grader's unfinished
 * run, saving a run or a single product or supply row of it, and counting one pack for a grader's
 * run, chosen by packaging GTIN.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IProductionRunService
{
    Task<ProductionRun> FindUnfinishedByEggGraderIdAsync(Guid eggGraderId, string[]? includes = null);
    Task<List<ProductionRun>> GetUnfinishedAsync(string[]? includes = null);
    Task<ProductionRun> SaveAsync(ProductionRun productionRun);
    Task SaveProductionRunProductAsync(ProductionRunProduct productionRunProduct);
    Task SaveProductionRunSupplyAsync(ProductionRunSupply productionRunSupply);
    Task<ProductionRun> IncrementProductionRunProductQuantityByEggGraderIdAsync(Guid eggGraderId, string gtin);
}
