/*
 * Immutable positional records that shape server statistics: availability and player aggregates
 * per time window, a current-versus-typical snapshot, per-hour profiles, and history point lists
 * for the same three spans.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Launcher.Api;

/// <summary>
/// Counts are non-nullable while every aggregate is nullable, so a window can report samples with
/// no average or peak.
/// </summary>
public sealed record ServerIntelligenceWindowDto(
    int SampleCount,
    int OnlineSampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);

public sealed record ServerIntelligenceWindowsDto(
    ServerIntelligenceWindowDto Last24Hours,
    ServerIntelligenceWindowDto Last7Days,
    ServerIntelligenceWindowDto Last30Days);

public sealed record ServerIntelligenceCurrentDto(
    int Players,
    int MaxPlayers,
    double? TypicalPlayersThisHour,
    double? DeltaFromTypical,
    string Trend);

public sealed record ServerHourlyProfileDto(
    int HourUtc,
    int SampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers);

/// <summary>
/// Uses the same three spans as ServerIntelligenceWindowsDto, but holds lists of points instead of
/// aggregates.
/// </summary>
public sealed record ServerIntelligenceSeriesDto(
    List<ServerHistoryPointDto> Last24Hours,
    List<ServerHistoryPointDto> Last7Days,
    List<ServerHistoryPointDto> Last30Days);
