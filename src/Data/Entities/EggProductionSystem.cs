/*
 * Egg production system; its Code goes into hatchery lot codes.
 */
namespace Shared.Data.Entities;

public class EggProductionSystem : BaseEntity
{
    public string? Code { get; set; }
}
