namespace Launcher.Core;

/// <summary>
/// The launcher's settings store, handed in by the caller.
/// </summary>
public interface ILauncherSettingsService;

public interface ILauncherLogService
{
    void LogNetworkFailure(string url, Exception exception);

    void LogAppError(string message);
}

public static class LauncherVersion
{
    /// <summary>
    /// The version of this assembly, as major.minor.build.
    /// </summary>
    public static string Version { get; } = typeof(LauncherVersion).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
}

public static class WireLimits
{
    /// <summary>
    /// The largest catalogue response body the client reads.
    /// </summary>
    public const int MaxCatalogBytes = 16 * 1024 * 1024;
}

public sealed record CloudProfile(Guid Id, string Name);

public enum ServerState
{
    Unknown,
    Online,
    Offline
}

/// <summary>
/// A published launcher release; Downloaded counts the bytes fetched so far.
/// </summary>
public sealed class LauncherUpdateInfo
{
    public string LatestVersion { get; init; } = "";
    public long Downloaded { get; set; }
    public string MinimumSupportedVersion { get; init; } = "";
    public string DownloadUrl { get; init; } = "";
    public string ReleaseNotes { get; init; } = "";
    public string Sha256 { get; init; } = "";
    public bool Mandatory { get; init; }
    public int RolloutPercentage { get; init; }
    public DateTimeOffset PublishedAt { get; init; }
}
