/*
 * Immutable records holding launcher configuration, with feature flags and Discord settings nested
 * inside the top-level config record.
 */
namespace Launcher.Api;

/// <summary>
/// Record equality compares the dictionary and lists by reference, not by their contents.
/// </summary>
public sealed record LauncherConfigDto(
    string ApiBaseUrl,
    Dictionary<string, string> DeepLinkSchemes,
    List<string> SupportedGames,
    List<string> EnabledGames,
    string MinLauncherVersion,
    string ManifestPublicKeyId,
    LauncherFeaturesDto Features,
    DiscordLauncherConfigDto Discord);

public sealed record LauncherFeaturesDto(
    bool Arma3Enabled,
    bool WorkshopDownloads,
    bool RealGameLaunch);

public sealed record DiscordLauncherConfigDto(
    bool Enabled,
    string ApplicationId,
    string LargeImageKey);
