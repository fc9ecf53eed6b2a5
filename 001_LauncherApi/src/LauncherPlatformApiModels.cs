using System.Text.Json.Serialization;

namespace Launcher.Api;

/// <summary>
/// Read through PlatformApiJsonContext, whose options match property names case-insensitively, so
/// service payloads in any casing bind. Nullable members are left out when writing, and Dismissible
/// is absent when false.
/// </summary>
public sealed record AnnouncementDto(
    string Id,
    string Title,
    string Message,
    string Severity,
    string Surface,
    string? GameId,
    string? LinkUrl,
    string? LinkLabel,
    bool Dismissible);

/// <summary>
/// Lists of announcements deserialize through PlatformApiJsonContext, but this record is not
/// registered there.
/// </summary>
public sealed record DiscordLauncherConfigDto(
    bool Enabled,
    string ApplicationId,
    string LargeImageKey);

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
internal partial class PlatformApiJsonContext : JsonSerializerContext;
