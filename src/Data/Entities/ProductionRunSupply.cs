/*
 * One egg supply of a run, naming its production system, pavilion, supplier, lot, status and
 * infeed type. Counting a pack for a run whose Accumulator supply has no pavilion fails.
 */
using Shared.Data.Enums;

namespace Shared.Data.Entities;

public class ProductionRunSupply : BaseEntity
{
    public Guid? ProductionRunId { get; set; }
    public Guid? EggProductionSystemId { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public Guid? PavillionId { get; set; }
    public Location? Pavillion { get; set; }
    public Guid? SupplierId { get; set; }
    public Supplier? Supplier { get; set; }
    public Guid? LotId { get; set; }
    public Lot? Lot { get; set; }
    public Guid? ProductionRunSupplyStatusId { get; set; }
    public ProductionRunSupplyStatus? ProductionRunSupplyStatus { get; set; }
    public InfeedTypeCode InfeedTypeCode { get; set; }
}
