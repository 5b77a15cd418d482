/*
 * Allocates part of a document line to a lot, an origin handling unit and origin and destination
 * locations. It repeats the document Id next to its line Id, and OriginHandlingUnitId is a bare Id
 * with no navigation.
 */
namespace Shared.Data.Entities;

public class DocumentLineAllocation : BaseEntity
{
    public Guid? DocumentId { get; set; }
    public Guid? DocumentLineId { get; set; }
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
    public Guid? UOMId { get; set; }
    public UOM? UOM { get; set; }
    public double Quantity { get; set; }
    public Guid? LotId { get; set; }
    public Lot? Lot { get; set; }
    public Guid? OriginHandlingUnitId { get; set; }
    public Guid? OriginLocationId { get; set; }
    public Location? OriginLocation { get; set; }
    public Guid? DestinationLocationId { get; set; }
    public Location? DestinationLocation { get; set; }
}
