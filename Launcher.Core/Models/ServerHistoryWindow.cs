/*
 * Aggregate figures over a number of samples, with each statistic except the count nullable.
 */
namespace Launcher.Core.Models;

public sealed record ServerHistoryWindow(
    int SampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers,
    DateTimeOffset? PeakAt,
    int? BusiestHourUtc);
