/*
 * Production state entity referenced by run products.
 */
namespace Shared.Data.Entities;

public class ProductionState : BaseEntity;
