/*
 * Product listing narrowed by a ProductFilter.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;

namespace Shared.Interfaces;

public interface IProductService
{
    Task<List<Product>> GetAllAsync(ProductFilter filter, string[]? includes = null);
}
