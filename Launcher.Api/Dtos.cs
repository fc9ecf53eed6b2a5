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
