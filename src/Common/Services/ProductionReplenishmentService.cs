/*
 * Lists the packing materials that a production run's BOMs and packagings need, each with its
 * positive stock at the run's origin location, smallest stock first. The lines' products must have
 * been loaded with their ProductType, as ProductionRunUtil.Includes does. Otherwise every product
 * is filtered out.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Common.Models;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Models;

namespace Shared.Common.Services;

public class ProductionReplenishmentService(AppDbContext dbContext)
{
    private readonly AppDbContext _dbContext = dbContext;

    public async Task<List<ProductionReplenishment>> CalculateReplenishmentsAsync(ProductionRunModel model, Guid? productionRunProductId)
    {
        var productionRun = model.ProductionRun;
        // A null productionRunProductId takes every run product, otherwise only the matching one;
        // a material used by several lines appears once.
        var products = (productionRun.ProductionRunProducts ?? [])
            .Where(prp => productionRunProductId == null || prp.Id == productionRunProductId)
            .SelectMany(prp => (prp.BOM?.Lines ?? []).Select(l => l.Product)
                .Concat((prp.ProductPackaging?.ProductPackagingLines ?? []).Select(l => l.Product)))
            .OfType<Product>()
            .Where(p => p.ProductType?.Code == "packingmaterial")
            .DistinctBy(p => p.Id);

        var replenishments = new List<ProductionReplenishment>();
        foreach (var product in products)
        {
            // Ascending quantity puts small remainders first: stocks of 100 and 20 come back as
            // 20, 100, while zero rows and rows at other locations are skipped.
            var stockLevels = await _dbContext.Set<StockLevel>().AsNoTracking()
                .Include(sl => sl.Lot)
                .Include(sl => sl.HandlingUnit)
                .Where(sl => sl.ProductId == product.Id && sl.LocationId == productionRun.OriginLocationId && sl.Quantity > 0)
                .OrderBy(sl => sl.Quantity)
                .ToListAsync();
            // A material with no stock still gets an entry, with no lines.
            replenishments.Add(new ProductionReplenishment
            {
                Product = product,
                Lines = stockLevels.Select(sl => new ProductionReplenishmentLine { StockLevel = sl }).ToList(),
            });
        }
        return replenishments;
    }
}
