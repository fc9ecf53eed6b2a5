/*
 * Checks the in-memory server catalogue against a fixed four-server list: ranking, sorting, views,
 * search and field filters, then string pooling, the streaming JSON reader and player-history
 * bucketing. Most filter tests go through Filter, which builds the favourites set and recent list
 * and joins the returned ids into one string, so each expectation reads as an ordered id sequence
 * such as "bdac". The reader tests feed UTF-8 JSON through a memory stream and record progress
 * synchronously so the reported counts can be checked exactly.
 */
using System.Text;
using System.Text.Json;
using Launcher.Core.Models;

namespace Launcher.Tests;

public class CatalogueTests
{
    /// <summary>
    /// Fills every ServerSummary field from a few named options. State is always online, ports are
    /// fixed and the modded flag is derived from mods &gt; 0, so the mod count alone decides
    /// Vanilla or Modded.
    /// </summary>
    private static ServerSummary Server(string id, string name, int players = 0, int max = 60, string map = "chernarusplus",
        string region = "EU", string host = "10.0.0.1", bool verified = false, int mods = 0, DayZServerTags tags = DayZServerTags.None) =>
        new(id, name, "online", region, map, players, max, new ServerEndpoint(host, 2302, 27016), verified, mods > 0, mods, "dayz", tags);

    /// <summary>
    /// Players rank b (40), d (25), a (10), c (0). b is full at 40/40 and d has max 0, so only a
    /// and c have free slots. a is the only verified server, and only c and d carry tag metadata.
    /// </summary>
    private static readonly List<ServerSummary> Catalogue =
    [
        Server("a", "Alpha UK 1", players: 10, region: "EU", host: "192.0.2.10", verified: true),
        Server("b", "Bravo Kunduz", players: 40, max: 40, map: "namalsk", region: "NA", mods: 3),
        Server("c", "Charlie PvE", players: 0, map: "livonia", region: "EU", host: "198.51.100.7", mods: 1,
            tags: DayZServerTags.Known | DayZServerTags.External | DayZServerTags.Passworded),
        Server("d", "Delta", players: 25, max: 0, region: "AS",
            tags: DayZServerTags.Known | DayZServerTags.Secure | DayZServerTags.BattlEye | DayZServerTags.NoThirdPerson),
    ];

    private static string Ids(IReadOnlyList<ServerSummary> servers) => string.Concat(servers.Select(s => s.Id));

    /// <summary>
    /// The fallback limit of 400 exceeds the catalogue, so results are only cut when a test passes
    /// max.
    /// </summary>
    private static string Filter(CatalogueFilter filter, string? search = null, int max = 400, string[]? favorites = null, string[]? recent = null) =>
        Ids(CatalogueSearch.Filter(Catalogue, search, new HashSet<string>(favorites ?? []), recent ?? [], filter, max));

    [Fact]
    public void Filter_ranks_by_players_with_favourites_first_and_cuts_to_max_results()
    {
        // With no view, search or filter the catalogue is ranked by players, highest first.
        Assert.Equal("bdac", Ids(CatalogueSearch.Filter(Catalogue, null, new HashSet<string>())));
        // Favourites are lifted ahead of the player ranking: c has 0 players yet comes first.
        Assert.Equal("cbda", Filter(new(), favorites: ["c"]));
        Assert.Equal("bd", Filter(new(), max: 2));
        // A limit of zero still yields the top-ranked server rather than an empty list.
        Assert.Equal("b", Filter(new(), max: 0));
    }

    [Fact]
    public void Filter_sorts_by_each_key()
    {
        Assert.Equal("abcd", Filter(new(Sort: CatalogueSort.Name)));
        // a and d share chernarusplus and keep a before d, so ties do not fall back to the player
        // ranking. Livonia and then namalsk follow.
        Assert.Equal("adcb", Filter(new(Sort: CatalogueSort.Map)));
        Assert.Equal("dacb", Filter(new(Sort: CatalogueSort.Region)));
        // Mod counts sort descending: b has 3 and c has 1, then a and d with none, in a-before-d
        // order.
        Assert.Equal("bcad", Filter(new(Sort: CatalogueSort.Mods)));
    }

    [Fact]
    public void Filter_views_keep_favourites_or_recent_order()
    {
        // The favourites view ranks by players (b with 40 before c with 0), not by the order the
        // favourites were given.
        Assert.Equal("bc", Filter(new(View: CatalogueView.Favorites), favorites: ["c", "b"]));
        // The recent view keeps first-seen recent order and drops the repeated c. It does not move
        // favourite b to the front.
        Assert.Equal("cab", Filter(new(View: CatalogueView.Recent), recent: ["c", "a", "c", "b"], favorites: ["b"]));
    }

    [Fact]
    public void Search_terms_match_word_prefixes_and_any_host_fragment()
    {
        // "uk" matches the start of a word inside the name, not only the start of the name.
        Assert.Equal("a", Filter(new(), "uk"));
        // Every term must match. "alp" and "1" both prefix words of Alpha UK 1, but "2" in the
        // next case matches nothing, so that server drops out.
        Assert.Equal("a", Filter(new(), "alp 1"));
        Assert.Equal("", Filter(new(), "alpha 2"));
        // Map names are searched as well as server names.
        Assert.Equal("c", Filter(new(), "liv"));
        // Hosts match on any fragment: "51.100" sits in the middle of 198.51.100.7.
        Assert.Equal("c", Filter(new(), "51.100"));
        // A search of only whitespace counts as no search and keeps the full ranking.
        Assert.Equal("bdac", Filter(new(), "   "));
    }

    [Fact]
    public void Filter_applies_field_filters()
    {
        // Region and map compare case-insensitively.
        Assert.Equal("ac", Filter(new(Region: "eu")));
        Assert.Equal("b", Filter(new(Map: "NAMALSK")));
        // Vanilla means no mods (a, d) and modded means any mods (b, c), and both results keep the
        // player ranking.
        Assert.Equal("da", Filter(new(ServerType: CatalogueServerType.Vanilla)));
        Assert.Equal("bc", Filter(new(ServerType: CatalogueServerType.Modded)));
        Assert.Equal("bda", Filter(new(HasPlayers: true)));
        // b is full and d has max 0, so neither counts as having a free slot.
        Assert.Equal("ac", Filter(new(HasAvailableSlots: true)));
        // The game id also compares case-insensitively against dayz.
        Assert.Equal("a", Filter(new(VerifiedOnly: true, GameId: "DAYZ")));
        Assert.Equal("", Filter(new(GameId: "arma3")));
    }

    [Fact]
    public void Listing_and_tag_filters_apply_tags_only_with_known_metadata()
    {
        // Official holds only verified a. Community holds b, which has no tags, and c, which is
        // tagged External. d is in neither listing.
        Assert.Equal("a", Filter(new(Listing: CatalogueListing.Official)));
        Assert.Equal("bc", Filter(new(Listing: CatalogueListing.Community)));
        // Tag filters reject only servers tagged Known. c is Known and Passworded, so it is
        // hidden, while a and b have no tags and pass.
        Assert.Equal("bda", Filter(new(HidePassworded: true)));
        // d is Known with Secure, BattlEye and NoThirdPerson. c is Known without them and is the
        // one removed.
        Assert.Equal("bda", Filter(new(SecureOnly: true, BattlEyeOnly: true, FirstPersonOnly: true)));
        Assert.Equal("b", Filter(new(SecureOnly: true, Region: "NA")));
        // The only EU modded server is c, which lacks NoThirdPerson, so the result is empty.
        Assert.Equal("", Filter(new(FirstPersonOnly: true, Region: "EU", ServerType: CatalogueServerType.Modded)));
    }

    [Fact]
    public void CompactStringsInPlace_shares_equal_strings_and_keeps_values()
    {
        // The two regions are built as separate string instances with equal text, so sharing them
        // afterwards proves they were pooled. The second server has a null endpoint to show that
        // compaction tolerates it.
        var servers = new List<ServerSummary>
        {
            Server("1", "One", region: new string("EU".ToCharArray())),
            Server("2", "Two", region: new string("EU".ToCharArray())) with { Endpoint = null! },
        };
        var before = servers.ToList();
        CatalogueMemory.CompactStringsInPlace(servers);
        Assert.Same(servers[0].Region, servers[1].Region);
        Assert.Same(servers[0].Map, servers[1].Map);
        Assert.Null(servers[1].Endpoint);
        // Record equality against the copied list shows that every field value is unchanged.
        Assert.Equal(before, servers);
    }

    /// <summary>
    /// The 7 passed to the reader appears as the total in progress reports when the JSON carries
    /// none, as the first reader test checks.
    /// </summary>
    private static Task<CatalogueStreamDocument> Read(string json, List<(int, int?)>? reports = null) =>
        CatalogueJsonStreamReader.ReadAsync(new MemoryStream(Encoding.UTF8.GetBytes(json)), 7,
            reports is null ? null : new SyncProgress(reports));

    /// <summary>
    /// Adds each report at once on the calling thread. Progress&lt;T&gt; would post reports through
    /// a captured context, so the list could still be incomplete when asserted.
    /// </summary>
    private sealed class SyncProgress(List<(int, int?)> reports) : IProgress<(int Count, int? Total)>
    {
        public void Report((int Count, int? Total) value) => reports.Add(value);
    }

    /// <summary>
    /// Builds one item with the required id, name, region and map. extra is spliced in before the
    /// closing brace, so it must start with a comma.
    /// </summary>
    private static string Json(string id, string name, string extra = "") =>
        $$"""{"id":"{{id}}","name":"{{name}}","region":"EU","map":"chernarusplus"{{extra}}}""";

    [Fact]
    public async Task ReadAsync_reads_a_root_array_with_defaults_and_updates_a_duplicate_id()
    {
        var guid = Guid.NewGuid().ToString();
        // The first and third items share a guid. The third carries only gameId and state besides
        // the required fields.
        var json = $$"""[{{Json(guid, "First", ""","players":3,"endpoint":{"host":"h","gamePort":2302,"queryPort":null},"tags":9,"modCount":2,"modded":true,"verified":true""")}},{{Json("text-id", "Text")}},{{Json(guid, "Renamed", ""","gameId":"arma3","state":"offline" """)}}]""";
        var reports = new List<(int, int?)>();
        var document = await Read(json, reports);

        var servers = document.Catalogue.ToList();
        Assert.True(document.FoundCatalogueArray);
        Assert.Null(document.SavedAt);
        Assert.Equal(2, servers.Count);
        // The duplicate replaces the earlier item entirely in its original slot. Players,
        // endpoint, verified and mod data from the first item are gone, leaving defaults.
        Assert.Equal(new ServerSummary(guid, "Renamed", "offline", "EU", "chernarusplus", 0, 0, null!, false, false, 0, "arma3"), servers[0]);
        Assert.Equal(new ServerSummary("text-id", "Text", "online", "EU", "chernarusplus", 0, 0, null!, false, false, 0), servers[1]);
        Assert.Equal(new CataloguePoolSizes(1, 2, 3, 2, 1, 1, 1), document.Catalogue.PoolSizes);
        // With no total in the JSON, the last report pairs the final count of 2 with the 7 given
        // to the reader.
        Assert.Equal((2, 7), reports[^1]);
    }

    [Fact]
    public async Task ReadAsync_reads_an_object_with_items_savedAt_and_total_across_the_buffer()
    {
        // The 70 KB name on item 1 checks that a very long value is read back whole.
        var padding = new string('x', 70 * 1024);
        var items = string.Join(",", Enumerable.Range(0, 600).Select(i => Json(Guid.NewGuid().ToString(), i == 1 ? padding : $"S{i}",
            $$""","endpoint":{"host":"10.0.0.{{i % 3}}","gamePort":{{2302 + i}}},"tags":{{(int)DayZServerTags.Known}}""")));
        // Only the top-level total counts: the nested meta total of 1 is ignored.
        var json = $$"""{"savedAt":"2026-01-02T03:04:05Z","meta":{"total":1},"total":600,"items":[{{items}}]}""";
        var reports = new List<(int, int?)>();
        var document = await Read(json, reports);

        var servers = document.Catalogue.ToList();
        Assert.Equal(new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero), document.SavedAt);
        Assert.Equal(600, servers.Count);
        Assert.Equal(padding, servers[1].Name);
        Assert.Equal(new ServerEndpoint("10.0.0.2", 2901, null), servers[599].Endpoint);
        Assert.Equal(3, document.Catalogue.PoolSizes.Hosts);
        // Progress arrives at 500 items and again at the end, each time with the document total of
        // 600.
        Assert.Equal([(500, 600), (600, 600)], reports);
    }

    [Fact]
    public async Task ReadAsync_rejects_missing_fields_and_cut_json_and_notes_a_missing_array()
    {
        // An item without region is fatal.
        await Assert.ThrowsAsync<JsonException>(() => Read("""[{"id":"x","name":"n","map":"m"}]"""));
        // An endpoint without host is fatal too.
        await Assert.ThrowsAsync<JsonException>(() => Read("""[{"id":"x","name":"n","region":"r","map":"m","endpoint":{"gamePort":1}}]"""));
        // ThrowsAny is used because a truncated array may surface as a subtype of JsonException.
        await Assert.ThrowsAnyAsync<JsonException>(() => Read($"[{Json("x", "n")}"));
        // An object with no item array is not an error; the document only records that no array
        // was found.
        Assert.False((await Read("""{"total":3}""")).FoundCatalogueArray);
    }

    [Fact]
    public void BucketPlayers_averages_fills_gaps_and_clamps_the_end()
    {
        var from = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        ServerHistoryPoint Point(double hours, int players, bool online = true) => new(from.AddHours(hours), players, 60, online);
        // The points at -1h and 5h fall outside the range and are dropped. The 4h point sits
        // exactly on the end.
        var points = new[] { Point(0, 10), Point(0.5, 20), Point(1.5, 30, online: false), Point(4, 40), Point(-1, 99), Point(5, 99) };

        // Four one-hour buckets: 10 and 20 average to 15, and the offline point at 1.5h leaves
        // bucket 1 at 0. Bucket 2 has no points and is filled with 0, and the end point is clamped
        // into the last bucket.
        Assert.Equal([15, 0, 0, 40], PopulationHistoryGraph.BucketPlayers(points, from, from.AddHours(4), 4));
        // Two two-hour buckets, so the 3h point lands in the second.
        Assert.Equal([0, 40], PopulationHistoryGraph.BucketPlayers([Point(3, 40)], from, from.AddHours(4), 2));
        // A bucket count of 0 yields a single bucket.
        Assert.Equal([15], PopulationHistoryGraph.BucketPlayers(points.Take(2), from, from.AddHours(4), 0));
        // An empty range yields no buckets.
        Assert.Empty(PopulationHistoryGraph.BucketPlayers(points, from, from));
    }
}
