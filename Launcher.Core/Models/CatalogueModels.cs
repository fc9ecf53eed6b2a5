/*
 * Records describe catalogue servers, endpoints, mods, launch fields and manifest signatures, and
 * CatalogueMemory rewrites a server list so equal strings share one instance.
 */
namespace Launcher.Core.Models;

public sealed record ServerEndpoint(string Host, int GamePort, int? QueryPort);

public sealed record ServerSummary(
    string Id,
    string Name,
    string State,
    string Region,
    string Map,
    int Players,
    int MaxPlayers,
    ServerEndpoint Endpoint,
    bool Verified,
    bool Modded,
    int ModCount,
    string GameId = "dayz",
    DayZServerTags Tags = DayZServerTags.None);

public static class CatalogueMemory
{
    /// <summary>
    /// Each element is replaced with a copy whose GameId, State, Region, Map and endpoint Host
    /// reuse the first equal string seen, so a hundred servers on one map end up sharing one map
    /// string.
    /// </summary>
    public static void CompactStringsInPlace(List<ServerSummary> servers)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 0; index < servers.Count; index++)
        {
            var server = servers[index];
            // A null endpoint stays null, and the host is pooled only by copying the endpoint
            // record.
            var endpoint = server.Endpoint is null ? null : server.Endpoint with { Host = Pool(values, server.Endpoint.Host) };
            servers[index] = server with
            {
                // Server names and IDs are arbitrary per-server strings and stay unique.
                GameId = Pool(values, server.GameId), State = Pool(values, server.State),
                Region = Pool(values, server.Region), Map = Pool(values, server.Map), Endpoint = endpoint
            };
        }
    }

    /// <summary>
    /// The key is its own value, so the first string stored under an ordinal key is what every
    /// later equal string resolves to.
    /// </summary>
    private static string Pool(Dictionary<string, string> values, string value)
    {
        if (values.TryGetValue(value, out var pooled)) return pooled;
        values[value] = value;
        return value;
    }
}

public sealed record ModReference(
    string Provider,
    string ExternalId,
    string Name,
    bool Required,
    int LoadOrder,
    IReadOnlyList<string> Dependencies);

public sealed record StructuredLaunchFields(
    string Address,
    int Port,
    bool PasswordRequired,
    IReadOnlyList<ModReference> Mods,
    string ConnectProfile,
    IReadOnlyList<string> ExtraAllowlistedFlags);

public sealed record ManifestSignature(string Algorithm, string KeyId, string Value);
