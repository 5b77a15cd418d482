/*
 * Bill of materials with a fresh-egg quantity and component lines.
 */
namespace Shared.Data.Entities;

public class BOM : BaseEntity
{
    public double FreshEggQuantity { get; set; }
    public List<BOMLine>? Lines { get; set; }
}
