/*
 * A production run on an egg grader, with its production system, its origin, destination and
 * packing-center locations, its status, the products it packs and the egg supplies feeding it. A
 * run counts as unfinished while its status Id is anything but ProductionRunStatus.FinishedId,
 * null included.
 */
namespace Shared.Data.Entities;

public class ProductionRun : BaseEntity
{
    public Guid? EggProductionSystemId { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public Guid? OriginLocationId { get; set; }
    public Location? OriginLocation { get; set; }
    public Guid? DestinationLocationId { get; set; }
    public Location? DestinationLocation { get; set; }
    public Guid? EggGraderId { get; set; }
    public EggGrader? EggGrader { get; set; }
    public Guid? ProductionRunStatusId { get; set; }
    public ProductionRunStatus? ProductionRunStatus { get; set; }
    public Guid? PackingCenterLocationId { get; set; }
    public Location? PackingCenterLocation { get; set; }
    public List<ProductionRunProduct>? ProductionRunProducts { get; set; }
    public List<ProductionRunSupply>? ProductionRunSupplies { get; set; }
}
