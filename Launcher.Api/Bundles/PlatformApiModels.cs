/*
 * Records model the JSON payloads of the launcher platform API: the launcher configuration with
 * its nested feature flags and current release, announcements, and release changelogs.
 * BundlesJsonContext is a source-generated serializer context for these and the other registered
 * root types. Its options bind camelCase keys case-insensitively, write enums as strings and omit
 * null properties when writing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Launcher.Core.Services;

namespace Launcher.Api.Bundles;

/// <summary>
/// Bound through BundlesJsonContext, so JSON keys are camelCase (apiUrl, bundleBaseUrl) and
/// matched case-insensitively on read.
/// </summary>
public sealed record LauncherConfigDto(
    string Branch,
    string ApiUrl,
    string NewsUrl,
    string BundleBaseUrl,
    string ModpackManifestUrl,
    string BundleDownloadUrl,
    string Signature,
    LauncherFeaturesDto Features,
    LauncherReleaseDto Update);

/// <summary>
/// Registered only as List&lt;AnnouncementDto&gt;, so announcements are read as a JSON array;
/// RelativeTime stays a display string and is never parsed as a date.
/// </summary>
public sealed record AnnouncementDto(
    string Title,
    string Href,
    string Type,
    string RelativeTime,
    string Summary);

[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(LauncherConfigDto))]
[JsonSerializable(typeof(List<AnnouncementDto>))]
[JsonSerializable(typeof(LauncherReleaseDto))]
[JsonSerializable(typeof(PaginatedServersDto))]
[JsonSerializable(typeof(ServerDto))]
[JsonSerializable(typeof(List<ModReferenceDto>))]
[JsonSerializable(typeof(ServerRefreshDto))]
[JsonSerializable(typeof(ServerHistoryDto))]
[JsonSerializable(typeof(ServerIntelligenceDto))]
[JsonSerializable(typeof(LaunchManifestDto))]
[JsonSerializable(typeof(AnalyticsEventRequestDto))]
internal partial class BundlesJsonContext : JsonSerializerContext;

public sealed record LauncherFeaturesDto(
    bool Arma3Enabled,
    bool WorkshopDownloads,
    bool RealGameLaunch);

/// <summary>
/// Used both as the config's Update and as a standalone root. PublishedAtUtc and Size are kept as
/// raw strings, while Build must be a JSON number.
/// </summary>
public sealed record LauncherReleaseDto(
    string Version,
    string Channel,
    int Build,
    string Summary,
    string PublishedAtUtc,
    string DownloadUrl,
    string NotesUrl,
    bool Mandatory,
    string Size,
    string Sha256,
    string Signature,
    LauncherReleaseChangelogDto? Changelog);

/// <summary>
/// Sections is non-nullable but UpgradeNotes may be null, and a null list is omitted when writing.
/// </summary>
public sealed record LauncherReleaseChangelogDto(
    string Summary,
    List<LauncherReleaseChangelogSectionDto> Sections,
    List<string>? UpgradeNotes);

/// <summary>
/// Type is a plain string, so the string enum converter does not touch it.
/// </summary>
public sealed record LauncherReleaseChangelogSectionDto(
    string Type,
    string? Title,
    List<string> Items);
