/*
 * Quantity of one product in one lot and handling unit at one location; LocationId has no
 * navigation.
 */
namespace Shared.Data.Entities;

public class StockLevel : BaseEntity
{
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
    public Guid? LotId { get; set; }
    public Lot? Lot { get; set; }
    public Guid? HandlingUnitId { get; set; }
    public HandlingUnit? HandlingUnit { get; set; }
    public Guid? LocationId { get; set; }
    public double Quantity { get; set; }
}
