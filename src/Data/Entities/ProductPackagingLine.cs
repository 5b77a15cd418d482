/*
 * One packaging material line: a product and its quantity per pack.
 */
namespace Shared.Data.Entities;

public class ProductPackagingLine : BaseEntity
{
    public Guid? ProductPackagingId { get; set; }
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
    public double Quantity { get; set; }
}
