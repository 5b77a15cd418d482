/*
 * Stock-tracking type entity referenced by products.
 */
namespace Shared.Data.Entities;

public class StockTrackingType : BaseEntity;
