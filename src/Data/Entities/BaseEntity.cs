/*
 * Common base of entities; save code treats a null Id as not yet stored.
 */
namespace Shared.Data.Entities;

public abstract class BaseEntity
{
    public Guid? Id { get; set; }
}
