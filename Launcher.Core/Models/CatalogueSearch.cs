/*
 * Filters a server catalogue by game, view, text search, region, map, mod status, player counts
 * and tag flags, then returns up to maxResults matches in display order. The short overload calls
 * the full one with a filter that lets everything through and an empty recent list. Each match
 * passes through a bounded priority queue ordered opposite to the display comparer, so when the
 * queue exceeds the cap it drops the match that would be shown last. The survivors are then sorted
 * for display.
 */
using System.Linq;

namespace Launcher.Core.Models;

public static class CatalogueSearch
{
    /// <summary>
    /// Used as the result cap when callers give none.
    /// </summary>
    public const int DefaultMaxResults = 400;

    /// <summary>
    /// This filter sorts by players with favorites first, and disables every optional restriction.
    /// </summary>
    public static IReadOnlyList<ServerSummary> Filter(
        IReadOnlyList<ServerSummary> catalogue,
        string? search,
        IReadOnlySet<string> favoriteIds,
        int maxResults = DefaultMaxResults) =>
        Filter(catalogue, search, favoriteIds, [], new CatalogueFilter(
            View: CatalogueView.All,
            Sort: CatalogueSort.Players,
            GameId: null,
            Region: null,
            ServerType: CatalogueServerType.Any,
            HasPlayers: false,
            HasAvailableSlots: false,
            VerifiedOnly: false,
            Map: null,
            Listing: CatalogueListing.All,
            HidePassworded: false,
            SecureOnly: false,
            BattlEyeOnly: false,
            FirstPersonOnly: false), maxResults);

    public static IReadOnlyList<ServerSummary> Filter(
        IReadOnlyList<ServerSummary> catalogue,
        string? search,
        IReadOnlySet<string> favoriteIds,
        IReadOnlyList<string> recentIds,
        CatalogueFilter filter,
        int maxResults = DefaultMaxResults)
    {
        // Zero or negative caps become 1, so a non-empty match set always yields at least one
        // server.
        maxResults = Math.Max(1, maxResults);
        var query = Query.Create(search);
        // Maps each recent id to its first index, so duplicates keep their earliest position:
        // ["a","b","a"] gives a→0, b→1, and a lower index sorts first.
        var recentRanks = recentIds
            .Select((id, index) => (id, index))
            .GroupBy(item => item.id, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First().index, StringComparer.Ordinal);
        // Orders by recency in the Recent view or by favorites-first in the All view, then by the
        // chosen key, then by name and finally by ordinal Id, giving a total order with no ties.
        var displayComparer = Comparer<ServerSummary>.Create((left, right) =>
        {
            if (filter.View == CatalogueView.Recent)
            {
                // The indexer cannot miss here because the loop admits in this view only servers
                // whose Id is in recentRanks.
                var recentComparison = recentRanks[left.Id].CompareTo(recentRanks[right.Id]);
                if (recentComparison != 0)
                    return recentComparison;
            }
            else if (filter.View == CatalogueView.All)
            {
                // The operands are swapped so a favorite sorts first: favorite left and plain
                // right gives false.CompareTo(true) = -1.
                var favoriteComparison = favoriteIds.Contains(right.Id).CompareTo(favoriteIds.Contains(left.Id));
                if (favoriteComparison != 0)
                    return favoriteComparison;
            }

            // Text keys sort ascending ignoring case, while mod and player counts sort descending.
            var comparison = filter.Sort switch
            {
                CatalogueSort.Name => StringComparer.OrdinalIgnoreCase.Compare(left.Name, right.Name),
                CatalogueSort.Map => StringComparer.OrdinalIgnoreCase.Compare(left.Map, right.Map),
                CatalogueSort.Region => StringComparer.OrdinalIgnoreCase.Compare(left.Region, right.Region),
                CatalogueSort.Mods => right.ModCount.CompareTo(left.ModCount),
                _ => right.Players.CompareTo(left.Players)
            };
            if (comparison != 0)
                return comparison;

            var nameComparison = StringComparer.OrdinalIgnoreCase.Compare(left.Name, right.Name);
            return nameComparison == 0
                ? StringComparer.Ordinal.Compare(left.Id, right.Id)
                : nameComparison;
        });
        // The negated comparer puts the worst display entry at the head. With cap 2 and player
        // counts 5, 9, 3, the third enqueue makes the count 3, and Dequeue removes the 3.
        var selected = new PriorityQueue<ServerSummary, ServerSummary>(
            Comparer<ServerSummary>.Create((left, right) => -displayComparer.Compare(left, right)));

        foreach (var server in catalogue)
        {
            // A null or blank GameId disables the game filter.
            if (!string.IsNullOrWhiteSpace(filter.GameId) &&
                !string.Equals(server.GameId, filter.GameId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (filter.View == CatalogueView.Favorites && !favoriteIds.Contains(server.Id))
                continue;
            if (filter.View == CatalogueView.Recent && !recentRanks.ContainsKey(server.Id))
                continue;
            // All search terms must match within a single field among name, map and region.
            // Otherwise the whole trimmed text must occur in the endpoint host. A server without
            // an endpoint can then only match through text.
            if (!query.IsEmpty && !query.MatchesText(server.Name) && !query.MatchesText(server.Map) && !query.MatchesText(server.Region) &&
                (server.Endpoint is not { } endpoint || !query.MatchesHost(endpoint.Host)))
            {
                continue;
            }
            if (!string.IsNullOrWhiteSpace(filter.Region) &&
                !string.Equals(server.Region, filter.Region, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (!string.IsNullOrWhiteSpace(filter.Map) &&
                !string.Equals(server.Map, filter.Map, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // A server counts as modded if it is flagged as modded or reports any mods.
            var modded = server.Modded || server.ModCount > 0;
            if (filter.ServerType is CatalogueServerType.Vanilla && modded)
                continue;
            if (filter.ServerType is CatalogueServerType.Modded && !modded)
                continue;
            if (filter.HasPlayers && server.Players <= 0)
                continue;
            // An unknown or zero MaxPlayers is treated as having no free slots.
            if (filter.HasAvailableSlots && (server.MaxPlayers <= 0 || server.Players >= server.MaxPlayers))
                continue;
            if (filter.VerifiedOnly && !server.Verified)
                continue;
            if (!PassesServerTags(server.Verified, server.Tags, filter))
                continue;
            selected.Enqueue(server, server);
            if (selected.Count > maxResults)
                selected.Dequeue();
        }

        // UnorderedItems comes back in heap order, so the kept items need a full sort.
        var sorted = selected.UnorderedItems.Select(item => item.Element).ToList();
        sorted.Sort(displayComparer);
        return sorted;
    }

    /// <summary>
    /// Official requires verified. Community requires the External flag when metadata is Known, or
    /// else requires the server to be unverified. Without Known metadata, the password, secure,
    /// BattlEye and first-person filters are skipped.
    /// </summary>
    internal static bool PassesServerTags(bool verified, DayZServerTags tags, CatalogueFilter filter)
    {
        var knownMetadata = (tags & DayZServerTags.Known) != 0;
        if (filter.Listing == CatalogueListing.Official && !verified)
            return false;
        if (filter.Listing == CatalogueListing.Community && (knownMetadata
            ? (tags & DayZServerTags.External) == 0
            : verified))
        {
            return false;
        }
        if (!knownMetadata)
            return true;
        if (filter.HidePassworded &&
            (tags & DayZServerTags.Passworded) != 0)
        {
            return false;
        }
        if (filter.SecureOnly && (tags & DayZServerTags.Secure) == 0)
            return false;
        if (filter.BattlEyeOnly && (tags & DayZServerTags.BattlEye) == 0)
            return false;
        if (filter.FirstPersonOnly && (tags & DayZServerTags.NoThirdPerson) == 0)
            return false;
        return true;
    }

    internal readonly record struct Query(string Raw, string[] Terms)
    {
        public bool IsEmpty => Terms.Length == 0;

        public static Query Create(string? search)
        {
            // A null or whitespace-only search gives an empty query that matches everything.
            var raw = search?.Trim() ?? "";
            return raw.Length == 0
                ? new("", [])
                : new(raw, raw.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }

        public bool MatchesText(string value) => MatchesText(value.AsSpan());

        public bool MatchesText(ReadOnlySpan<char> value)
        {
            foreach (var term in Terms)
            {
                if (!ContainsTokenPrefix(value, term))
                    return false;
            }
            return true;
        }

        // Text search remains prefix-oriented so UK does not match KUNDUZ; host
        // search deliberately matches any fragment of the address.
        public bool MatchesHost(string value) => MatchesHost(value.AsSpan());

        public bool MatchesHost(ReadOnlySpan<char> value) =>
            Raw.Length > 0 && value.Contains(Raw, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Tries each start position at the beginning of the value or right after a
        /// non-letter-or-digit character. For example, "ch" matches "DE-Chernarus" at index 3,
        /// because that position follows '-'. An empty value returns false.
        /// </summary>
        private static bool ContainsTokenPrefix(ReadOnlySpan<char> value, ReadOnlySpan<char> term)
        {
            for (var start = 0; start < value.Length; start++)
            {
                if (start > 0 && char.IsLetterOrDigit(value[start - 1]))
                    continue;
                if (value[start..].StartsWith(term, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
