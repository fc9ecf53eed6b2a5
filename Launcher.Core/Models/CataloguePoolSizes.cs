/*
 * Holds seven integer counts, one per named catalogue pool, as an immutable value.
 */
namespace Launcher.Core.Models;

public readonly record struct CataloguePoolSizes(
    int TextIds,
    int Games,
    int Names,
    int States,
    int Regions,
    int Maps,
    int Hosts);
