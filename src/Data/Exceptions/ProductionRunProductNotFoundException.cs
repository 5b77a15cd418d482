/*
 * Thrown when no production run product matches, such as for an unknown GTIN.
 */
namespace Shared.Data.Exceptions;

public class ProductionRunProductNotFoundException() : Exception("ProductionRunProduct not found.");
