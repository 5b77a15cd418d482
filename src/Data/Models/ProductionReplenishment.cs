/*
 * A packing material of a run with its usable stock levels.
 */
using Shared.Data.Entities;

namespace Shared.Data.Models;

public class ProductionReplenishment
{
    public required Product Product { get; set; }
    public List<ProductionReplenishmentLine> Lines { get; set; } = [];
}
