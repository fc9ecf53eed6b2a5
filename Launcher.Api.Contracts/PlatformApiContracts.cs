/*
 * Declares the records the API client sends and receives, plus small result types the launcher
 * uses on its own. Most are positional records whose constructor parameters become the JSON
 * properties. LaunchManifestDto is instead property-based, with initializers that fill in absent
 * fields. LauncherReleaseDto adds a conversion to Core.LauncherUpdateInfo, and AnnouncementDto
 * adds a time-window check.
 */
using System.Text.Json.Serialization;

namespace Launcher.Api.Contracts;

public record CatalogQueryDto(
    string? Query,
    string? Game,
    IReadOnlyList<string>? Mods = null,
    List<string>? Maps = null,
    List<string>? GameModes = null);

public record PaginatedServerRowDto(
    Guid Id,
    int? Game,
    string? GameName,
    string? Group,
    string? Name,
    string? Host,
    ushort Port,
    string? LaunchProtocol,
    string? ExternalId,
    int? MaxPlayers,
    DateTimeOffset? CurrentTime,
    DateTimeOffset? UpdatedAt);

public record CatalogResultDto(int Total, PaginatedServerRowDto[] Rows, int Page, int PageSize);

/// <summary>
/// Servers is an array and Filters is a list. The client's fallback for a null body builds this
/// record with Total 0 and both collections empty.
/// </summary>
public record PaginatedServersDto(
    int Total,
    ServerDto[] Servers,
    List<FilterOptionDto> Filters,
    int Page,
    int PageSize);

/// <summary>
/// Status has a parameter default, so a body that omits it deserializes with "online", while
/// CloudServerId stays null.
/// </summary>
public record ServerDto(
    Guid Id,
    int Game,
    string GameName,
    string Name,
    string Group,
    string Host,
    ushort Port,
    string? Map,
    List<string>? MapAlternatives,
    string? MapDesc,
    string? GameMode,
    List<string>? GameModeAlternatives,
    int? MaxPlayers,
    string? Version,
    List<string> Mods,
    Dictionary<int, string>? ModRefs,
    string? Platform,
    bool VacEnabled,
    List<Dictionary<string, object?>>? CountryCodes,
    string? Website,
    string? Email,
    string? Discord,
    string? GameTraits,
    long? Photo,
    int BgNr,
    DateTimeOffset? CrawlUpdatedAt,
    bool IsHidden,
    string? ExternalId,
    DateTimeOffset? CurrentTime,
    DateTimeOffset UpdatedAt,
    string? Status = "online",
    string? CloudServerId = null);

/// <summary>
/// When Sha256 is absent it defaults to an empty string rather than null, unlike the other optional
/// fields.
/// </summary>
public record LauncherConfigDto(
    string LatestVersion,
    string MinimumSupportedVersion,
    string DownloadUrl,
    string ReleaseNotes,
    string? Sha256 = "",
    string? Name = null,
    string? Description = null,
    string? Notification = null,
    string? ProtocolHandler = null,
    string? Environment = null,
    string? Tgver = null,
    string? SdkVersion = null,
    string? Platform = null,
    DateTimeOffset? PublishedAt = null);

public record LauncherReleaseDto(
    string LatestVersion,
    string MinimumSupportedVersion,
    string DownloadUrl,
    string ReleaseNotes,
    string Sha256,
    bool Mandatory,
    int RolloutPercentage,
    DateTimeOffset PublishedAt
)
{
    /// <summary>
    /// Downloaded starts at 0, and every other field is copied across one-to-one.
    /// </summary>
    public Core.LauncherUpdateInfo ToUpdateInfo()
    {
        return new Core.LauncherUpdateInfo
        {
            LatestVersion = LatestVersion,
            Downloaded = 0,
            MinimumSupportedVersion = MinimumSupportedVersion,
            DownloadUrl = DownloadUrl,
            ReleaseNotes = ReleaseNotes,
            Sha256 = Sha256,
            Mandatory = Mandatory,
            RolloutPercentage = RolloutPercentage,
            PublishedAt = PublishedAt
        };
    }
}

public record AnnouncementDto(
    int Id,
    string Title,
    string? Body,
    string Severity,
    DateTimeOffset StartsAt,
    DateTimeOffset? EndsAt,
    bool Dismissible,
    string? LearnMoreUrl) : IEquatable<AnnouncementDto>
{
    /// <summary>
    /// This is evaluated on every read against the current UTC time. StartsAt is inclusive, EndsAt
    /// is exclusive, and a null EndsAt means no end. With StartsAt 10:00 and EndsAt 12:00, the
    /// announcement is current at 10:00 and at 11:59, but not at 12:00.
    /// </summary>
    public bool IsCurrent => StartsAt <= DateTimeOffset.UtcNow && (!EndsAt.HasValue || EndsAt.Value > DateTimeOffset.UtcNow);
}

public enum LaunchStatus
{
    Allowed,
    NeedsMods,
    Denied,
    Error
}

public record LaunchManifestDto
{
    /// <summary>
    /// A body with no status key leaves Error in place, so a partial manifest is never read as
    /// Allowed.
    /// </summary>
    public LaunchStatus Status { get; init; } = LaunchStatus.Error;
    public string? Message { get; init; } = string.Empty;
    /// <summary>
    /// When the key is absent, the protocol falls back to "steam".
    /// </summary>
    public string Protocol { get; init; } = "steam";
    public string? ProtocolData { get; init; }
    public string? External_Id { get; init; }
    public int? App_Id { get; init; }
    /// <summary>
    /// These three lists start empty, so they are non-null whenever their keys are absent from the
    /// body.
    /// </summary>
    public List<string> Mod_Workshop_Ids { get; init; } = [];
    public List<string> Required_Mods { get; init; } = [];
    public List<string> Tap_Urls { get; init; } = [];
}

public record ModReferenceDto(
    int Id,
    int? Game,
    string? Name,
    string? WorkshopId,
    string? Website,
    string? Description,
    string? AltNames,
    DateTimeOffset UpdatedAt);

public record ServerRefreshDto(
    bool Ok,
    string Status,
    DateTimeOffset? CheckedAt,
    string? Error = null);

public record ServerHistoryPointDto(
    bool Ok,
    DateTimeOffset CheckedAt,
    int? PlayerCount,
    int? MaxPlayers,
    bool? VacEnabled,
    string? Hostname = null,
    string? MapName = null,
    int? LatencyMs = null,
    string? Error = null);

/// <summary>
/// Entries holds the individual checks, each with its own timestamp and optional details.
/// </summary>
public record ServerHistoryDto(Guid Id, List<ServerHistoryPointDto> Entries);

public record ServerIntelligenceWindowDto(
    int SampleCount,
    int OnlineSampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);

public record ServerIntelligenceWindowsDto(
    ServerIntelligenceWindowDto Last24Hours,
    ServerIntelligenceWindowDto Last7Days,
    ServerIntelligenceWindowDto Last30Days);

/// <summary>
/// The series mirror the three windows above, giving the raw points behind each summary.
/// </summary>
public record ServerIntelligenceSeriesDto(
    List<ServerHistoryPointDto> Last24Hours,
    List<ServerHistoryPointDto> Last7Days,
    List<ServerHistoryPointDto> Last30Days);

public record ServerIntelligenceDto(
    Guid Id,
    ServerIntelligenceWindowsDto Windows,
    ServerIntelligenceSeriesDto Series);

/// <summary>
/// Track fills Payload with an empty dictionary and AppVersion with the launcher version when
/// callers omit them.
/// </summary>
public record AnalyticsEventRequestDto(
    string Name,
    string? ServerId,
    Dictionary<string, string?> Payload,
    string? AppVersion);

public record FilterOptionDto(
    int Id,
    string Label,
    int Count,
    int? GameId = null);

public record RegionOptionDto(string? Code, string Label, int Count);

/// <summary>
/// Manifest defaults to null, so a result can report a denial with only a flag and a message.
/// </summary>
public record AccessFormResult(bool CanAccess, string Message, LaunchManifestDto? Manifest = null);

public record CollectionDetailsDto(Guid Id, string Name, LauncherCollectionItemDto[] Items);

public record LauncherCollectionItemDto(long Steam_File_Id);

public record ServerCheckResult(bool Ok, Core.ServerState? State, string? Error);
