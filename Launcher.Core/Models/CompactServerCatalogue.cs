/*
 * Servers arrive in one of two ways: as parsed values passed to AddOrUpdateParsed, with each
 * string first turned into a pool index by an Intern method, or as a ServerSummary passed to
 * AddOrUpdate, which interns its strings itself. Rows keep the order in which their ids first
 * arrived, and a repeated id overwrites its row in place. ToList rebuilds ServerSummary objects by
 * looking each index up in its pool. Nothing removes a row or a pooled string.
 */
using System.Text.Json;

namespace Launcher.Core.Models;

/// <summary>
/// Server catalogue held as compact rows: each server is keyed by its id (a GUID, or the textual
/// id when it is not one), and its repeated strings are stored once in per-field pools and
/// referenced by index.
/// </summary>
public sealed class CompactServerCatalogue
{
    private readonly List<Row> _rows;
    /// <summary>
    /// Holds the rows added without a textual id; rows that have one go in _textRows, so each row
    /// is in exactly one map.
    /// </summary>
    private readonly Dictionary<Guid, int> _guidRows;
    private readonly Dictionary<string, int> _textRows = new(StringComparer.Ordinal);
    private readonly StringPool _games = new();
    private readonly StringPool _names = new();
    private readonly StringPool _states = new();
    private readonly StringPool _regions = new();
    private readonly StringPool _maps = new();
    private readonly StringPool _hosts = new();

    public CompactServerCatalogue(int capacity)
    {
        _rows = new List<Row>(capacity);
        _guidRows = new Dictionary<Guid, int>(capacity);
    }

    public int Count => _rows.Count;

    /// <summary>
    /// The first figure counts textual ids rather than a pool; the other six are the distinct
    /// strings held for each field.
    /// </summary>
    public CataloguePoolSizes PoolSizes => new(
        _textRows.Count, _games.Count, _names.Count, _states.Count, _regions.Count, _maps.Count, _hosts.Count);

    public void EnsureCapacity(int capacity)
    {
        _rows.EnsureCapacity(capacity);
        _guidRows.EnsureCapacity(capacity);
    }

    public void TrimExcess()
    {
        _rows.TrimExcess();
        _guidRows.TrimExcess();
        _textRows.TrimExcess();
    }

    public int InternGame(string value) => _games.Intern(value);

    public int InternState(string value) => _states.Intern(value);

    /// <summary>
    /// Reads the current token with GetString: a JSON null gives index -1, and a token that is
    /// neither a string nor null makes it throw.
    /// </summary>
    public int InternGame(ref Utf8JsonReader reader) => _games.Intern(reader.GetString());

    public int InternName(ref Utf8JsonReader reader) => _names.Intern(reader.GetString());

    public int InternState(ref Utf8JsonReader reader) => _states.Intern(reader.GetString());

    public int InternRegion(ref Utf8JsonReader reader) => _regions.Intern(reader.GetString());

    public int InternMap(ref Utf8JsonReader reader) => _maps.Intern(reader.GetString());

    public int InternHost(ref Utf8JsonReader reader) => _hosts.Intern(reader.GetString());

    public void AddOrUpdate(ServerSummary server)
    {
        var isGuid = Guid.TryParse(server.Id, out var id);
        // A failed parse leaves id as Guid.Empty and uses the raw text as the key, while a parsed
        // id comes back from ToList in lowercase, hyphenated form. Strings are interned before the
        // id lookup, so a replaced row's old strings stay in the pools.
        AddOrUpdateParsed(
            id, isGuid ? null : server.Id, _games.Intern(server.GameId), _names.Intern(server.Name),
            _states.Intern(server.State), _regions.Intern(server.Region), _maps.Intern(server.Map),
            server.Players, server.MaxPlayers, server.Endpoint is null ? -1 : _hosts.Intern(server.Endpoint.Host),
            server.Endpoint?.GamePort ?? 0, server.Endpoint?.QueryPort, server.Verified, server.Modded,
            server.ModCount, server.Tags);
    }

    /// <summary>
    /// Takes pool indexes from the Intern methods; a host below zero means no endpoint. A server
    /// whose id is already held replaces the earlier row.
    /// </summary>
    public void AddOrUpdateParsed(
        Guid id, string? textualId, int gameId, int nameId, int stateId, int regionId, int mapId,
        int players, int maxPlayers, int host, int gamePort, int? queryPort,
        bool verified, bool modded, int modCount, DayZServerTags tags)
    {
        var row = new Row(id, textualId, gameId, nameId, stateId, regionId, mapId, players, maxPlayers,
            host, gamePort, queryPort, verified, modded, modCount, tags);
        var known = textualId is null ? _guidRows.TryGetValue(id, out var index) : _textRows.TryGetValue(textualId, out index);
        if (known)
        {
            // Overwriting keeps the row's first position, so ToList order is order of first
            // arrival.
            _rows[index] = row;
            return;
        }

        // The index is taken before Add: with three rows held, the new row gets index 3.
        if (textualId is null)
            _guidRows[id] = _rows.Count;
        else
            _textRows[textualId] = _rows.Count;
        _rows.Add(row);
    }

    /// <summary>
    /// Builds new objects on each call; a negative host gives a null endpoint.
    /// </summary>
    public List<ServerSummary> ToList() => _rows.Select(row => new ServerSummary(
        row.TextualId ?? row.Id.ToString(),
        _names[row.Name],
        _states[row.State],
        _regions[row.Region],
        _maps[row.Map],
        row.Players,
        row.MaxPlayers,
        row.Host < 0 ? null! : new ServerEndpoint(_hosts[row.Host], row.GamePort, row.QueryPort),
        row.Verified,
        row.Modded,
        row.ModCount,
        _games[row.Game],
        row.Tags)).ToList();

    private readonly record struct Row(
        Guid Id, string? TextualId, int Game, int Name, int State, int Region, int Map,
        int Players, int MaxPlayers, int Host, int GamePort, int? QueryPort,
        bool Verified, bool Modded, int ModCount, DayZServerTags Tags);

    /// <summary>
    /// Holds each distinct string once; null is kept as index -1.
    /// </summary>
    private sealed class StringPool
    {
        private readonly Dictionary<string, int> _indexes = new(StringComparer.Ordinal);
        private readonly List<string> _values = [];

        public int Count => _values.Count;

        public string this[int index] => index < 0 ? null! : _values[index];

        public int Intern(string? value)
        {
            if (value is null) return -1;
            // Lookup is ordinal, so strings that differ only in case get separate indexes;
            // interning A, B, A gives 0, 1, 0.
            if (_indexes.TryGetValue(value, out var index)) return index;
            _indexes[value] = _values.Count;
            _values.Add(value);
            return _values.Count - 1;
        }
    }
}
