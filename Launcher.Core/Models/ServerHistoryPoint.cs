/*
 * Holds one timestamped sample of a server's player count, capacity and online state.
 */
namespace Launcher.Core.Models;

public sealed record ServerHistoryPoint(
    DateTimeOffset At,
    int Players,
    int MaxPlayers,
    bool Online);
