namespace Launcher.Api;

using System.Collections.Generic;
using System.Text.Json.Serialization;

[JsonSourceGenerationOptions(
    PropertyNameCaseInsensitive = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UseStringEnumConverter = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(AnalyticsEventRequestDto))]
[JsonSerializable(typeof(List<AnnouncementDto>))]
[JsonSerializable(typeof(LauncherReleaseDto))]
[JsonSerializable(typeof(LauncherConfigDto))]
[JsonSerializable(typeof(PaginatedServersDto))]
[JsonSerializable(typeof(ServerDto))]
[JsonSerializable(typeof(List<ModReferenceDto>))]
[JsonSerializable(typeof(ServerIntelligenceDto))]
[JsonSerializable(typeof(ServerHistoryDto))]
[JsonSerializable(typeof(ServerRefreshDto))]
[JsonSerializable(typeof(LaunchManifestDto))]
internal partial class PlatformApiJsonContext : JsonSerializerContext;
