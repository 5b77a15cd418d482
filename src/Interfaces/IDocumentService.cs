/*
 * Document lookup, and saving a document with its lines and allocations.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IDocumentService
{
    Task<Document?> FindByIdAsync(Guid id, string[]? includes = null);
    Task<Document> SaveDocumentAsync(Document document);
}
