/*
 * Wraps a ProductionRun for passing to ProductionReplenishmentService.
 */
using Shared.Data.Entities;

namespace Shared.Common.Models;

public class ProductionRunModel(ProductionRun productionRun)
{
    public ProductionRun ProductionRun { get; } = productionRun;
}
