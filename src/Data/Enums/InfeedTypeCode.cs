/*
 * How a run supply feeds eggs: from an accumulator or from a lot.
 */
namespace Shared.Data.Enums;

public enum InfeedTypeCode
{
    Accumulator,
    Lot
}
