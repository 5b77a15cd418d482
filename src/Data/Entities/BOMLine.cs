/*
 * One component line of a BOM: a product and its quantity.
 */
namespace Shared.Data.Entities;

public class BOMLine : BaseEntity
{
    public Guid? BOMId { get; set; }
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
    public double ProductQuantity { get; set; }
}
