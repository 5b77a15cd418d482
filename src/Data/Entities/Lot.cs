/*
 * A stock lot with code, lay date, origin production system and producer code, lot type and
 * product; TradeLot links it to another lot.
 */
namespace Shared.Data.Entities;

public class Lot : BaseEntity
{
    public string? Code { get; set; }
    public Guid? TradeLotId { get; set; }
    public Lot? TradeLot { get; set; }
    public DateTime LayDate { get; set; }
    public Guid? EggProductionSystemId { get; set; }
    public EggProductionSystem? EggProductionSystem { get; set; }
    public string? EggProducerCode { get; set; }
    public Guid? LotTypeId { get; set; }
    public LotType? LotType { get; set; }
    public Guid? ProductId { get; set; }
    public Product? Product { get; set; }
}
