/*
 * Include paths for reading a production order with its lot and trade lot, origin, line products
 * and allocation lots.
 */
namespace Shared.Util;

public static class DocumentUtil
{
    public static readonly string[] DocumentOPIncludes =
    [
        "ProductionLot.TradeLot",
        "OriginLocation",
        "DocumentLines.Product",
        "DocumentLines.DocumentLineAllocations.Lot",
    ];
}
