/*
 * Immutable positional records describing games, announcements, launcher configuration and
 * releases, launch manifests, server listings with usage statistics, and analytics events, with no
 * behaviour of their own. Some records nest others: ServerDto can carry a ServerIntelligenceDto,
 * which in turn holds window, hourly-profile and series records. Because these are records,
 * equality compares each property with its default comparer, so list and dictionary properties
 * match only when they are the same instance.
 */
namespace Launcher.Api.Platform;

public record GameDto(string Id, string Name);

/// <summary>
/// Trailing parameters have defaults, so callers may pass only the first five; an announcement is
/// then dismissible and enabled, with no game or link.
/// </summary>
public record AnnouncementDto(
    string Id,
    string Title,
    string Message,
    string Severity,
    string Surface,
    string? GameId = null,
    string? LinkUrl = null,
    string? LinkLabel = null,
    bool Dismissible = true,
    bool Enabled = true);
public record DiscordConfigDto(string ApplicationId, string LargeImageKey, bool Enabled);
public record LauncherDistributionDto(string Platform, string Url, string Sha256, long SizeBytes);
/// <summary>
/// EnabledGames may be null while SupportedGames may not. Features is a mutable Dictionary, so its
/// contents can change after the record is built.
/// </summary>
public record LauncherConfigDto(
    string ApiBaseUrl,
    IReadOnlyList<string> DeepLinkSchemes,
    IReadOnlyList<GameDto> SupportedGames,
    IReadOnlyList<string>? EnabledGames,
    string MinLauncherVersion,
    string ManifestPublicKeyId,
    Dictionary<string, bool> Features,
    DiscordConfigDto Discord);
public record ReleaseSectionDto(string Type, IReadOnlyList<string> Items);
public record LauncherReleaseDto(
    string Version,
    string Channel,
    DateTimeOffset PublishedAt,
    string Notes,
    string Summary,
    IReadOnlyList<ReleaseSectionDto> Sections,
    IReadOnlyList<string> UpgradeNotes,
    string Changelog,
    IReadOnlyList<LauncherDistributionDto> Artifacts,
    string Signature);
public record LaunchManifestSignatureDto(string Algorithm, string KeyId, string Value);
/// <summary>
/// Signature is the last parameter because it is optional. Leaving it out yields an unsigned
/// manifest with a null signature.
/// </summary>
public record LaunchManifestDto(
    string ServerId,
    string GameId,
    DateTimeOffset IssuedAt,
    DateTimeOffset ExpiresAt,
    IReadOnlyList<ModReferenceDto> Mods,
    string ConnectProfile,
    IReadOnlyList<string> ExtraAllowlistedFlags,
    LaunchManifestSignatureDto? Signature = null);
public record ModReferenceDto(
    string Id,
    string Name,
    bool Required,
    int LoadOrder,
    IReadOnlyList<string> Dependencies);
/// <summary>
/// NextCursor and TotalEstimate are nullable, so a page can be returned without either value.
/// </summary>
public record PaginatedServersDto(IReadOnlyList<ServerDto> Items, string? NextCursor, int? TotalEstimate);
public record AnalyticsEventRequestDto(
    string Kind,
    string? Path = null,
    string? Referrer = null,
    string? DownloadTarget = null,
    string? LauncherVariant = null,
    string? LauncherVersion = null,
    string? LauncherOs = null);
public record ServerRefreshDto(string Provider, string ExternalId, DateTimeOffset At, bool Success, string? Error);
public record ServerHistoryDto(string Region, string State, int Players, int MaxPlayers, DateTimeOffset At);
/// <summary>
/// CollectedSince here is separate from the one on HourlyProfile, and nothing keeps the two equal.
/// Points, CapacityChanges and Online default to null, 0 and false.
/// </summary>
public record ServerIntelligenceDto(
    string? RulesError,
    DateTimeOffset GeneratedAt,
    int RangeHours,
    ServerIntelligenceWindowDto Last24Hours,
    ServerIntelligenceWindowDto Last7Days,
    ServerIntelligenceWindowDto Last30Days,
    ServerIntelligenceHourlyProfileDto HourlyProfile,
    IReadOnlyList<ServerIntelligenceSeriesPointDto> Series,
    DateTimeOffset? CollectedSince,
    IReadOnlyList<ServerHistoryDto>? Points = null,
    int CapacityChanges = 0,
    bool Online = false);
/// <summary>
/// PeakAt and BusiestHourUtc are nullable, so a window can report counts without a peak time or
/// busiest hour.
/// </summary>
public record ServerIntelligenceWindowDto(
    int SampleCount,
    int OnlineSampleCount,
    decimal AvailabilityPercent,
    decimal AveragePlayers,
    int PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);
public record ServerIntelligenceHourProfileDto(
    int HourUtc,
    decimal? TypicalPlayersThisHour,
    decimal? DeltaFromTypical,
    string Trend);
public record ServerIntelligenceHourlyProfileDto(
    DateTimeOffset? CollectedSince,
    IReadOnlyList<ServerIntelligenceHourProfileDto> Hours);
public record ServerIntelligenceSeriesPointDto(
    DateTimeOffset At,
    int Players,
    int MaxPlayers);
/// <summary>
/// Only the trailing flags, ModCount and Intelligence have defaults. A listing built without them
/// is unverified and unmodded, with zero mods and no intelligence.
/// </summary>
public record ServerDto(
    string Id,
    string GameId,
    string Name,
    string Host,
    int GamePort,
    int QueryPort,
    string Region,
    string State,
    int Players,
    int MaxPlayers,
    string Endpoint,
    bool Verified = false,
    bool Modded = false,
    int ModCount = 0,
    ServerIntelligenceDto? Intelligence = null);
