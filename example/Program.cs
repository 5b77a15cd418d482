/*
 * Runs the shared library as a console demo. It opens an in-memory SQLite database and builds
 * every service by hand on one AppDbContext and one event store. It then seeds a minimal packing
 * setup and saves a production run for an egg grader. Each command-line argument is treated as one
 * scanned GTIN, and after each successful count the production order's produced quantity, lines
 * and allocations are printed.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Shared.Common.Services;
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.Data.Enums;
using Shared.Data.Exceptions;
using Shared.DB.Repositories;
using Shared.DB.Services;
using Shared.Events;
using Shared.Util;

// A caller of the library: an in-memory SQLite database, the services built by hand on one AppDbContext.
using var connection = new SqliteConnection("DataSource=:memory:");
// The in-memory database exists only while this connection stays open, so it is opened once and
// shared by the context for the whole run.
connection.Open();
using var dbContext = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlite(connection).Options);
// Creates the schema and inserts the reference rows seeded in AppDbContext, including the
// packing-material product type looked up below.
dbContext.Database.EnsureCreated();

// Every service below raises into this one store, so its Events list collects the events of all of
// them.
var events = new EntityEventStore();
var documentService = new DBDocumentService(dbContext, new BaseRepository<Document>(dbContext), events);
var productionRunService = new DBProductionRunService(
    dbContext,
    documentService,
    new DBLocationService(dbContext, new BaseRepository<Location>(dbContext), events),
    new DBLotTypeService(dbContext, new BaseRepository<LotType>(dbContext), events),
    new DBProductService(dbContext, new BaseRepository<Product>(dbContext), events),
    new ProductionReplenishmentService(dbContext),
    new ProductionRunRepository(dbContext),
    new ProductionRunProductRepository(dbContext),
    new ProductionRunSupplyRepository(dbContext),
    events);

// Master data: a grader, a barn system, a pavilion, raw eggs, a carton in stock, a BOM, a packaging and an order.
var grader = new EggGrader();
var barn = new EggProductionSystem { Code = "2" };
// Given an Id up front because the stock level below refers to it through the scalar LocationId,
// which needs a value before anything is saved.
var warehouse = new Location { Id = Guid.NewGuid() };
var pavilion = new Location { EggProducerCode = "ES123" };
// The packing-material type has no named Id constant, so it is found by its seeded code;
// ProductionReplenishmentService keeps only products of this type.
var carton = new Product { ProductTypeId = dbContext.Set<ProductType>().Single(pt => pt.Code == "packingmaterial").Id, UOMId = UOM.BaseUnitId };
var bom = new BOM { FreshEggQuantity = 6, Lines = [new() { Product = carton, ProductQuantity = 1 }] };
var packaging = new ProductPackaging { GTIN = "08412345678905", Quantity = 10 };
var order = new Document { Series = "OP", QuantityPlanned = 100 };
dbContext.AddRange(grader, warehouse, pavilion, bom, packaging, order,
    new Product { ProductTypeId = ProductType.RawEggId, ActivityStatusId = ActivityStatus.ActiveId, EggProductionSystem = barn, UOMId = UOM.BaseUnitId },
    new StockLevel { Product = carton, LocationId = warehouse.Id, Quantity = 500, HandlingUnit = new(), Lot = new() { Code = "CARTON-1" } });
dbContext.SaveChanges();
// Detaches the seeded objects so later repository writes, which attach their own instances, do not
// clash with copies still tracked here.
dbContext.ChangeTracker.Clear();

await productionRunService.SaveAsync(new ProductionRun
{
    EggGrader = grader,
    OriginLocation = warehouse,
    EggProductionSystem = barn,
    ProductionRunProducts = [new() { ProductionOrderDocument = order, BOM = bom, ProductPackaging = packaging }],
    ProductionRunSupplies = [new() { InfeedTypeCode = InfeedTypeCode.Accumulator, EggProductionSystem = barn, Pavillion = pavilion }],
});

foreach (var run in await productionRunService.GetUnfinishedAsync())
{
    Console.WriteLine($"Unfinished run {run.Id} on egg grader {run.EggGraderId}");
}
// ProductionRunUtil.Includes loads the run products' packagings, so GTIN can be read below.
var graderRun = await productionRunService.FindUnfinishedByEggGraderIdAsync(grader.Id!.Value, ProductionRunUtil.Includes);
Console.WriteLine($"Egg grader's run {graderRun.Id} packs GTIN {string.Join(", ", graderRun.ProductionRunProducts!.Select(prp => prp.ProductPackaging?.GTIN))}");

// An argument matching no packaging of the grader's run is expected to raise
// ProductionRunProductNotFoundException, which is reported and skipped.
foreach (var gtin in args)
{
    try
    {
        await productionRunService.IncrementProductionRunProductQuantityByEggGraderIdAsync(grader.Id!.Value, gtin);
    }
    catch (ProductionRunProductNotFoundException exception)
    {
        Console.WriteLine($"Pack {gtin}: {exception.Message}");
        continue;
    }
    // Re-read after each count with the OP includes, so lines, their products and allocation lots
    // are loaded.
    var productionOrder = (await documentService.FindByIdAsync(order.Id!.Value, DocumentUtil.DocumentOPIncludes))!;
    Console.WriteLine($"Pack {gtin}: order QuantityProduced {productionOrder.QuantityProduced}");
    foreach (var line in productionOrder.DocumentLines!)
    {
        Console.WriteLine($"  {line.DocumentLineType} product {line.ProductId?.ToString() ?? "(eggs)"}: Quantity {line.Quantity}");
        foreach (var allocation in line.DocumentLineAllocations!)
        {
            Console.WriteLine($"    lot {allocation.Lot?.Code}, handling unit {allocation.OriginHandlingUnitId?.ToString() ?? "-"}: {allocation.Quantity}");
        }
    }
}
