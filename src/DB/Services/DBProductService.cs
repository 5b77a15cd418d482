/*
 * Adds a filtered product list to the base entity service, querying the context directly with
 * include paths and no tracking.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DB.Interfaces;
using Shared.Events.Interfaces;
using Shared.Interfaces;

namespace Shared.DB.Services;

public class DBProductService(AppDbContext dbContext, IBaseRepository<Product> repository, IEntityEventStore entityEventStore)
    : DBBaseEntityService<Product>(dbContext, repository, entityEventStore), IProductService
{
    public Task<List<Product>> GetAllAsync(ProductFilter filter, string[]? includes = null)
    {
        var query = (includes ?? []).Aggregate(_dbContext.Set<Product>().AsNoTrackingWithIdentityResolution(), (query, include) => query.Include(include));
        // Each filter field that is set narrows the result, and unset fields impose nothing: with
        // ActivityStatusId and EggProductionSystemId both set, a product matching only one of them
        // is dropped.
        if (filter.ActivityStatusId != null)
        {
            query = query.Where(p => p.ActivityStatusId == filter.ActivityStatusId);
        }
        if (filter.ProductTypeIds != null)
        {
            // Products without a type never match, and an empty ProductTypeIds list matches no
            // product.
            query = query.Where(p => p.ProductTypeId != null && filter.ProductTypeIds.Contains(p.ProductTypeId.Value));
        }
        if (filter.EggProductionSystemId != null)
        {
            query = query.Where(p => p.EggProductionSystemId == filter.EggProductionSystemId);
        }
        return query.ToListAsync();
    }
}
