namespace Launcher.Api {
    using Launcher.Core.Models;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    
    
    /// <summary>
    /// Source-generated JSON serialization context for the launcher API DTOs.
    /// </summary>
    [System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNameCaseInsensitive=true, PropertyNamingPolicy=System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, UseStringEnumConverter=true, DefaultIgnoreCondition=System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(LauncherConfigDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(System.Collections.Generic.List<AnnouncementDto>))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(LauncherReleaseDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(PaginatedServersDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ServerDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(System.Collections.Generic.List<ModReferenceDto>))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ServerRefreshDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ServerHistoryDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(ServerIntelligenceDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(LaunchManifestDto))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(AnalyticsEventRequestDto))]
    internal partial class PlatformApiJsonContext : JsonSerializerContext {
    }
}
