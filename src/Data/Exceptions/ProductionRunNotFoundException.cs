/*
 * Thrown with a caller-given message when no production run is found.
 */
namespace Shared.Data.Exceptions;

public class ProductionRunNotFoundException(string message) : Exception(message);
