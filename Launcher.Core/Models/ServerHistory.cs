/*
 * Plain records with no behaviour: a server's history, with its generation time, range, two
 * summary windows, points and capacity changes; one window's sample statistics; and a page of
 * servers with an optional next cursor and total estimate.
 */
namespace Launcher.Core.Models;

public sealed record ServerHistory(
    DateTimeOffset GeneratedAt,
    int RangeHours,
    ServerHistoryWindow Last24Hours,
    ServerHistoryWindow Last7Days,
    IReadOnlyList<ServerHistoryPoint> Points,
    IReadOnlyList<ServerCapacityChange> CapacityChanges);

/// <summary>
/// A MaxPlayers change from From to To at time At.
/// </summary>
public sealed record ServerCapacityChange(DateTimeOffset At, int From, int To);

public sealed record ServerIntelligenceWindow(
    int SampleCount,
    int OnlineSampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);

public sealed record PaginatedServers(IReadOnlyList<ServerSummary> Items, string? NextCursor, int? TotalEstimate);
