/*
 * Include paths for a run: order documents, packaging and BOM lines down to product type (which
 * ProductionReplenishmentService needs), and supply pavilions and production systems.
 */
namespace Shared.Util;

public static class ProductionRunUtil
{
    public static readonly string[] Includes =
    [
        "ProductionRunProducts.ProductionOrderDocument",
        "ProductionRunProducts.ProductPackaging.ProductPackagingLines.Product.ProductType",
        "ProductionRunProducts.BOM.Lines.Product.ProductType",
        "ProductionRunSupplies.Pavillion",
        "ProductionRunSupplies.EggProductionSystem",
    ];
}
