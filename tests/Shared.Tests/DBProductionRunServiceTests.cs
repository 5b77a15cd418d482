/*
 * Integration tests for DBProductionRunService, each run against its own in-memory SQLite database
 * because xUnit creates a new instance per test. Every test builds the service graph on one
 * AppDbContext and seeds rows through Seed. It then checks the stored rows and the events
 * collected in the shared EntityEventStore. The tests pin down saving runs with their product and
 * supply rows, finding unfinished runs per egg grader, and counting one scanned GTIN into the
 * order. A failed count must leave nothing behind.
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

namespace Shared.Tests;

/// <summary>
/// IDisposable lets xUnit dispose the context and then the connection after each test, which drops
/// that test's database.
/// </summary>
public class DBProductionRunServiceTests : IDisposable
{
    /// <summary>
    /// Equals the GTIN of the packaging seeded by SeedPackingRun, so passing it selects that
    /// packaging's run product.
    /// </summary>
    const string Gtin = "08412345678905";

    /// <summary>
    /// The in-memory database lives only while this connection is open, so it is opened in the
    /// constructor and disposed last.
    /// </summary>
    readonly SqliteConnection _connection = new("DataSource=:memory:");
    readonly AppDbContext _dbContext;
    readonly EntityEventStore _events = new();
    readonly DBProductionRunService _service;

    public DBProductionRunServiceTests()
    {
        _connection.Open();
        _dbContext = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlite(_connection).Options);
        _dbContext.Database.EnsureCreated();
        // All collaborators share _dbContext and _events, so an event raised by any of them lands
        // in one list.
        _service = new DBProductionRunService(
            _dbContext,
            new DBDocumentService(_dbContext, new BaseRepository<Document>(_dbContext), _events),
            new DBLocationService(_dbContext, new BaseRepository<Location>(_dbContext), _events),
            new DBLotTypeService(_dbContext, new BaseRepository<LotType>(_dbContext), _events),
            new DBProductService(_dbContext, new BaseRepository<Product>(_dbContext), _events),
            new ProductionReplenishmentService(_dbContext),
            new ProductionRunRepository(_dbContext),
            new ProductionRunProductRepository(_dbContext),
            new ProductionRunSupplyRepository(_dbContext),
            _events);
    }

    public void Dispose()
    {
        _dbContext.Dispose();
        _connection.Dispose();
    }

    /// <summary>
    /// Adds whole object graphs in one save, after which the seeded objects carry the Ids EF
    /// generated that tests compare against.
    /// </summary>
    void Seed(params object[] entities)
    {
        _dbContext.AddRange(entities);
        _dbContext.SaveChanges();
        // Clearing keeps tracked seed instances from clashing with the service's own attached
        // instances and lets later reads hit the database.
        _dbContext.ChangeTracker.Clear();
    }

    [Fact]
    public async Task SaveAsync_StoresNewRunWithForeignKeys_ThenSyncsItsProducts()
    {
        var grader = new EggGrader();
        var location = new Location();
        var bom = new BOM();
        var egg = new Product();
        var other = new Product();
        Seed(grader, location, bom, egg, other);

        // References are given only as navigation objects, so the assertions below check that the
        // service fills in the foreign keys.
        var run = new ProductionRun
        {
            EggGrader = grader,
            OriginLocation = location,
            ProductionRunProducts = [new() { Product = egg, BOM = bom }, new() { Product = other }],
            ProductionRunSupplies = [new() { Pavillion = location }],
        };
        await _service.SaveAsync(run);

        var stored = (await _service.FindByIdAsync(run.Id!.Value, ["ProductionRunProducts", "ProductionRunSupplies"]))!;
        Assert.Equal((grader.Id, location.Id), (stored.EggGraderId, stored.OriginLocationId));
        Assert.Equal(bom.Id, stored.ProductionRunProducts!.Single(prp => prp.ProductId == egg.Id).BOMId);
        Assert.Contains(stored.ProductionRunProducts!, prp => prp.ProductId == other.Id);
        Assert.Equal(location.Id, Assert.Single(stored.ProductionRunSupplies!).PavillionId);
        // Exactly one event: the product and supply rows saved with the run raise none.
        Assert.IsType<EntityCreatedEvent<ProductionRun>>(Assert.Single(_events.Events));

        var kept = stored.ProductionRunProducts!.Single(prp => prp.ProductId == egg.Id);
        kept.Quantity = 5;
        // Replaces the list: the kept row is modified, the row for other is left out, and a new
        // row for egg is added.
        stored.ProductionRunProducts = [kept, new() { Product = egg }];
        await _service.SaveAsync(stored);

        var products = (await _service.FindByIdAsync(run.Id!.Value, ["ProductionRunProducts"]))!.ProductionRunProducts!;
        Assert.Equal(2, products.Count);
        // The row missing from the list is expected to be deleted, not just left in place.
        Assert.DoesNotContain(products, prp => prp.ProductId == other.Id);
        Assert.Equal(5, products.Single(prp => prp.Id == kept.Id).Quantity);
        // The second save of a stored run raises an updated event.
        Assert.IsType<EntityUpdatedEvent<ProductionRun>>(_events.Events[1]);
    }

    [Fact]
    public async Task SaveAsync_RollsBackTheRunWhenALineCannotBeStored()
    {
        // The product Id exists in no Product row, so storing the run product violates its foreign
        // key.
        var run = new ProductionRun { ProductionRunProducts = [new() { Product = new Product { Id = Guid.NewGuid() } }] };

        await Assert.ThrowsAsync<DbUpdateException>(() => _service.SaveAsync(run));

        // Expects the run row to be gone as well, so the run and its rows are stored together or
        // not at all, and no event is raised.
        Assert.Empty(_dbContext.Set<ProductionRun>());
        Assert.Empty(_events.Events);
    }

    [Fact]
    public async Task SaveProductionRunProductAndSupplyAsync_AddThenUpdateWithNavigationIds()
    {
        var run = new ProductionRun();
        var product = new Product();
        var pavilion = new Location();
        Seed(run, product, pavilion);

        // ProductionRunId is set directly while the product comes in through its navigation.
        var runProduct = new ProductionRunProduct { ProductionRunId = run.Id, Product = product };
        await _service.SaveProductionRunProductAsync(runProduct);
        runProduct.Quantity = 3;
        // The first call assigned an Id, so this call updates the same row, which leaves a single
        // row with quantity 3.
        await _service.SaveProductionRunProductAsync(runProduct);
        await _service.SaveProductionRunSupplyAsync(new ProductionRunSupply { ProductionRunId = run.Id, Pavillion = pavilion });

        var stored = Assert.Single(_dbContext.Set<ProductionRunProduct>().AsNoTracking());
        Assert.Equal((product.Id, 3d), (stored.ProductId, stored.Quantity));
        Assert.Equal(pavilion.Id, Assert.Single(_dbContext.Set<ProductionRunSupply>().AsNoTracking()).PavillionId);
    }

    (EggGrader Unfinished, EggGrader FinishedOnly) SeedRunsOfTwoGraders()
    {
        var graders = (new EggGrader(), new EggGrader());
        // The first grader has a finished run and an unfinished one with one product; the second
        // has only a finished run. A run with a null status counts as unfinished.
        Seed(
            new ProductionRun { EggGrader = graders.Item1, ProductionRunStatusId = ProductionRunStatus.FinishedId },
            new ProductionRun { EggGrader = graders.Item1, ProductionRunProducts = [new()] },
            new ProductionRun { EggGrader = graders.Item2, ProductionRunStatusId = ProductionRunStatus.FinishedId });
        return graders;
    }

    [Fact]
    public async Task FindUnfinishedByEggGraderIdAsync_FindsOnlyThatGradersUnfinishedRun()
    {
        var (unfinished, finishedOnly) = SeedRunsOfTwoGraders();

        var run = await _service.FindUnfinishedByEggGraderIdAsync(unfinished.Id!.Value, ["ProductionRunProducts"]);

        Assert.Null(run.ProductionRunStatusId);
        Assert.Single(run.ProductionRunProducts!);
        // A grader with only finished runs yields null rather than an exception.
        Assert.Null(await _service.FindUnfinishedByEggGraderIdAsync(finishedOnly.Id!.Value));
    }

    [Fact]
    public async Task GetUnfinishedAsync_ListsOnlyUnfinishedRuns()
    {
        var (unfinished, _) = SeedRunsOfTwoGraders();

        var runs = await _service.GetUnfinishedAsync();

        // Only the first grader's null-status run is listed; both finished runs are excluded.
        Assert.Equal(unfinished.Id, Assert.Single(runs).EggGraderId);
    }

    /// <summary>
    /// Fixture objects for SeedPackingRun, shared with the assertions that compare their generated
    /// Ids.
    /// </summary>
    readonly EggGrader _grader = new();
    readonly Document _order = new() { Series = "OP", QuantityPlanned = 50 };
    readonly EggProductionSystem _barn = new() { Code = "2" };
    /// <summary>
    /// Given an Id before seeding because the stock levels reference it through the scalar
    /// LocationId.
    /// </summary>
    readonly Location _origin = new() { Id = Guid.NewGuid() };
    readonly Location _pavilion = new() { EggProducerCode = "ES123" };
    readonly Product _bomMaterial = new();
    readonly Product _packagingMaterial = new();
    readonly HandlingUnit _smallUnit = new();
    /// <summary>
    /// Lot of the 20-unit stock, which the count is expected to draw from.
    /// </summary>
    readonly Lot _smallUnitLot = new() { Code = "L20" };

    void SeedPackingRun()
    {
        // The packing-material type has no Id constant, so it is looked up by its seeded code.
        var packingMaterialTypeId = _dbContext.Set<ProductType>().Single(pt => pt.Code == "packingmaterial").Id;
        _bomMaterial.ProductTypeId = _packagingMaterial.ProductTypeId = packingMaterialTypeId;
        // The first product is an active raw egg of _barn. Each decoy differs from it in one
        // attribute: the second has no activity status, the third has another production system,
        // and the fourth is packing material. The _bomMaterial stock at _origin is 100, 20 and 0,
        // plus 5 at the production location. ProductionReplenishmentService skips the zero row and
        // the other location, leaving 20 and then 100.
        Seed(
            new Product { ProductTypeId = ProductType.RawEggId, ActivityStatusId = ActivityStatus.ActiveId, EggProductionSystem = _barn },
            new Product { ProductTypeId = ProductType.RawEggId, EggProductionSystem = _barn },
            new Product { ProductTypeId = ProductType.RawEggId, ActivityStatusId = ActivityStatus.ActiveId, EggProductionSystem = new() },
            new Product { ProductTypeId = packingMaterialTypeId, ActivityStatusId = ActivityStatus.ActiveId, EggProductionSystem = _barn },
            new StockLevel { Product = _bomMaterial, LocationId = _origin.Id, Quantity = 100, HandlingUnit = new(), Lot = new() },
            new StockLevel { Product = _bomMaterial, LocationId = _origin.Id, Quantity = 20, HandlingUnit = _smallUnit, Lot = _smallUnitLot },
            new StockLevel { Product = _bomMaterial, LocationId = _origin.Id, Quantity = 0, HandlingUnit = new() },
            new StockLevel { Product = _bomMaterial, LocationId = Location.ProductionId, Quantity = 5, HandlingUnit = new() },
            new ProductionRun
            {
                EggGrader = _grader,
                OriginLocation = _origin,
                ProductionRunProducts =
                [
                    new()
                    {
                        // The order plans 50. Each pack holds 10 units and uses 3 packaging
                        // material, and the BOM calls for 6 fresh eggs and 1 _bomMaterial.
                        ProductionOrderDocument = _order,
                        ProductPackaging = new() { GTIN = Gtin, Quantity = 10, ProductPackagingLines = [new() { Product = _packagingMaterial, Quantity = 3 }] },
                        BOM = new() { FreshEggQuantity = 6, Lines = [new() { Product = _bomMaterial, ProductQuantity = 1 }] },
                    },
                ],
                ProductionRunSupplies = [new() { InfeedTypeCode = InfeedTypeCode.Accumulator, EggProductionSystem = _barn, Pavillion = _pavilion }],
            });
    }

    /// <summary>
    /// Reads the order through a fresh repository with the OP includes, so lines and allocation
    /// lots come back untracked.
    /// </summary>
    Task<Document?> FindOrderAsync() => new BaseRepository<Document>(_dbContext).FindByIdAsync(_order.Id!.Value, DocumentUtil.DocumentOPIncludes);

    [Fact]
    public async Task IncrementProductionRunProductQuantityByEggGraderIdAsync_CountsEggsAndPackingMaterial()
    {
        SeedPackingRun();

        await _service.IncrementProductionRunProductQuantityByEggGraderIdAsync(_grader.Id!.Value, Gtin);
        // Two scans of the same GTIN count two packs.
        await _service.IncrementProductionRunProductQuantityByEggGraderIdAsync(_grader.Id!.Value, Gtin);

        var order = (await FindOrderAsync())!;
        Assert.Equal(2, order.QuantityProduced);
        Assert.Equal(2, _dbContext.Set<ProductionRunProduct>().AsNoTracking().Single().Quantity);
        // Three lines are expected: egg input, the BOM material and the packaging material.
        Assert.Equal(3, order.DocumentLines!.Count);

        var eggInput = Assert.Single(order.DocumentLines, dl => dl.DocumentLineType == DocumentLineType.EggInput);
        // Ordered eggs are 6 × 10 × 50 = 3000, and counted eggs are 6 × 10 per pack × 2 packs =
        // 120.
        Assert.Equal((6d * 10 * 50, 120d), (eggInput.OrderedQuantity, eggInput.Quantity));
        var eggs = Assert.Single(eggInput.DocumentLineAllocations!);
        // The eggs move from the supply's pavilion to the seeded production location.
        Assert.Equal((120d, _pavilion.Id, Location.ProductionId), (eggs.Quantity, eggs.OriginLocationId, eggs.DestinationLocationId));
        // A new hatchery lot dated today carries the supply's production system and the pavilion's
        // producer code.
        Assert.Equal((LotType.HatcheryId, DateTime.Today, _barn.Id, "ES123"), (eggs.Lot!.LotTypeId, eggs.Lot.LayDate, eggs.Lot.EggProductionSystemId, eggs.Lot.EggProducerCode));

        var bomMaterial = Assert.Single(order.DocumentLines, dl => dl.ProductId == _bomMaterial.Id);
        // 1 per unit × 10 units per pack × 2 packs = 20.
        Assert.Equal((DocumentLineType.Component, 20d), (bomMaterial.DocumentLineType, bomMaterial.Quantity));
        var drawn = Assert.Single(bomMaterial.DocumentLineAllocations!);
        // The smallest positive stock at the origin, 20, exactly covers the need, so a single
        // allocation comes from _smallUnit and the 100 stock is untouched.
        Assert.Equal((_smallUnit.Id, _smallUnitLot.Id, 20d), (drawn.OriginHandlingUnitId, drawn.LotId, drawn.Quantity));

        var packagingMaterial = Assert.Single(order.DocumentLines, dl => dl.ProductId == _packagingMaterial.Id);
        // Ordered is 3 × 50 = 150 and counted is 3 × 2 = 6, allocated as one row even though no
        // stock of this material was seeded.
        Assert.Equal((3d * 50, 6d, 6d), (packagingMaterial.OrderedQuantity, packagingMaterial.Quantity, Assert.Single(packagingMaterial.DocumentLineAllocations!).Quantity));
    }

    /// <summary>
    /// Shared check that a failed count left the order, its lines and the run product untouched and
    /// created no hatchery lot.
    /// </summary>
    async Task AssertNothingCountedAsync()
    {
        var order = (await FindOrderAsync())!;
        Assert.Equal(0, order.QuantityProduced);
        Assert.Empty(order.DocumentLines!);
        Assert.Equal(0, _dbContext.Set<ProductionRunProduct>().AsNoTracking().Single().Quantity);
        Assert.DoesNotContain(_dbContext.Set<Lot>(), lot => lot.LotTypeId == LotType.HatcheryId);
    }

    [Fact]
    public async Task Increment_UnknownGtin_ThrowsProductionRunProductNotFound()
    {
        SeedPackingRun();
        // "1" matches no packaging of the grader's run.
        await Assert.ThrowsAsync<ProductionRunProductNotFoundException>(() => _service.IncrementProductionRunProductQuantityByEggGraderIdAsync(_grader.Id!.Value, "1"));
        await AssertNothingCountedAsync();
    }

    [Fact]
    public async Task Increment_GraderWithoutUnfinishedRun_ThrowsProductionRunNotFound()
    {
        SeedPackingRun();
        // A fresh grader Id has no run at all.
        await Assert.ThrowsAsync<ProductionRunNotFoundException>(() => _service.IncrementProductionRunProductQuantityByEggGraderIdAsync(Guid.NewGuid(), Gtin));
        await AssertNothingCountedAsync();
    }

    [Fact]
    public async Task Increment_RunProductWithoutOrder_ThrowsProductionOrderNotFound()
    {
        SeedPackingRun();
        // ExecuteUpdate writes straight to the database, so the run product loses its order link
        // without going through the tracker.
        _dbContext.Set<ProductionRunProduct>().ExecuteUpdate(s => s.SetProperty(prp => prp.ProductionOrderDocumentId, (Guid?)null));
        await Assert.ThrowsAsync<ProductionOrderNotFoundException>(() => _service.IncrementProductionRunProductQuantityByEggGraderIdAsync(_grader.Id!.Value, Gtin));
        await AssertNothingCountedAsync();
    }

    [Fact]
    public async Task Increment_AccumulatorSupplyWithoutPavilion_Throws()
    {
        SeedPackingRun();
        // Removes the pavilion from the Accumulator supply, which makes the count fail with a
        // plain Exception.
        _dbContext.Set<ProductionRunSupply>().ExecuteUpdate(s => s.SetProperty(prs => prs.PavillionId, (Guid?)null));
        var exception = await Assert.ThrowsAsync<Exception>(() => _service.IncrementProductionRunProductQuantityByEggGraderIdAsync(_grader.Id!.Value, Gtin));
        Assert.Equal("Pavillion is required for Accumulator infeed type.", exception.Message);
        await AssertNothingCountedAsync();
    }
}
