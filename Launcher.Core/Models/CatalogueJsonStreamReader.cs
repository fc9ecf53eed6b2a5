/*
 * Parses a server catalogue from a stream in chunks, keeping only a growable pooled byte window in
 * memory and resuming one Utf8JsonReader state across reads. ReadAsync follows root-level
 * properties and finds the catalogue array. It hands each object element of that array to
 * TryReadServer, which interns the element's strings into the shared CompactServerCatalogue and
 * adds one entry. When a server object is cut off by the end of the buffered bytes, parsing
 * rewinds to that object's opening brace and tries it again once more data has arrived. Property
 * names match in camelCase or PascalCase only.
 */
using System.Buffers;
using System.Text.Json;

namespace Launcher.Core.Models;

public static class CatalogueJsonStreamReader
{
    /// <summary>
    /// Accepts either a bare top-level array of servers or a root object whose "items" or "servers"
    /// property holds the array. Progress reports carry the count so far and the current total
    /// hint. They come every 500 servers and once more at the end. Cancellation is checked before
    /// each read.
    /// </summary>
    public static async Task<CatalogueStreamDocument> ReadAsync(
        Stream stream,
        int? totalHint = null,
        IProgress<(int Count, int? Total)>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // A missing hint presizes the catalogue with capacity 0; a "total" property in the
        // document can raise it later.
        var catalogue = new CompactServerCatalogue(totalHint ?? 0);
        // The window starts at 64 KiB and only grows when one unfinished token or server object
        // fills all of it.
        var buffer = ArrayPool<byte>.Shared.Rent(64 * 1024);
        var filled = 0;
        // This state carries nesting depth and partial-token progress from one chunk's reader to
        // the next; comments and trailing commas are rejected.
        var readerState = new JsonReaderState(new JsonReaderOptions
        {
            AllowTrailingCommas = false,
            CommentHandling = JsonCommentHandling.Disallow
        });
        var done = false;

        // The array's own depth is recorded so its elements can be recognised one level deeper and
        // its matching EndArray found.
        var insideCatalogueArray = false;
        var catalogueArrayDepth = -1;
        // Stays true once any catalogue array starts, even an empty one, so callers can tell an
        // empty catalogue from a document that had none.
        var foundCatalogueArray = false;
        // Remembers the most recent root property name until its value token arrives; every value
        // token clears it.
        var rootProperty = RootProperty.None;
        DateTimeOffset? savedAt = null;

        try
        {
            while (true)
            {
                ct.ThrowIfCancellationRequested();

                if (!done)
                {
                    // Full only when the bytes left from the previous pass fill the whole array,
                    // for example a 70 KB server object in a 64 KiB window. Doubling to 128 KiB
                    // gives the reader room to finish it. The old bytes are copied before the old
                    // array goes back to the pool.
                    if (filled == buffer.Length)
                    {
                        var expanded = ArrayPool<byte>.Shared.Rent(buffer.Length * 2);
                        buffer.AsSpan(0, filled).CopyTo(expanded);
                        ArrayPool<byte>.Shared.Return(buffer);
                        buffer = expanded;
                    }

                    // Appends new bytes after the unconsumed tail that the previous pass kept.
                    var read = await stream.ReadAsync(buffer.AsMemory(filled, buffer.Length - filled), ct);
                    filled += read;
                    // A zero-byte read ends the stream, so the next parse of this loop runs with
                    // isFinalBlock set.
                    done = read == 0;
                }

                var consumed = 0;
                // Each pass builds a fresh reader over the unconsumed bytes and resumes from the
                // saved state, not from the document start.
                var reader = new Utf8JsonReader(buffer.AsSpan(0, filled), done, readerState);

                while (true)
                {
                    // Snapshots taken before each token let a cut-off server object be rewound to
                    // its opening brace.
                    var before = reader.CurrentState;
                    var tokenStart = (int)reader.BytesConsumed;

                    // False means the remaining bytes hold no complete token; they stay in the
                    // buffer and the saved state covers everything before them.
                    if (!reader.Read())
                    {
                        consumed = (int)reader.BytesConsumed;
                        readerState = reader.CurrentState;
                        break;
                    }

                    // Servers sit one level below the array. In a root object the "servers" array
                    // is at depth 1 and its objects at depth 2. A bare top-level array is at depth
                    // 0 and its objects at depth 1.
                    if (insideCatalogueArray
                        && reader.TokenType == JsonTokenType.StartObject
                        && reader.CurrentDepth == catalogueArrayDepth + 1)
                    {
                        // Utf8JsonReader is a struct, so TryReadServer advances this copy while
                        // the outer reader stays at the StartObject until the object has been
                        // fully read.
                        var server = reader;
                        if (!TryReadServer(ref server, catalogue))
                        {
                            // Rewinds to before the StartObject so the whole object is parsed
                            // again next pass; no entry exists yet because one is added only at
                            // the closing brace.
                            consumed = tokenStart;
                            readerState = before;
                            break;
                        }

                        // Adopts the copy, which now sits just past the server's EndObject.
                        reader = server;

                        // Fires whenever the count lands on a multiple of 500, e.g. 500, 1000,
                        // 1500.
                        if (catalogue.Count % 500 == 0)
                            progress?.Report((catalogue.Count, totalHint));
                        continue;
                    }

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.StartArray:
                            // A depth-0 array is the bare-list form; otherwise only an array that
                            // is the value of "items" or "servers" counts. Other arrays just clear
                            // the pending root property.
                            if (reader.CurrentDepth == 0 || rootProperty == RootProperty.Catalogue)
                            {
                                insideCatalogueArray = true;
                                catalogueArrayDepth = reader.CurrentDepth;
                                foundCatalogueArray = true;
                            }

                            rootProperty = RootProperty.None;
                            break;

                        case JsonTokenType.EndArray:
                            if (insideCatalogueArray && reader.CurrentDepth == catalogueArrayDepth)
                            {
                                insideCatalogueArray = false;
                                catalogueArrayDepth = -1;
                            }

                            rootProperty = RootProperty.None;
                            break;

                        case JsonTokenType.PropertyName:
                            // Only depth-1 names are properties of the root object; deeper names
                            // clear the pending property so nested values are never mistaken for
                            // root ones.
                            rootProperty = reader.CurrentDepth == 1 ? GetRootProperty(ref reader) : RootProperty.None;
                            break;

                        case JsonTokenType.String:
                            // A savedAt string that does not parse as a date is ignored and the
                            // result keeps null.
                            if (rootProperty == RootProperty.SavedAt && reader.TryGetDateTimeOffset(out var parsedSavedAt))
                                savedAt = parsedSavedAt;
                            rootProperty = RootProperty.None;
                            break;

                        case JsonTokenType.Number:
                            if (rootProperty == RootProperty.Total)
                            {
                                // The document's total replaces the caller's hint for later
                                // progress reports; it presizes the catalogue only if it appears
                                // before the array is read.
                                totalHint = reader.GetInt32();
                                catalogue.EnsureCapacity(totalHint.Value);
                            }

                            rootProperty = RootProperty.None;
                            break;

                        // Any other scalar value also ends the pending root property.
                        case JsonTokenType.True:
                        case JsonTokenType.False:
                        case JsonTokenType.Null:
                            rootProperty = RootProperty.None;
                            break;
                    }
                }

                // Moves the unconsumed tail to the front, e.g. filled 65536 and consumed 65000
                // leaves 536 bytes at offset 0 for the next read.
                if (consumed > 0)
                {
                    buffer.AsSpan(consumed, filled - consumed).CopyTo(buffer);
                    filled -= consumed;
                }

                if (done)
                {
                    // Bytes still unconsumed after the final-block pass mean the document stopped
                    // partway through a value.
                    if (filled != 0)
                        throw new JsonException("Catalogue JSON ended with an incomplete value.");
                    break;
                }
            }
        }
        finally
        {
            // Returns whichever array is current, including an expanded one.
            ArrayPool<byte>.Shared.Return(buffer);
        }

        // Drops unused capacity left from presizing by the hint or total.
        catalogue.TrimExcess();
        progress?.Report((catalogue.Count, totalHint));
        return new CatalogueStreamDocument(catalogue, savedAt, foundCatalogueArray);
    }

    /// <summary>
    /// Starts on a server's StartObject and reads to its matching EndObject. It returns true after
    /// adding the entry and false if the buffered bytes run out first. The game defaults to "dayz",
    /// the state to "online", numbers to 0, with no endpoint. id, name, region and map are
    /// required. A missing one, or an endpoint object without a host, throws JsonException.
    /// </summary>
    private static bool TryReadServer(ref Utf8JsonReader reader, CompactServerCatalogue catalogue)
    {
        // The server's own properties sit at this depth plus one, and its closing brace at this
        // depth; anything else belongs to nested values.
        var serverDepth = reader.CurrentDepth;
        var serverProperty = ServerProperty.None;
        var endpointProperty = EndpointProperty.None;
        var readingEndpoint = false;
        var endpointDepth = -1;
        var id = Guid.Empty;
        // A GUID-formatted id goes into id; any other id string is kept as text. hasId records
        // that either one was seen.
        string? textualId = null;
        var hasId = false;
        var gameId = catalogue.InternGame("dayz");
        var nameId = -1;
        var stateId = catalogue.InternState("online");
        var regionId = -1;
        var mapId = -1;
        var players = 0;
        var maxPlayers = 0;
        var hasEndpoint = false;
        var host = -1;
        var gamePort = 0;
        int? queryPort = null;
        var verified = false;
        var modded = false;
        var modCount = 0;
        var tags = DayZServerTags.None;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                // Endpoint field names are one level inside the endpoint object.
                if (readingEndpoint && reader.CurrentDepth == endpointDepth + 1)
                {
                    endpointProperty = GetEndpointProperty(ref reader);
                    continue;
                }

                // Names inside other nested objects fall through here and are skipped.
                if (!readingEndpoint && reader.CurrentDepth == serverDepth + 1)
                    serverProperty = GetServerProperty(ref reader);
                continue;
            }

            if (reader.TokenType == JsonTokenType.StartObject)
            {
                // Only an object under "endpoint" opens endpoint mode; any other nested object
                // clears the pending names so its contents are ignored.
                if (!readingEndpoint && serverProperty == ServerProperty.Endpoint)
                {
                    readingEndpoint = true;
                    endpointDepth = reader.CurrentDepth;
                    hasEndpoint = true;
                    serverProperty = ServerProperty.None;
                    continue;
                }

                serverProperty = ServerProperty.None;
                endpointProperty = EndpointProperty.None;
                continue;
            }

            if (reader.TokenType == JsonTokenType.EndObject)
            {
                // The endpoint's closing brace returns to reading server-level properties.
                if (readingEndpoint && reader.CurrentDepth == endpointDepth)
                {
                    readingEndpoint = false;
                    endpointDepth = -1;
                    endpointProperty = EndpointProperty.None;
                    continue;
                }

                // Closing braces of other nested objects are skipped; only the server's own one
                // finishes the record.
                if (reader.CurrentDepth != serverDepth)
                    continue;

                if (!hasId || nameId < 0 || regionId < 0 || mapId < 0)
                    throw new JsonException("Catalogue server is missing a required field.");
                if (hasEndpoint && host < 0)
                    throw new JsonException("Catalogue endpoint is missing its host.");

                // The only place an entry is added, so a server that is cut off or invalid never
                // leaves a partial record.
                catalogue.AddOrUpdateParsed(
                    id, textualId, gameId, nameId, stateId, regionId, mapId,
                    players, maxPlayers, hasEndpoint ? host : -1,
                    gamePort, queryPort, verified, modded, modCount, tags);
                return true;
            }

            // Arrays clear pending names; their elements then sit at other depths and are skipped.
            if (reader.TokenType is JsonTokenType.StartArray or JsonTokenType.EndArray)
            {
                serverProperty = ServerProperty.None;
                endpointProperty = EndpointProperty.None;
                continue;
            }

            // A value of the wrong type is ignored, e.g. "gamePort": "2302" as a string leaves
            // gamePort at 0.
            if (readingEndpoint && reader.CurrentDepth == endpointDepth + 1)
            {
                switch (endpointProperty)
                {
                    case EndpointProperty.Host when reader.TokenType == JsonTokenType.String:
                        host = catalogue.InternHost(ref reader);
                        break;
                    case EndpointProperty.GamePort when reader.TokenType == JsonTokenType.Number:
                        gamePort = reader.GetInt32();
                        break;
                    case EndpointProperty.QueryPort when reader.TokenType == JsonTokenType.Number:
                        queryPort = reader.GetInt32();
                        break;
                    case EndpointProperty.QueryPort when reader.TokenType == JsonTokenType.Null:
                        queryPort = null;
                        break;
                }

                endpointProperty = EndpointProperty.None;
                continue;
            }

            // Values nested deeper than the server's own properties are skipped.
            if (reader.CurrentDepth != serverDepth + 1)
                continue;

            // Each case needs its expected token type, or the default stays. When a property
            // repeats, the later value wins.
            switch (serverProperty)
            {
                case ServerProperty.Id when reader.TokenType == JsonTokenType.String:
                    if (reader.TryGetGuid(out var guid))
                        id = guid;
                    else
                        textualId = reader.GetString() ?? throw new JsonException("Catalogue server ID was null.");
                    hasId = true;
                    break;
                case ServerProperty.GameId when reader.TokenType == JsonTokenType.String:
                    gameId = catalogue.InternGame(ref reader);
                    break;
                case ServerProperty.Name when reader.TokenType == JsonTokenType.String:
                    nameId = catalogue.InternName(ref reader);
                    break;
                case ServerProperty.State when reader.TokenType == JsonTokenType.String:
                    stateId = catalogue.InternState(ref reader);
                    break;
                case ServerProperty.Region when reader.TokenType == JsonTokenType.String:
                    regionId = catalogue.InternRegion(ref reader);
                    break;
                case ServerProperty.Map when reader.TokenType == JsonTokenType.String:
                    mapId = catalogue.InternMap(ref reader);
                    break;
                case ServerProperty.Players when reader.TokenType == JsonTokenType.Number:
                    players = reader.GetInt32();
                    break;
                case ServerProperty.MaxPlayers when reader.TokenType == JsonTokenType.Number:
                    maxPlayers = reader.GetInt32();
                    break;
                // An explicit null endpoint clears hasEndpoint even if an endpoint object appeared
                // earlier.
                case ServerProperty.Endpoint when reader.TokenType == JsonTokenType.Null:
                    hasEndpoint = false;
                    break;
                case ServerProperty.Verified when reader.TokenType is JsonTokenType.True or JsonTokenType.False:
                    verified = reader.GetBoolean();
                    break;
                case ServerProperty.Modded when reader.TokenType is JsonTokenType.True or JsonTokenType.False:
                    modded = reader.GetBoolean();
                    break;
                case ServerProperty.ModCount when reader.TokenType == JsonTokenType.Number:
                    modCount = reader.GetInt32();
                    break;
                // The number is cast straight to DayZServerTags without checking which bits are
                // set.
                case ServerProperty.Tags when reader.TokenType == JsonTokenType.Number:
                    tags = (DayZServerTags)reader.GetInt32();
                    break;
            }

            // Cleared after every value so the next value is not applied to the previous property.
            serverProperty = ServerProperty.None;
        }

        // The buffered data ended before this server's closing brace.
        return false;
    }

    private static RootProperty GetRootProperty(ref Utf8JsonReader reader)
    {
        if (Matches(ref reader, "items"u8, "Items"u8) || Matches(ref reader, "servers"u8, "Servers"u8))
            return RootProperty.Catalogue;
        if (Matches(ref reader, "savedAt"u8, "SavedAt"u8))
            return RootProperty.SavedAt;
        if (Matches(ref reader, "total"u8, "Total"u8))
            return RootProperty.Total;
        return RootProperty.None;
    }

    private static ServerProperty GetServerProperty(ref Utf8JsonReader reader)
    {
        if (Matches(ref reader, "id"u8, "Id"u8)) return ServerProperty.Id;
        if (Matches(ref reader, "gameId"u8, "GameId"u8)) return ServerProperty.GameId;
        if (Matches(ref reader, "name"u8, "Name"u8)) return ServerProperty.Name;
        if (Matches(ref reader, "state"u8, "State"u8)) return ServerProperty.State;
        if (Matches(ref reader, "region"u8, "Region"u8)) return ServerProperty.Region;
        if (Matches(ref reader, "map"u8, "Map"u8)) return ServerProperty.Map;
        if (Matches(ref reader, "players"u8, "Players"u8)) return ServerProperty.Players;
        if (Matches(ref reader, "maxPlayers"u8, "MaxPlayers"u8)) return ServerProperty.MaxPlayers;
        if (Matches(ref reader, "endpoint"u8, "Endpoint"u8)) return ServerProperty.Endpoint;
        if (Matches(ref reader, "verified"u8, "Verified"u8)) return ServerProperty.Verified;
        if (Matches(ref reader, "modded"u8, "Modded"u8)) return ServerProperty.Modded;
        if (Matches(ref reader, "modCount"u8, "ModCount"u8)) return ServerProperty.ModCount;
        if (Matches(ref reader, "tags"u8, "Tags"u8)) return ServerProperty.Tags;
        return ServerProperty.None;
    }

    private static EndpointProperty GetEndpointProperty(ref Utf8JsonReader reader)
    {
        if (Matches(ref reader, "host"u8, "Host"u8)) return EndpointProperty.Host;
        if (Matches(ref reader, "gamePort"u8, "GamePort"u8)) return EndpointProperty.GamePort;
        if (Matches(ref reader, "queryPort"u8, "QueryPort"u8)) return EndpointProperty.QueryPort;
        return EndpointProperty.None;
    }

    /// <summary>
    /// Compares the unescaped name exactly against the two spellings, so forms such as "ID" or
    /// "SERVERS" are not recognised.
    /// </summary>
    private static bool Matches(ref Utf8JsonReader reader, ReadOnlySpan<byte> camelCase, ReadOnlySpan<byte> pascalCase) =>
        reader.ValueTextEquals(camelCase) || reader.ValueTextEquals(pascalCase);

    /// <summary>
    /// Which root value, if any, the next value token belongs to.
    /// </summary>
    private enum RootProperty
    {
        None,
        Catalogue,
        SavedAt,
        Total
    }

    private enum ServerProperty
    {
        None,
        Id,
        GameId,
        Name,
        State,
        Region,
        Map,
        Players,
        MaxPlayers,
        Endpoint,
        Verified,
        Modded,
        ModCount,
        Tags
    }

    private enum EndpointProperty
    {
        None,
        Host,
        GamePort,
        QueryPort
    }
}
