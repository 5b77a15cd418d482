/*
 * Stores a document together with its lines and each line's allocations, one row at a time through
 * a repository per entity type. Before each write, navigation objects are turned into foreign-key
 * Ids. The order is header, then each line, then that line's allocations, because each child row
 * needs the Id its parent received on save.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;
using Shared.DB.Repositories;
using Shared.Events.Interfaces;
using Shared.Interfaces;

namespace Shared.DB.Services;

public class DBDocumentService(AppDbContext dbContext, IBaseRepository<Document> repository, IEntityEventStore entityEventStore)
    : DBBaseEntityService<Document>(dbContext, repository, entityEventStore), IDocumentService
{
    private readonly BaseRepository<DocumentLine> _documentLineRepository = new(dbContext);
    private readonly BaseRepository<DocumentLineAllocation> _documentLineAllocationRepository = new(dbContext);
    private readonly BaseRepository<Lot> _lotRepository = new(dbContext);

    public async Task<Document> SaveDocumentAsync(Document document)
    {
        document.ProductionLotId = document.ProductionLot?.Id ?? document.ProductionLotId;
        document.OriginLocationId = document.OriginLocation?.Id ?? document.OriginLocationId;
        // Raises the document's created or updated event, while lines, allocations and lots raise
        // none; the instance returned is the one passed in.
        document = await SaveAsync(document);

        foreach (var documentLine in document.DocumentLines ?? [])
        {
            documentLine.DocumentId = document.Id;
            documentLine.ProductId = documentLine.Product?.Id ?? documentLine.ProductId;
            documentLine.UOMId = documentLine.UOM?.Id ?? documentLine.UOMId;
            await SaveRowAsync(_documentLineRepository, documentLine);

            foreach (var allocation in documentLine.DocumentLineAllocations ?? [])
            {
                // A lot without an Id is inserted first so that its new Id can fill LotId below.
                // LotUtil.CreateHatcheryLot builds such a lot, because it leaves Id unset.
                if (allocation.Lot is { Id: null })
                {
                    await _lotRepository.AddAsync(allocation.Lot);
                }
                allocation.DocumentId = document.Id;
                allocation.DocumentLineId = documentLine.Id;
                allocation.ProductId = allocation.Product?.Id ?? allocation.ProductId;
                allocation.UOMId = allocation.UOM?.Id ?? allocation.UOMId;
                allocation.LotId = allocation.Lot?.Id ?? allocation.LotId;
                allocation.OriginLocationId = allocation.OriginLocation?.Id ?? allocation.OriginLocationId;
                allocation.DestinationLocationId = allocation.DestinationLocation?.Id ?? allocation.DestinationLocationId;
                await SaveRowAsync(_documentLineAllocationRepository, allocation);
            }
        }

        return document;
    }

    /// <summary>
    /// Applies the same add-or-update rule as SaveAsync but raises no event, and each call commits
    /// on its own.
    /// </summary>
    static Task<T> SaveRowAsync<T>(BaseRepository<T> repository, T entity) where T : BaseEntity
    {
        return entity.Id == null ? repository.AddAsync(entity) : repository.UpdateAsync(entity);
    }
}
