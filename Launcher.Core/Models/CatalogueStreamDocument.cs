/*
 * Holds a streamed catalogue, its optional save time, and whether an array was found.
 */
namespace Launcher.Core.Models;

public sealed record CatalogueStreamDocument(
    CompactServerCatalogue Catalogue,
    DateTimeOffset? SavedAt,
    bool FoundCatalogueArray);
