/*
 * Supplier entity referenced by run supplies.
 */
namespace Shared.Data.Entities;

public class Supplier : BaseEntity;
