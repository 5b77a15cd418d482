/*
 * Document header, used as a production order: planned and produced quantities, an optional
 * production lot and origin location, and its lines.
 */
namespace Shared.Data.Entities;

public class Document : BaseEntity
{
    public string? Series { get; set; }
    public Guid? ProductionLotId { get; set; }
    public Lot? ProductionLot { get; set; }
    public Guid? OriginLocationId { get; set; }
    public Location? OriginLocation { get; set; }
    public double QuantityPlanned { get; set; }
    public double QuantityProduced { get; set; }
    public List<DocumentLine>? DocumentLines { get; set; }
}
