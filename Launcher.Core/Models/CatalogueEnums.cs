namespace Launcher.Core.Models;

public enum CatalogueView
{
    All,
    Favorites,
    Recent
}

public enum CatalogueSort
{
    Players,
    Name,
    Map,
    Region,
    Mods
}

public enum CatalogueServerType
{
    Any,
    Vanilla,
    Modded
}

public enum CatalogueListing
{
    All,
    Official,
    Community
}

/// <summary>
/// Server metadata bits; the catalogue JSON carries them as one number.
/// </summary>
[Flags]
public enum DayZServerTags
{
    None = 0,
    Known = 1,
    External = 2,
    Passworded = 4,
    Secure = 8,
    BattlEye = 16,
    NoThirdPerson = 32
}
