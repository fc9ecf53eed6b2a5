namespace Launcher.Api;

// Request body for POST /v1/analytics/events.
public sealed record AnalyticsEventRequestDto(
    string EventName,
    string? ServerId,
    string? LauncherId,
    string? LaunchMethod,
    string? LauncherVariant,
    string? LauncherVersion,
    string? LauncherOs);

// ServerIntelligenceWindowDto is the 24/7/30d aggregate for one time window.
public sealed record ServerHistoryDto(
    DateTimeOffset GeneratedAt,
    int RangeHours,
    ServerHistoryWindowDto Last24Hours,
    ServerHistoryWindowDto Last7Days,
    List<ServerHistoryPointDto> Points,
    List<ServerCapacityChangeDto> CapacityChanges);

/// <summary>
/// Fields for one history window; PeakAt and BusiestHourUtc are null when the window has no peak to
/// report.
/// </summary>
public sealed record ServerHistoryWindowDto(
    int SampleCount,
    double AvailabilityPercent,
    double AveragePlayers,
    int PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);

/// <summary>
/// The GetServerIntelligenceAsync mapping dereferences Windows, Current and Series directly, so
/// each must be present in the response.
/// </summary>
public sealed record ServerIntelligenceDto(
    DateTimeOffset GeneratedAt,
    DateTimeOffset? CollectedSince,
    ServerIntelligenceWindowsDto Windows,
    ServerIntelligenceCurrentDto Current,
    List<ServerHourlyProfileDto> HourlyProfile,
    ServerIntelligenceSeriesDto Series,
    List<ServerCapacityChangeDto> CapacityChanges);

public sealed record ServerIntelligenceWindowsDto(
    ServerIntelligenceWindowDto Last24Hours,
    ServerIntelligenceWindowDto Last7Days,
    ServerIntelligenceWindowDto Last30Days);

/// <summary>
/// Adds OnlineSampleCount to the history window's fields.
/// </summary>
public sealed record ServerIntelligenceWindowDto(
    int SampleCount,
    int OnlineSampleCount,
    double AvailabilityPercent,
    double AveragePlayers,
    int PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);

/// <summary>
/// Player figures are nullable because a live reading may be missing.
/// </summary>
public sealed record ServerIntelligenceCurrentDto(
    int? Players,
    int? MaxPlayers,
    double? TypicalPlayersThisHour,
    double? DeltaFromTypical,
    string Trend);

/// <summary>
/// One row for each UTC hour of the day.
/// </summary>
public sealed record ServerHourlyProfileDto(
    int HourUtc,
    int SampleCount,
    double AvailabilityPercent,
    double AveragePlayers,
    int PeakPlayers);

/// <summary>
/// Point series for the same three windows as ServerIntelligenceWindowsDto.
/// </summary>
public sealed record ServerIntelligenceSeriesDto(
    List<ServerHistoryPointDto> Last24Hours,
    List<ServerHistoryPointDto> Last7Days,
    List<ServerHistoryPointDto> Last30Days);

/// <summary>
/// Player counts are nullable because a sample can be offline.
/// </summary>
public sealed record ServerHistoryPointDto(
    DateTimeOffset At,
    int? Players,
    int? MaxPlayers,
    bool Online);

/// <summary>
/// Records a MaxPlayers change from From to To at time At.
/// </summary>
public sealed record ServerCapacityChangeDto(
    DateTimeOffset At,
    int From,
    int To);
