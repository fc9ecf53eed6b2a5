/*
 * Captures a server's name, map, capacity and workshop mod ids at one moment.
 */
namespace Launcher.Core.Models;

public sealed record ServerVisitSnapshot(
    string ServerId,
    string Name,
    string Map,
    int MaxPlayers,
    IReadOnlyList<string> WorkshopModIds,
    DateTimeOffset RecordedAt);
