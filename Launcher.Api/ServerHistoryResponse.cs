/*
 * Immutable positional records give the shape of server activity history. The history record holds
 * two summary windows, a list of sampled points and a list of capacity changes, and the
 * intelligence record reuses the capacity-change record.
 */
using System;
using System.Collections.Generic;

namespace Launcher.Api;

public sealed record ServerHistoryDto(
    DateTimeOffset GeneratedAt,
    int RangeHours,
    ServerHistoryWindowDto Last24Hours,
    ServerHistoryWindowDto Last7Days,
    List<ServerHistoryPointDto> Points,
    List<ServerCapacityChangeDto> CapacityChanges);

/// <summary>
/// Every field except SampleCount is nullable, so a window can carry a count with no statistics.
/// </summary>
public sealed record ServerHistoryWindowDto(
    int SampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);

public sealed record ServerHistoryPointDto(
    DateTimeOffset At,
    int Players,
    int MaxPlayers,
    bool Online);

/// <summary>
/// From and To hold the values before and after the change at At.
/// </summary>
public sealed record ServerCapacityChangeDto(DateTimeOffset At, int From, int To);

public sealed record ServerIntelligenceDto(
    DateTimeOffset GeneratedAt,
    DateTimeOffset? CollectedSince,
    ServerIntelligenceWindowsDto Windows,
    ServerIntelligenceCurrentDto Current,
    List<ServerHourlyProfileDto> HourlyProfile,
    ServerIntelligenceSeriesDto Series,
    List<ServerCapacityChangeDto> CapacityChanges);
