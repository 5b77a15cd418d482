/*
 * Lot type lookup by Id with optional include paths.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface ILotTypeService
{
    Task<LotType?> FindByIdAsync(Guid id, string[]? includes = null);
}
