/*
 * Status entity for production run supplies.
 */
namespace Shared.Data.Entities;

public class ProductionRunSupplyStatus : BaseEntity;
