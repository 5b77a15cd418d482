/*
 * Lot type entity; HatcheryId names the seeded hatchery type.
 */
namespace Shared.Data.Entities;

public class LotType : BaseEntity
{
    public static readonly Guid HatcheryId = new("4b1c7e0a-0d52-4f0e-9a55-1a6f3c2b8e01");
}
