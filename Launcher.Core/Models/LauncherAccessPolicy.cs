/*
 * Records whether ownership of DayZ and of Arma 3 was verified, and maps a game ID to either
 * access or a blocking message. Full allows both games and BrowseOnly allows neither.
 */
namespace Launcher.Core.Models;

public sealed record LauncherAccessPolicy(bool DayZOwnershipVerified, bool Arma3OwnershipVerified = true)
{
    public const string OwnershipRequiredMessage =
        "DayZ ownership must be verified before joining servers or downloading Workshop mods. Start Steam with an account that owns DayZ, then restart DZC Launcher.";
    public const string Arma3OwnershipRequiredMessage =
        "Arma 3 ownership must be verified before joining servers or downloading Workshop mods. Start Steam with an account that owns Arma 3, then restart DZC Launcher.";

    public static LauncherAccessPolicy Full { get; } = new(true, true);
    public static LauncherAccessPolicy BrowseOnly { get; } = new(false, false);

    /// <summary>
    /// True when either game is unverified, so any policy from BrowseOnlyFor counts as browse-only.
    /// </summary>
    public bool IsBrowseOnly => !DayZOwnershipVerified || !Arma3OwnershipVerified;

    /// <summary>
    /// Blocks only the named game: "arma3" in any case blocks Arma 3 and leaves DayZ open, and
    /// every other ID blocks DayZ.
    /// </summary>
    public static LauncherAccessPolicy BrowseOnlyFor(string gameId) =>
        string.Equals(gameId, "arma3", StringComparison.OrdinalIgnoreCase)
            ? new(true, false)
            : new(false, true);

    /// <summary>
    /// IDs match case-insensitively; unknown IDs never get access.
    /// </summary>
    public bool CanAccessGame(string gameId) => gameId.ToLowerInvariant() switch
    {
        "dayz" => DayZOwnershipVerified,
        "arma3" => Arma3OwnershipVerified,
        _ => false
    };

    public string? GetAccessBlockReason(string gameId)
    {
        // Unknown IDs get the DayZ message, since only "arma3" selects the Arma 3 text.
        return CanAccessGame(gameId) ? null :
            string.Equals(gameId, "arma3", StringComparison.OrdinalIgnoreCase)
                ? Arma3OwnershipRequiredMessage
                : OwnershipRequiredMessage;
    }

    public void EnsureGameAccess(string gameId)
    {
        var reason = GetAccessBlockReason(gameId);
        if (reason is not null)
            throw new InvalidOperationException(reason);
    }

    public void EnsureDayZAccess() => EnsureGameAccess("dayz");
}
