/*
 * Thrown when a run product has no production order document.
 */
namespace Shared.Data.Exceptions;

public class ProductionOrderNotFoundException() : Exception("Production order not found.");
