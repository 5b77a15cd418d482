/*
 * One document line, either egg input or component, with a product and unit, the ordered quantity
 * beside the quantity actually counted, and its allocations.
 */
using Shared.Data.Enums;

namespace Shared.Data.Entities;

public class DocumentLine : BaseEntity
{
    public Guid? DocumentId { get; set; }
    public DocumentLineType DocumentLineType { get; set; }
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
    public Guid? UOMId { get; set; }
    public UOM? UOM { get; set; }
    public double OrderedQuantity { get; set; }
    public double Quantity { get; set; }
    public List<DocumentLineAllocation>? DocumentLineAllocations { get; set; }
}
