/*
 * Product type entity; RawEggId names the seeded raw-egg type.
 */
namespace Shared.Data.Entities;

public class ProductType : BaseEntity
{
    public static readonly Guid RawEggId = new("4b1c7e0a-0d52-4f0e-9a55-1a6f3c2b8e02");
    public string? Code { get; set; }
}
