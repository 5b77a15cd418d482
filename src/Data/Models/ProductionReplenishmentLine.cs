/*
 * One stock level that a replenishment may draw from.
 */
using Shared.Data.Entities;

namespace Shared.Data.Models;

public class ProductionReplenishmentLine
{
    public required StockLevel StockLevel { get; set; }
}
