/*
 * Handling unit entity referenced by stock levels and allocations.
 */
namespace Shared.Data.Entities;

public class HandlingUnit : BaseEntity;
