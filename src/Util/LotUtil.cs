/*
 * Builds an unsaved hatchery lot, setting both the navigation and the Id of each reference. The
 * code is the series, the lay date as yyMMdd, then the system code followed by the producer code.
 * Series OP, system 2 and producer ES123 give OP-yyMMdd-2ES123, and a missing part leaves its
 * segment empty.
 */
using Shared.Data.Entities;

namespace Shared.Util;

public static class LotUtil
{
    public static Lot CreateHatcheryLot(LotType lotType, string? series, Product product, DateTime layDate, EggProductionSystem? eggProductionSystem, string? eggProducerCode)
    {
        return new Lot
        {
            Code = $"{series}-{layDate:yyMMdd}-{eggProductionSystem?.Code}{eggProducerCode}",
            LotType = lotType,
            LotTypeId = lotType.Id,
            Product = product,
            ProductId = product.Id,
            LayDate = layDate,
            EggProductionSystem = eggProductionSystem,
            EggProductionSystemId = eggProductionSystem?.Id,
            EggProducerCode = eggProducerCode,
        };
    }
}
