/*
 * Records mirroring the platform API's JSON payloads: launcher configuration, paged server
 * listings, per-server refresh, history and intelligence snapshots, launch manifests and outgoing
 * analytics events. ListingsJsonContext, a source-generated System.Text.Json context, serializes
 * them with camelCase property names, reads names case-insensitively, and omits nulls when
 * writing. Records nested inside a registered root, such as ServerIntelligenceCurrentDto or
 * LaunchOptionDto, get generated metadata through that root rather than needing their own
 * attribute.
 */
using System;
using System.Collections.Generic;

namespace Launcher.Api.Listings
{
    /// <summary>
    /// Release is nullable, so a configuration payload may carry no release entry and callers must
    /// check it before reading Version or Url.
    /// </summary>
    public record LauncherConfigDto(
        string LauncherName,
        LauncherReleaseDto? Release,
        List<ModReferenceDto> RecommendedMods,
        List<AnnouncementDto> ActiveAnnouncements,
        string Branding);

    /// <summary>
    /// Date is kept as the raw string from the payload; no date parsing happens during
    /// deserialization.
    /// </summary>
    public record AnnouncementDto(
        string Id,
        string Title,
        string Content,
        string Date);

    public record LauncherReleaseDto(
        string Version,
        string Date,
        string Url);

    /// <summary>
    /// Servers holds the entries for one page; TotalCount, Page and PageSize are carried separately
    /// from Servers.Count.
    /// </summary>
    public record PaginatedServersDto(
        int TotalCount,
        int Page,
        int PageSize,
        List<ServerDto> Servers);

    /// <summary>
    /// RecommendedMods reuses ModReferenceDto, the same shape as the launcher-wide list in
    /// LauncherConfigDto.
    /// </summary>
    public record ServerDto(
        string Id,
        string Name,
        string Ip,
        int Port,
        string Description,
        string Provider,
        string Version,
        string VersionType,
        int Players,
        int MaxPlayers,
        string Map,
        string State,
        List<ModReferenceDto> RecommendedMods,
        string HealthStatus,
        string TrustLevel);

    public record ModReferenceDto(
        string ModId,
        string Name,
        string Version,
        string Source);

    /// <summary>
    /// Its fields are a subset of ServerDto's, with the same names, so a refresh can be matched to
    /// a listed server by Id.
    /// </summary>
    public record ServerRefreshDto(
        string Id,
        int Players,
        int MaxPlayers,
        string State,
        string HealthStatus,
        string TrustLevel);

    /// <summary>
    /// PolledAtUtc stays a string, so any time arithmetic requires the caller to parse it first.
    /// </summary>
    public record ServerHistoryDto(
        string Id,
        int Players,
        int MaxPlayers,
        bool Online,
        bool Healthy,
        string Status,
        string PolledAtUtc);

    /// <summary>
    /// The percentages, Current and HourlyProfile are all nullable, so a server with no samples can
    /// arrive with only Id, Status and the counts filled in.
    /// </summary>
    public record ServerIntelligenceDto(
        string Id,
        string Status,
        int CurrentPlayers,
        int BestSeenPlayers,
        string CurrentSince,
        double? AvailabilityPercent,
        double? QueryReliabilityPercent,
        ServerIntelligenceCurrentDto? Current,
        IReadOnlyList<ServerHourlyProfileDto>? HourlyProfile);

    public record ServerIntelligenceCurrentDto(
        int Players,
        int MaxPlayers,
        double? TypicalPlayersThisHour,
        double? DeltaFromTypical,
        string Trend);

    /// <summary>
    /// HourUtc is a plain int; nothing here limits it to a range. The averages and the peak are
    /// nullable.
    /// </summary>
    public record ServerHourlyProfileDto(
        int HourUtc,
        int SampleCount,
        double? AvailabilityPercent,
        double? AveragePlayers,
        int? PeakPlayers);

    /// <summary>
    /// EndsAt is the only DateTime in these records, so System.Text.Json parses it during
    /// deserialization, while the other timestamps stay strings.
    /// </summary>
    public record LaunchManifestDto(
        string LauncherName,
        DateTime? EndsAt,
        List<LaunchOptionDto> Options);

    /// <summary>
    /// When PlayerEconomyEligible or Recommendation is absent from the JSON, it takes the type's
    /// default value (false or 0).
    /// </summary>
    public record LaunchOptionDto(
        string Id,
        string Label,
        string ServerId,
        string? ModId,
        string? Launcher,
        string? Provider,
        int Recommendation,
        string? Slug,
        string? OriginUrl,
        string? ManifestUrl,
        string? AttributionLabel,
        IReadOnlyList<string>? SourceBadges,
        bool PlayerEconomyEligible);

    /// <summary>
    /// Serialized through ListingsJsonContext, which omits null properties on write, so an event
    /// with no ServerId, ModId, Success, ErrorStage, ErrorCode or DurationMs sends only "type". Any
    /// new record must also be registered there with a JsonSerializable attribute or the
    /// source-generated context cannot handle it.
    /// </summary>
    public record AnalyticsEventRequestDto(
        string Type,
        string? ServerId,
        string? ModId,
        bool? Success,
        string? ErrorStage,
        string? ErrorCode,
        long? DurationMs);

    [System.Text.Json.Serialization.JsonSourceGenerationOptions(
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase,
        UseStringEnumConverter = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [System.Text.Json.Serialization.JsonSerializable(typeof(LauncherConfigDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(List<AnnouncementDto>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(LauncherReleaseDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(PaginatedServersDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ServerDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(List<ModReferenceDto>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ServerRefreshDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ServerHistoryDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ServerIntelligenceDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(LaunchManifestDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(AnalyticsEventRequestDto))]
    internal partial class ListingsJsonContext : System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
