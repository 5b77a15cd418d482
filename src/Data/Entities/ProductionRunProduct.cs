/*
 * One product packed by a run, tying it to a production order document, a BOM and a packaging.
 * Quantity is the number of packs counted against it, and ProductionRunId is a bare Id with no
 * navigation back to the run.
 */
namespace Shared.Data.Entities;

public class ProductionRunProduct : BaseEntity
{
    public Guid? ProductionRunId { get; set; }
    public Guid? ProductionOrderDocumentId { get; set; }
    public Document? ProductionOrderDocument { get; set; }
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
    public Guid? BOMId { get; set; }
    public BOM? BOM { get; set; }
    public Guid? ProductPackagingId { get; set; }
    public ProductPackaging? ProductPackaging { get; set; }
    public Guid? ProductionStateId { get; set; }
    public ProductionState? ProductionState { get; set; }
    public double Quantity { get; set; }
}
