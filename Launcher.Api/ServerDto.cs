/*
 * Records describing one server, with its host and ports nested as an endpoint record.
 */
using System.Text.Json.Serialization;

namespace Launcher.Api;

/// <summary>
/// QueryPort is nullable, so an endpoint can have only a game port.
/// </summary>
public sealed record ServerEndpointDto(
    string Host,
    int GamePort,
    int? QueryPort
);

public sealed record ServerDto(
    string Id,
    string GameId,
    string Name,
    string State,
    string Region,
    string Map,
    int Players,
    int MaxPlayers,
    ServerEndpointDto Endpoint,
    bool Verified,
    bool Modded,
    int ModCount
);
