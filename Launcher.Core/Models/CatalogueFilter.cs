/*
 * Immutable set of server-catalogue filter criteria, with every default choosing the widest
 * result: all views, listings and server types, sorted by players, nothing narrowed.
 */
namespace Launcher.Core.Models;

/// <summary>
/// Being a record, two filters with identical settings compare equal and hash alike.
/// </summary>
public sealed record CatalogueFilter(
    CatalogueView View = CatalogueView.All,
    CatalogueSort Sort = CatalogueSort.Players,
    string Region = null,
    string Map = null,
    CatalogueServerType ServerType = CatalogueServerType.Any,
    bool HasPlayers = false,
    bool HasAvailableSlots = false,
    bool VerifiedOnly = false,
    string GameId = null,
    CatalogueListing Listing = CatalogueListing.All,
    bool HidePassworded = false,
    bool SecureOnly = false,
    bool BattlEyeOnly = false,
    bool FirstPersonOnly = false);
