// Stand-in of the Facepunch.Steamworks library, which no package registry here serves, and of the
// Steam client behind it (a host program). It has only the members the launcher calls and acts as a
// running Steam client whose account owns no app and sees no published Workshop item: owned apps
// and published items are set only by a caller's own SteamStandIn call. Subscriptions are kept in
// memory; a download creates the item's folder under ~/.steam/steam/steamapps/workshop/content.
using Steamworks.Data;
using Steamworks.Ugc;

namespace Steamworks
{
    public static class SteamClient
    {
        internal static uint AppId { get; private set; }

        public static bool IsValid { get; private set; }

        public static void Init(uint appId, bool asyncCallbacks = true)
        {
            AppId = appId;
            IsValid = true;
        }

        public static void RunCallbacks()
        {
        }

        public static void Shutdown() => IsValid = false;
    }

    public static class SteamApps
    {
        public static bool IsSubscribedToApp(uint appId) => SteamStandIn.OwnedApps.Contains(appId);
    }

    /// <summary>
    /// What the stand-in's Steam account owns and which Workshop items it can see.
    /// </summary>
    public static class SteamStandIn
    {
        internal static HashSet<uint> OwnedApps { get; } = [];
        internal static Dictionary<ulong, (string Title, long SizeBytes, DateTime UpdatedAtUtc)> PublishedItems { get; } = [];
        internal static HashSet<ulong> Subscriptions { get; } = [];

        public static void OwnApp(uint appId) => OwnedApps.Add(appId);

        /// <summary>
        /// Publishes or updates an item; a folder installed before updatedAtUtc needs an update.
        /// </summary>
        public static void PublishItem(ulong id, string title, long sizeBytes, DateTime? updatedAtUtc = null) =>
            PublishedItems[id] = (title, sizeBytes, updatedAtUtc ?? DateTime.UtcNow);

        public static void Reset()
        {
            OwnedApps.Clear();
            PublishedItems.Clear();
            Subscriptions.Clear();
        }

        internal static string ContentPath(ulong id) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".steam", "steam", "steamapps", "workshop",
            "content", SteamClient.AppId.ToString(), id.ToString());
    }
}

namespace Steamworks.Data
{
    public readonly record struct PublishedFileId(ulong Value)
    {
        public static explicit operator PublishedFileId(ulong value) => new(value);
    }
}

namespace Steamworks.Ugc
{
    public readonly struct Item
    {
        private Item(PublishedFileId id, string title, long sizeBytes, DateTime updatedAtUtc)
        {
            Id = id;
            Title = title;
            SizeBytes = sizeBytes;
            UpdatedAtUtc = updatedAtUtc;
        }

        public PublishedFileId Id { get; }
        public string Title { get; }
        public long SizeBytes { get; }
        private DateTime UpdatedAtUtc { get; }
        public string? PreviewImageUrl => null;
        public bool IsSubscribed => SteamStandIn.Subscriptions.Contains(Id.Value);
        public bool IsInstalled => Directory.Exists(SteamStandIn.ContentPath(Id.Value));
        public bool NeedsUpdate => IsInstalled && Directory.GetLastWriteTimeUtc(SteamStandIn.ContentPath(Id.Value)) < UpdatedAtUtc;

        internal static Item? Find(PublishedFileId id) => SteamStandIn.PublishedItems.TryGetValue(id.Value, out var item)
            ? new Item(id, item.Title, item.SizeBytes, item.UpdatedAtUtc)
            : null;

        public static Task<Item?> GetAsync(PublishedFileId id, int maxAgeSeconds = 1800) => Task.FromResult(Find(id));

        public Task<bool> Subscribe()
        {
            SteamStandIn.Subscriptions.Add(Id.Value);
            return Task.FromResult(true);
        }

        public Task<bool> Unsubscribe() => Task.FromResult(SteamStandIn.Subscriptions.Remove(Id.Value));

        /// <summary>
        /// Reports progress in quarters, then writes the item's content folder.
        /// </summary>
        public async Task<bool> DownloadAsync(Action<float>? progress = null, int millisecondsUpdateDelay = 60, CancellationToken ct = default)
        {
            if (!IsSubscribed) return false;
            for (var step = 1; step <= 4; step++)
            {
                await Task.Delay(millisecondsUpdateDelay / 4, ct);
                progress?.Invoke(step / 4f);
            }

            var folder = SteamStandIn.ContentPath(Id.Value);
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, "meta.cpp"), $"name = \"{Title}\";\n", ct);
            Directory.SetLastWriteTimeUtc(folder, DateTime.UtcNow);
            return true;
        }
    }

    public readonly struct Query
    {
        private readonly PublishedFileId[] _ids;

        private Query(PublishedFileId[] ids) => _ids = ids;

        public static Query Items => new([]);

        public Query WithFileId(params PublishedFileId[] files) => new(files);

        public Query AllowCachedResponse(int maxSecondsAge) => this;

        public Task<ResultPage?> GetPageAsync(int page) => Task.FromResult<ResultPage?>(page == 1
            ? new ResultPage(_ids.Select(Item.Find).OfType<Item>().ToList())
            : null);
    }

    public readonly struct ResultPage(IReadOnlyList<Item> entries) : IDisposable
    {
        public IEnumerable<Item> Entries => entries;

        public void Dispose()
        {
        }
    }
}
