/*
 * Records that carry server population statistics: time windows, an hourly profile, current player
 * counts against typical, history points and capacity changes. PopulationHistoryGraph turns
 * history points into a fixed number of averaged time buckets for graphing.
 */
using System;
using System.Collections.Generic;

namespace Launcher.Core.Models;

public sealed record ServerHourlyProfile(
    int HourUtc,
    int SampleCount,
    double? AvailabilityPercent,
    double? AveragePlayers,
    int? PeakPlayers);

public sealed record ServerIntelligenceCurrent(
    int Players,
    int MaxPlayers,
    double? TypicalPlayersThisHour,
    double? DeltaFromTypical,
    string Trend);

public sealed record ServerIntelligence(
    DateTimeOffset GeneratedAt,
    DateTimeOffset? CollectedSince,
    ServerIntelligenceWindow Last24Hours,
    ServerIntelligenceWindow Last7Days,
    ServerIntelligenceWindow Last30Days,
    ServerIntelligenceCurrent Current,
    IReadOnlyList<ServerHourlyProfile> HourlyProfile,
    IReadOnlyList<ServerHistoryPoint> Last24HourPoints,
    IReadOnlyList<ServerHistoryPoint> Last7DayPoints,
    IReadOnlyList<ServerHistoryPoint> Last30DayPoints,
    IReadOnlyList<ServerCapacityChange> CapacityChanges);

public static class PopulationHistoryGraph
{
    public static IReadOnlyList<int> BucketPlayers(
        IEnumerable<ServerHistoryPoint> points,
        DateTimeOffset from,
        DateTimeOffset to,
        int bucketCount = 48)
    {
        // A zero or negative bucket count becomes a single bucket.
        var safeCount = Math.Max(1, bucketCount);
        if (to <= from)
            return Array.Empty<int>();

        var sums = new int[safeCount];
        var counts = new int[safeCount];
        var spanTicks = (to - from).Ticks;
        if (spanTicks <= 0)
            return Array.Empty<int>();

        foreach (var point in points)
        {
            if (point.At < from || point.At > to)
                continue;

            var ratio = (point.At - from).Ticks / (double)spanTicks;
            // Example: with a 24-hour span and 48 buckets, a point at 12h gives ratio 0.5 and
            // index 24. A point exactly at `to` gives 48, which is clamped to 47.
            var index = (int)Math.Clamp(Math.Floor(ratio * safeCount), 0, safeCount - 1);
            // Offline points count as zero players in the average, and negative player counts are
            // floored at zero.
            sums[index] += point.Online ? Math.Max(0, point.Players) : 0;
            counts[index]++;
        }

        var result = new int[safeCount];
        var last = 0;
        var hasLast = false;
        for (var i = 0; i < safeCount; i++)
        {
            if (counts[i] > 0)
            {
                last = (int)Math.Round(sums[i] / (double)counts[i]);
                hasLast = true;
            }

            // Empty buckets repeat the last filled bucket's average; buckets before the first
            // filled one stay zero.
            result[i] = hasLast ? last : 0;
        }

        return result;
    }
}
