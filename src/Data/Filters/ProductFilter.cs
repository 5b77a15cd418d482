/*
 * Product list filter; a null field applies no condition.
 */
namespace Shared.Data.Filters;

public class ProductFilter
{
    public Guid? ActivityStatusId { get; set; }
    public List<Guid>? ProductTypeIds { get; set; }
    public Guid? EggProductionSystemId { get; set; }
}
