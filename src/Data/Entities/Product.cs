/*
 * Product master row holding unit, product type, egg production system, activity status and
 * stock-tracking type. ActivityStatusId is a bare Id without navigation.
 */
namespace Shared.Data.Entities;

public class Product : BaseEntity
{
    public Guid? UOMId { get; set; }
    public UOM? UOM { get; set; }
    public Guid? ProductTypeId { get; set; }
    public ProductType? ProductType { get; set; }
    public Guid? EggProductionSystemId { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public Guid? ActivityStatusId { get; set; }
    public Guid? StockTrackingTypeId { get; set; }
    public StockTrackingType? StockTrackingType { get; set; }
}
