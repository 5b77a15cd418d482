/*
 * Saves production runs together with their product and supply child rows in one database
 * transaction, and records one produced unit from an egg grader against the production order
 * document. When a run is saved, each loaded navigation object is replaced by its foreign key Id
 * and the run row is written. The children are then synced: incoming rows without an Id are added,
 * rows with an Id are updated, and stored rows missing from the incoming list are deleted. The
 * increment path finds the grader's unfinished run and picks a run product by GTIN. It raises the
 * order's produced quantity, adds egg-input and packing-material allocations, and saves the
 * document and the run product inside one transaction.
 */
using Shared.Common.Models;
using Shared.Common.Services;
using Shared.Data.Entities;
using Shared.Data.Enums;
using Shared.Data.Models;
using Shared.DB.Interfaces;
using Shared.Data.Exceptions;
using System.Linq;
using System;
using Shared.Data.DbContexts;
using Shared.Interfaces;
using Shared.Util;
using Microsoft.EntityFrameworkCore;
using Shared.Events;
using Shared.Events.Interfaces;

namespace Shared.DB.Services;

/// <summary>
/// Entity service for ProductionRun. The base class receives the context, repository and event
/// store, and supplies the _dbContext and _entityEventStore members used below.
/// </summary>
public class DBProductionRunService(
    AppDbContext dbContext,
    IDocumentService documentService,
    ILocationService locationService,
    ILotTypeService lotTypeService,
    IProductService productService,
    ProductionReplenishmentService productionReplenishmentService,
    IProductionRunRepository productionRunRepository,
    IProductionRunProductRepository productionRunProductRepository,
    IProductionRunSupplyRepository productionRunSupplyRepository,
    IEntityEventStore entityEventStore)
    : DBBaseEntityService<ProductionRun>(dbContext, productionRunRepository, entityEventStore), IProductionRunService
{
    private readonly IDocumentService _documentService = documentService;
    private readonly ILocationService _locationService = locationService;
    private readonly ILotTypeService _lotTypeService = lotTypeService;
    private readonly IProductService _productService = productService;
    /// <summary>
    /// Used only by the increment path, to choose the stock level (handling unit and lot) that each
    /// packing-material allocation is drawn from.
    /// </summary>
    private readonly ProductionReplenishmentService _productionReplenishmentService = productionReplenishmentService;
    private readonly IProductionRunRepository _productionRunRepository = productionRunRepository;
    private readonly IProductionRunProductRepository _productionRunProductRepository = productionRunProductRepository;
    private readonly IProductionRunSupplyRepository _productionRunSupplyRepository = productionRunSupplyRepository;

    /// <summary>
    /// Passes straight through to the repository. The increment method treats a null result as
    /// having no unfinished run for the grader.
    /// </summary>
    public async Task<ProductionRun> FindUnfinishedByEggGraderIdAsync(Guid eggGraderId, string[]? includes = null)
    {
        return await _productionRunRepository.FindUnfinishedByEggGraderIdAsync(eggGraderId, includes);
    }

    /// <summary>
    /// Passes straight through to the repository with the caller's include paths.
    /// </summary>
    public async Task<List<ProductionRun>> GetUnfinishedAsync(string[]? includes = null)
    {
        return await _productionRunRepository.GetUnfinishedAsync(includes);
    }

    /// <summary>
    /// Writes the run through the transactional helper, then raises a created or updated event. An
    /// exception in the helper propagates before either event is raised.
    /// </summary>
    public override async Task<ProductionRun> SaveAsync(ProductionRun productionRun)
    {
        // Captured before saving, because the helper replaces the entity with the repository
        // result, which already has an Id after an add.
        var isNew = productionRun.Id == null;

        var result = await _saveAsync(productionRun);

        if (isNew)
        {
            await _entityEventStore.Raise(new EntityCreatedEvent<ProductionRun>(result));
        }
        else
        {
            await _entityEventStore.Raise(new EntityUpdatedEvent<ProductionRun>(result));
        }

        return result;
    }

    /// <summary>
    /// Does the transactional write for SaveAsync. Each navigation that is set is turned into its
    /// Id and then cleared. A navigation that is already null leaves its existing foreign key Id
    /// unchanged.
    /// </summary>
    async Task<ProductionRun> _saveAsync(ProductionRun productionRun)
    {
        if (productionRun.EggProductionSystem != null)
        {
            productionRun.EggProductionSystemId = productionRun.EggProductionSystem.Id;
            productionRun.EggProductionSystem = null; // Set to null to avoid duplicate entity error
        }
        if (productionRun.OriginLocation != null)
        {
            productionRun.OriginLocationId = productionRun.OriginLocation.Id;
            productionRun.OriginLocation = null; // Set to null to avoid duplicate entity error
        }
        if (productionRun.DestinationLocation != null)
        {
            productionRun.DestinationLocationId = productionRun.DestinationLocation.Id;
            productionRun.DestinationLocation = null; // Set to null to avoid duplicate entity error
        }
        if (productionRun.EggGrader != null)
        {
            productionRun.EggGraderId = productionRun.EggGrader.Id;
            productionRun.EggGrader = null; // Set to null to avoid duplicate entity error
        }
        if (productionRun.ProductionRunStatus != null)
        {
            productionRun.ProductionRunStatusId = productionRun.ProductionRunStatus.Id;
            productionRun.ProductionRunStatus = null; // Set to null to avoid duplicate entity error
        }
        if (productionRun.PackingCenterLocation != null)
        {
            productionRun.PackingCenterLocationId = productionRun.PackingCenterLocation.Id;
            productionRun.PackingCenterLocation = null; // Set to null to avoid duplicate entity error
        }

        // One transaction covers the run row and both child syncs, so a failure in any step rolls
        // back all of them before the exception is rethrown.
        using var transaction = await _dbContext.Database.BeginTransactionAsync();

        try
        {
            // The child lists are detached so the add or update below writes only the run row. A
            // null list becomes empty, and an empty list makes the sync delete every stored child
            // of the run.
            var productionRunProducts = productionRun.ProductionRunProducts ?? [];
            productionRun.ProductionRunProducts = null; // Set to null to avoid duplicate key error
            var productionRunSupplies = productionRun.ProductionRunSupplies ?? [];
            productionRun.ProductionRunSupplies = null; // Set to null to avoid duplicate key error

            // A null Id marks a new run. The repository result replaces the local reference, so
            // the Id is available to the syncs.
            if (productionRun.Id == null)
            {
                productionRun = await _productionRunRepository.AddAsync(productionRun);
            }
            else
            {
                productionRun = await _productionRunRepository.UpdateAsync(productionRun);
            }

            // Must run after the write, since both syncs read productionRun.Id with a
            // null-forgiving Value, and a new run only has an Id after AddAsync.
            await SyncProductionRunProducts(productionRun, productionRunProducts);
            await SyncProductionRunSupplies(productionRun, productionRunSupplies);

            await transaction.CommitAsync();

            return productionRun;
        }
        catch
        {
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Reconciles stored product rows with the incoming list by Id. For example, with stored {A, B,
    /// C} and incoming {B, new X}, A and C are deleted, X is added and B is updated. Deletes happen
    /// first, then adds, then updates.
    /// </summary>
    async Task SyncProductionRunProducts(ProductionRun productionRun, List<ProductionRunProduct> productionRunProducts)
    {
        var existingProductionRunProducts = await _productionRunProductRepository.GetByProductionRunIdAsync(productionRun.Id!.Value);
        var recordsToAdd = productionRunProducts.Where(ps => ps.Id == null).ToList();
        var recordsToUpdate = productionRunProducts.Where(ps => ps.Id != null).ToList();
        // Stored rows whose Id does not appear among the incoming rows that carry an Id are
        // deleted. Incoming rows without an Id never protect a stored row.
        var recordsToDelete = existingProductionRunProducts.ExceptBy(recordsToUpdate.Select(cps => cps.Id), ps => ps.Id).ToList();

        foreach (var productionRunProduct in recordsToDelete)
        {
            await _productionRunProductRepository.DeleteAsync(productionRunProduct);
        }
        foreach (var productionRunProduct in recordsToAdd)
        {
            // Stamps the parent Id so the new row belongs to this run, including when it arrived
            // without one.
            productionRunProduct.ProductionRunId = productionRun.Id;
            await SaveProductionRunProductAsync(productionRunProduct);
        }
        foreach (var productionRunProduct in recordsToUpdate)
        {
            // An incoming row whose Id belongs to another run is still updated here and reassigned
            // to this run.
            productionRunProduct.ProductionRunId = productionRun.Id;
            await SaveProductionRunProductAsync(productionRunProduct);
        }
    }

    /// <summary>
    /// Flattens the row's navigations to foreign keys and then adds it or updates it by Id. It
    /// opens no transaction of its own, so when it is called outside the sync it relies on the
    /// caller for atomicity.
    /// </summary>
    public async Task SaveProductionRunProductAsync(ProductionRunProduct productionRunProduct)
    {
        if (productionRunProduct.ProductionOrderDocument != null)
        {
            productionRunProduct.ProductionOrderDocumentId = productionRunProduct.ProductionOrderDocument.Id;
            productionRunProduct.ProductionOrderDocument = null; // Set to null to avoid duplicate key error
        }
        if (productionRunProduct.Product != null)
        {
            productionRunProduct.ProductId = productionRunProduct.Product.Id;
            productionRunProduct.Product = null; // Set to null to avoid duplicate key error
        }
        if (productionRunProduct.BOM != null)
        {
            productionRunProduct.BOMId = productionRunProduct.BOM.Id;
            productionRunProduct.BOM = null; // Set to null to avoid duplicate key error
        }
        if (productionRunProduct.ProductPackaging != null)
        {
            productionRunProduct.ProductPackagingId = productionRunProduct.ProductPackaging.Id;
            productionRunProduct.ProductPackaging = null; // Set to null to avoid duplicate key error
        }
        if (productionRunProduct.ProductionState != null)
        {
            productionRunProduct.ProductionStateId = productionRunProduct.ProductionState.Id;
            productionRunProduct.ProductionState = null; // Set to null to avoid duplicate key error
        }

        if (productionRunProduct.Id == null)
        {
            await _productionRunProductRepository.AddAsync(productionRunProduct);
        }
        else
        {
            await _productionRunProductRepository.UpdateAsync(productionRunProduct);
        }
    }

    /// <summary>
    /// Same reconciliation as for products, applied to supply rows: stored rows whose Ids are
    /// absent from the incoming list are deleted, then new rows are added, then rows with an Id are
    /// updated.
    /// </summary>
    private async Task SyncProductionRunSupplies(ProductionRun productionRun, List<ProductionRunSupply> productionRunSupplies)
    {
        var existingProductionRunSupplies = await _productionRunSupplyRepository.GetByProductionRunIdAsync(productionRun.Id!.Value);
        var recordsToAdd = productionRunSupplies.Where(ps => ps.Id == null).ToList();
        var recordsToUpdate = productionRunSupplies.Where(ps => ps.Id != null).ToList();
        var recordsToDelete = existingProductionRunSupplies.ExceptBy(recordsToUpdate.Select(cps => cps.Id), ps => ps.Id).ToList();

        foreach (var productionRunSupply in recordsToDelete)
        {
            await _productionRunSupplyRepository.DeleteAsync(productionRunSupply);
        }
        foreach (var productionRunSupply in recordsToAdd)
        {
            productionRunSupply.ProductionRunId = productionRun.Id;
            await SaveProductionRunSupplyAsync(productionRunSupply);
        }
        foreach (var productionRunSupply in recordsToUpdate)
        {
            productionRunSupply.ProductionRunId = productionRun.Id;
            await SaveProductionRunSupplyAsync(productionRunSupply);
        }
    }

    /// <summary>
    /// Same foreign-key flattening and add-or-update by Id as for products, for supply rows. It has
    /// no transaction of its own.
    /// </summary>
    public async Task SaveProductionRunSupplyAsync(ProductionRunSupply productionRunSupply)
    {
        if (productionRunSupply.EggProductionSystem != null)
        {
            productionRunSupply.EggProductionSystemId = productionRunSupply.EggProductionSystem.Id;
            productionRunSupply.EggProductionSystem = null; // Set to null to avoid duplicate key error
        }
        if (productionRunSupply.Pavillion != null)
        {
            productionRunSupply.PavillionId = productionRunSupply.Pavillion.Id;
            productionRunSupply.Pavillion = null; // Set to null to avoid duplicate key error
        }
        if (productionRunSupply.Supplier != null)
        {
            productionRunSupply.SupplierId = productionRunSupply.Supplier.Id;
            productionRunSupply.Supplier = null; // Set to null to avoid duplicate key error
        }
        if (productionRunSupply.Lot != null)
        {
            productionRunSupply.LotId = productionRunSupply.Lot.Id;
            productionRunSupply.Lot = null; // Set to null to avoid duplicate key error
        }
        if (productionRunSupply.ProductionRunSupplyStatus != null)
        {
            productionRunSupply.ProductionRunSupplyStatusId = productionRunSupply.ProductionRunSupplyStatus.Id;
            productionRunSupply.ProductionRunSupplyStatus = null; // Set to null to avoid duplicate key error
        }

        if (productionRunSupply.Id == null)
        {
            await _productionRunSupplyRepository.AddAsync(productionRunSupply);
        }
        else
        {
            await _productionRunSupplyRepository.UpdateAsync(productionRunSupply);
        }
    }

    /// <summary>
    /// Records one produced unit for the grader's unfinished run as a single transaction. Missing
    /// run, product or order data raises a specific exception, and any failure rolls back every
    /// document and quantity change.
    /// </summary>
    public async Task<ProductionRun> IncrementProductionRunProductQuantityByEggGraderIdAsync(Guid eggGraderId, string gtin)
    {
        using var transaction = await _dbContext.Database.BeginTransactionAsync();

        try
        {
            // The code below reads products, packaging, BOM, order document and supplies from this
            // loaded graph instead of querying them separately.
            var productionRun = await FindUnfinishedByEggGraderIdAsync(eggGraderId, ProductionRunUtil.Includes);
            if (productionRun == null)
            {
                throw new ProductionRunNotFoundException("ProductionRun not found.");
            }
            // Matches on the packaging GTIN, so run products without packaging never match. If
            // several products share the GTIN, the first one is used.
            var productionRunProducts = (productionRun.ProductionRunProducts ?? []).Where(prp => prp.ProductPackaging?.GTIN == gtin);
            if (productionRunProducts == null || productionRunProducts.Count() == 0)
            {
                throw new ProductionRunProductNotFoundException();
            }
            var productionRunProduct = productionRunProducts.First();
            if (productionRunProduct.ProductionOrderDocument == null)
            {
                throw new ProductionOrderNotFoundException();
            }
            // Reloads the order through the document service with its own include set, so its
            // lines, allocations and lots come from that load.
            var productionOrder = await _documentService.FindByIdAsync(productionRunProduct.ProductionOrderDocument.Id!.Value, DocumentUtil.DocumentOPIncludes);
            if (productionOrder == null)
            {
                throw new ProductionOrderNotFoundException();
            }
            Console.WriteLine("Increment - ProductionLot: " + productionOrder.ProductionLot?.Code);
            Console.WriteLine("Increment - TradeLot: " + productionOrder.ProductionLot?.TradeLot?.Code);
            // Guarantees a list so that egg-input and component lines can be appended below.
            productionOrder.DocumentLines ??= [];
            // Update product quantity
            productionOrder.QuantityProduced += 1;
            // Get replenishments
            var replenishments = await _productionReplenishmentService.CalculateReplenishmentsAsync(new ProductionRunModel(productionRun), productionRunProduct.Id);
            // Get bom and packaging quantities
            double bomQuantity = 1;
            // Both factors default to 1 when packaging or BOM is absent. For example, a BOM with
            // FreshEggQuantity 1 and packaging Quantity 30 gives 30 eggs per increment.
            double packagingQuantity = 1;
            if (productionRunProduct.ProductPackaging != null)
            {
                packagingQuantity = productionRunProduct.ProductPackaging.Quantity;
            }
            if (productionRunProduct.BOM != null)
            {
                bomQuantity = productionRunProduct.BOM.FreshEggQuantity;
            }

            // Update Egg Input
            var eggInputComponentLine = productionOrder.DocumentLines.FirstOrDefault(dl => dl.DocumentLineType == DocumentLineType.EggInput);
            // Created only once per order. With the figures above and QuantityPlanned 100,
            // OrderedQuantity is 1 × 30 × 100 = 3000, in the base unit.
            if (eggInputComponentLine == null)
            {
                eggInputComponentLine = new DocumentLine 
                {
                    DocumentLineType = DocumentLineType.EggInput,
                    OrderedQuantity = bomQuantity * packagingQuantity * productionOrder.QuantityPlanned,
                    Quantity = 0,
                    DocumentId = productionOrder.Id.Value,
                    UOMId = Data.Entities.UOM.BaseUnitId
                };
                productionOrder.DocumentLines.Add(eggInputComponentLine);
            }

            // Ensures a list exists before allocations are looked up or added.
            eggInputComponentLine.DocumentLineAllocations ??= [];

            // Get Production Run Supplies
            var productionRunSupplies = productionRun.ProductionRunSupplies ?? [];
            
            // Loaded once and used as the destination of every allocation created in this method.
            var productionLocation = await _locationService.FindByIdAsync(Location.ProductionId);
            foreach (var productionRunSupply in productionRunSupplies)
            {
                // Only accumulator supplies add egg-input allocations. Each one adds the full
                // per-unit quantity, so two accumulator supplies add 60 for one increment with the
                // figures above.
                if (productionRunSupply.InfeedTypeCode == Data.Enums.InfeedTypeCode.Accumulator)
                {
                    if (productionRunSupply.Pavillion == null)
                    {
                        throw new Exception("Pavillion is required for Accumulator infeed type.");
                    }

                    // The supply's production system must map to exactly one active raw-egg
                    // product. Zero or several matches throw, which rolls back the transaction.
                    var potencialProducts = await _productService.GetAllAsync(new Shared.Data.Filters.ProductFilter
                    {
                        ActivityStatusId = ActivityStatus.ActiveId,
                        ProductTypeIds = [ProductType.RawEggId],
                        EggProductionSystemId = productionRunSupply.EggProductionSystemId,
                    }, ["EggProductionSystem", "ProductType", "StockTrackingType"]);
                    if (potencialProducts.Count() != 1)
                    {
                        throw new Exception("There should be exactly one product for the given EggProductionSystem and ProductType.");
                    }

                    // The hatchery lot type is required to build the lot. If it is absent, the
                    // method throws.
                    var hatcheryLotType = await _lotTypeService.FindByIdAsync(LotType.HatcheryId);
                    if (hatcheryLotType == null)
                    {
                        throw new Exception("Hatchery Lot Type not found.");
                    }

                    var product = potencialProducts.First();
                    // Builds a lot in memory from today's date, the order series, the product, the
                    // production system and the pavilion's producer code.
                    var lot = LotUtil.CreateHatcheryLot(hatcheryLotType, productionOrder.Series, product, DateTime.Today, productionRunSupply.EggProductionSystem, productionRunSupply.Pavillion.EggProducerCode);

                    // Reuses an allocation with the same lay date, production system, producer
                    // code, product and pavilion origin. Increments on the same day therefore
                    // accumulate in one allocation.
                    var documentLineAllocation = eggInputComponentLine.DocumentLineAllocations.FirstOrDefault(dla =>
                        dla.Lot != null &&
                        dla.Lot.LayDate == lot.LayDate &&
                        dla.Lot.EggProductionSystemId == lot.EggProductionSystem.Id &&
                        dla.Lot.EggProducerCode == lot.EggProducerCode &&
                        dla.ProductId == product.Id &&
                        dla.OriginLocationId == productionRunSupply.Pavillion.Id);
                    // A new allocation starts at zero and is attached to the egg-input line, so
                    // the addition below gives it its first quantity.
                    if (documentLineAllocation == null)
                    {
                        documentLineAllocation = new DocumentLineAllocation
                        {
                            DocumentId = productionOrder.Id.Value,
                            DocumentLineId = eggInputComponentLine.Id,
                            Product = product,
                            ProductId = product.Id,
                            UOM = product.UOM,
                            UOMId = product.UOMId,
                            Quantity = 0,
                            Lot = lot,
                            LotId = lot?.Id,
                            OriginLocation = productionRunSupply.Pavillion,
                            DestinationLocation = productionLocation
                        };
                        eggInputComponentLine.DocumentLineAllocations.Add(documentLineAllocation);
                    }
                    // Adds bomQuantity × packagingQuantity, then recomputes the line total from
                    // all of its allocations rather than adding to it.
                    documentLineAllocation.Quantity += (bomQuantity * packagingQuantity);
                    eggInputComponentLine.Quantity = eggInputComponentLine.DocumentLineAllocations.Sum(dla => dla.Quantity);
                }
            }

            // Update document line quantities
            var productionOrderComponentLines = productionOrder.DocumentLines.Where(dl => dl.DocumentLineType == DocumentLineType.Component).ToList();
            // Only BOM lines whose product type code is "packingmaterial" are counted; every other
            // BOM line is skipped.
            if (productionRunProduct.BOM?.Lines != null && productionRunProduct.BOM.Lines.Count > 0)
            {
                foreach (var line in productionRunProduct.BOM.Lines)
                {
                    var product = line.Product;
                    if (product.ProductType.Code != "packingmaterial")
                    {
                        continue;
                    }

                    // The component lines were captured with ToList before either loop ran. A line
                    // created in this loop is therefore not found by the packaging loop for the
                    // same product.
                    var documentLine = productionOrderComponentLines.FirstOrDefault(cl => cl.Product?.Id == product.Id);
                    if (documentLine == null)
                    {
                        // Ordered quantity scales the BOM figure by pack size and plan. For
                        // example, 2 × 30 × 100 = 6000.
                        documentLine = new DocumentLine
                        {
                            Product = product,
                            ProductId = product.Id,
                            UOM = product.UOM,
                            UOMId = product.UOMId,
                            DocumentLineType = DocumentLineType.Component,
                            OrderedQuantity = line.ProductQuantity * packagingQuantity * productionOrder.QuantityPlanned,
                            Quantity = 0,
                            DocumentId = productionOrder.Id!.Value
                        };
                        productionOrder.DocumentLines.Add(documentLine);
                    }

                    documentLine.DocumentLineAllocations ??= [];

                    // The first line of the product's replenishment gives the stock level. When
                    // there is none, the handling unit and lot stay null and the allocation is
                    // keyed by nulls.
                    var productionReplenishment = replenishments.FirstOrDefault(r => r.Product.Id == product.Id);
                    var replenishmentLine = productionReplenishment?.Lines.FirstOrDefault();
                    var stockLevel = replenishmentLine?.StockLevel;

                    HandlingUnit? originHandlingUnit = null;
                    Shared.Data.Entities.Lot? lot = null;
                    if (stockLevel != null)
                    {
                        originHandlingUnit = stockLevel.HandlingUnit;
                        lot = stockLevel.Lot;
                    }

                    // Allocations are keyed by origin handling unit, lot and product, so each
                    // stock source keeps its own running quantity.
                    var documentLineAllocation = documentLine.DocumentLineAllocations.FirstOrDefault(dla =>
                        dla.OriginHandlingUnitId == originHandlingUnit?.Id &&
                        dla.LotId == lot?.Id &&
                        dla.ProductId == product.Id);
                    if (documentLineAllocation == null)
                    {
                        // For packing material, the origin is the order's origin location, not a
                        // supply pavilion.
                        documentLineAllocation = new DocumentLineAllocation
                        {
                            DocumentId = productionOrder.Id!.Value,
                            DocumentLineId = documentLine.Id,
                            Product = product,
                            ProductId = product.Id,
                            UOM = product.UOM,
                            UOMId = product.UOMId,
                            Quantity = 0,
                            OriginHandlingUnitId = originHandlingUnit?.Id,
                            Lot = lot,
                            LotId = lot?.Id,
                            OriginLocation = productionOrder.OriginLocation,
                            DestinationLocation = productionLocation
                        };
                        documentLine.DocumentLineAllocations.Add(documentLineAllocation);
                    }
                    // Each increment consumes ProductQuantity × packagingQuantity, and then the
                    // line total is recomputed from its allocations.
                    documentLineAllocation.Quantity += line.ProductQuantity * packagingQuantity;
                    documentLine.Quantity = documentLine.DocumentLineAllocations.Sum(dla => dla.Quantity);
                }
            }

            // Update document line quantities
            if (productionRunProduct.ProductPackaging?.ProductPackagingLines != null && productionRunProduct.ProductPackaging.ProductPackagingLines.Count > 0)
            {
                // Same handling as the BOM loop for packaging components, but the packaging line
                // quantity is already per pack, so it is not multiplied by packagingQuantity.
                foreach (var productPackagingLine in productionRunProduct.ProductPackaging.ProductPackagingLines)
                {
                    var product = productPackagingLine.Product;
                    if (product.ProductType.Code != "packingmaterial")
                    {
                        continue;
                    }

                    var documentLine = productionOrderComponentLines.FirstOrDefault(cl => cl.Product?.Id == product.Id);
                    if (documentLine == null)
                    {
                        // For example, a packaging line of 1 with QuantityPlanned 100 gives
                        // OrderedQuantity 100.
                        documentLine = new DocumentLine
                        {
                            Product = product,
                            ProductId = product.Id,
                            UOM = product.UOM,
                            UOMId = product.UOMId,
                            DocumentLineType = DocumentLineType.Component,
                            OrderedQuantity = productPackagingLine.Quantity * productionOrder.QuantityPlanned,
                            Quantity = 0,
                            DocumentId = productionOrder.Id!.Value
                        };
                        productionOrder.DocumentLines.Add(documentLine);
                    }

                    documentLine.DocumentLineAllocations ??= [];

                    // Uses the same replenishment lookup as the BOM loop to choose the handling
                    // unit and lot.
                    var productionReplenishment = replenishments.FirstOrDefault(r => r.Product.Id == product.Id);
                    var replenishmentLine = productionReplenishment?.Lines.FirstOrDefault();
                    var stockLevel = replenishmentLine?.StockLevel;

                    HandlingUnit? originHandlingUnit = null;
                    Shared.Data.Entities.Lot? lot = null;
                    if (stockLevel != null)
                    {
                        originHandlingUnit = stockLevel.HandlingUnit;
                        lot = stockLevel.Lot;
                    }

                    // Same key as in the BOM loop: handling unit, lot and product.
                    var documentLineAllocation = documentLine.DocumentLineAllocations.FirstOrDefault(dla =>
                        dla.OriginHandlingUnitId == originHandlingUnit?.Id &&
                        dla.LotId == lot?.Id &&
                        dla.ProductId == product.Id);
                    if (documentLineAllocation == null)
                    {
                        documentLineAllocation = new DocumentLineAllocation
                        {
                            DocumentId = productionOrder.Id!.Value,
                            DocumentLineId = documentLine.Id,
                            Product = product,
                            ProductId = product.Id,
                            UOM = product.UOM,
                            UOMId = product.UOMId,
                            Quantity = 0,
                            OriginHandlingUnitId = originHandlingUnit?.Id,
                            Lot = lot,
                            LotId = lot?.Id,
                            OriginLocation = productionOrder.OriginLocation,
                            DestinationLocation = productionLocation
                        };
                        documentLine.DocumentLineAllocations.Add(documentLineAllocation);
                    }
                    // Adds the packaging line quantity per increment, then recomputes the line
                    // total from its allocations.
                    documentLineAllocation.Quantity += productPackagingLine.Quantity;
                    documentLine.Quantity = documentLine.DocumentLineAllocations.Sum(dla => dla.Quantity);
                }
            }

            // Update production run product quantity
            productionRunProduct.Quantity += 1;

            // Saves the document with its new and changed lines and allocations, then the run
            // product whose Quantity was raised by one. Both writes belong to the open
            // transaction.
            await _documentService.SaveDocumentAsync(productionOrder);
            await _productionRunProductRepository.UpdateAsync(productionRunProduct);

            // Committing only after both saves means the order and the run product quantity change
            // together or not at all.
            await transaction.CommitAsync();

            // Returns the run loaded at the start, whose matched product now carries the
            // incremented quantity in memory.
            return productionRun;
        }
        catch
        {
            // Any exception, including the not-found and validation exceptions above, undoes every
            // write of this call before being rethrown.
            await transaction.RollbackAsync();
            throw;
        }
    }
}
