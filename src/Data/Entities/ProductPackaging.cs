/*
 * A packaging identified by GTIN, with a unit count and material lines.
 */
namespace Shared.Data.Entities;

public class ProductPackaging : BaseEntity
{
    public string? GTIN { get; set; }
    public double Quantity { get; set; }
    public List<ProductPackagingLine>? ProductPackagingLines { get; set; }
}
