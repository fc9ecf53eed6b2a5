using System.Text;
using Launcher.Core.Models;
using Launcher.GameAdapters.DayZ;
using Steamworks;

namespace Launcher.Tests;

[Collection("Steam home")]
public class DayZTests(SteamHomeFixture home)
{
    [Fact]
    public void Paths_read_libraries_installs_and_workshop_folders()
    {
        // Only folders that exist are compared, in library order.
        Assert.Equal([home.SteamRoot, home.SecondLibrary], DayZPaths.SteamLibraryFolders().Where(Directory.Exists));
        Assert.Contains(Path.Combine(home.SecondLibrary, "steamapps", "common", "DayZ"), DayZPaths.CandidateInstallDirectories());
        Assert.Contains(home.SecondContent, DayZPaths.WorkshopContentRoots());
        Assert.Equal([("1559212036", Path.Combine(home.RootContent, "1559212036")), ("2289456201", Path.Combine(home.SecondContent, "2289456201"))],
            DayZPaths.InstalledWorkshopContentDirectories());
        Assert.Equal(Path.Combine(home.SecondContent, "2289456201"), DayZPaths.ResolveWorkshopContentPath("2289456201"));
        // An id with no installed folder comes back unchanged.
        Assert.Equal("42", DayZPaths.ResolveWorkshopContentPath("42"));
        Assert.True(DayZPaths.GetWorkshopAvailableDiskBytes() > 0);
    }

    [Fact]
    public void Paths_accept_only_direct_workshop_children_and_measure_folders()
    {
        var mod = Path.Combine(home.RootContent, "1559212036");
        // Only a direct child of a workshop content root is accepted. A deeper folder, a child
        // named notes and a numeric folder outside the roots are all rejected.
        Assert.True(DayZPaths.IsSafeWorkshopContentPath(mod));
        Assert.False(DayZPaths.IsSafeWorkshopContentPath(Path.Combine(mod, "addons")));
        Assert.False(DayZPaths.IsSafeWorkshopContentPath(Path.Combine(home.RootContent, "notes")));
        var outside = Directory.CreateDirectory(Path.Combine(home.Home, "12345")).FullName;
        Assert.False(DayZPaths.IsSafeWorkshopContentPath(outside));
        // The fixture's mod folder totals 100 bytes, and a missing folder measures 0.
        Assert.Equal(100, DayZPaths.DirectorySizeBytes(mod));
        Assert.Equal(0, DayZPaths.DirectorySizeBytes(Path.Combine(home.Home, "missing")));
        // The newest write time of a nested file becomes the folder's change time.
        File.SetLastWriteTimeUtc(Path.Combine(mod, "addons", "mod.pbo"), new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc));
        Assert.Equal(new DateTimeOffset(2030, 1, 2, 0, 0, 0, TimeSpan.Zero), DayZPaths.DirectoryLastChangedAt(mod));
        Assert.Null(DayZPaths.DirectoryLastChangedAt(Path.Combine(home.Home, "missing")));
    }

    /// <summary>
    /// Writes a two-byte page count from BitConverter, then each page's key and value, each
    /// followed by a zero byte.
    /// </summary>
    private static byte[] Rules(params (byte[] Key, byte[] Value)[] pages) =>
        [.. BitConverter.GetBytes((ushort)pages.Length), .. pages.SelectMany(p => (byte[])[.. p.Key, 0, .. p.Value, 0])];

    /// <summary>
    /// The header is format, 0, 5, 0, plus two extra bytes only in format 3, eight zero bytes and a
    /// one-byte mod count. Each mod then has four zero bytes, its id length and id, then a
    /// length-prefixed UTF-8 name. Id length 19 writes four bytes and no name.
    /// </summary>
    private static byte[] ModsBody(byte format, params (byte IdLength, ulong Id, string Name)[] mods)
    {
        var body = new List<byte> { format, 0, 5, 0 };
        if (format == 3) body.AddRange([1, 9]);
        body.AddRange(new byte[8]);
        body.Add((byte)mods.Length);
        foreach (var (idLength, id, name) in mods)
        {
            body.AddRange([0, 0, 0, 0, idLength]);
            body.AddRange(idLength switch { 1 => [(byte)id], 4 => BitConverter.GetBytes((uint)id), 19 => new byte[4], _ => BitConverter.GetBytes(id) });
            if (idLength == 19) continue;
            body.Add((byte)Encoding.UTF8.GetByteCount(name));
            body.AddRange(Encoding.UTF8.GetBytes(name));
        }

        // Escapes 0, 1 and 255 as the rules reply does, so the pages hold no terminator.
        return body.SelectMany(b => b switch { 0 => new byte[] { 1, 2 }, 1 => [1, 1], 255 => [1, 3], _ => [b] }).ToArray();
    }

    [Fact]
    public void WorkshopMods_reads_binary_pages_out_of_order_in_both_formats()
    {
        foreach (byte format in new byte[] { 2, 3 })
        {
            // The entries with id length 19 and id length 1 are dropped. The 8-byte id containing
            // 0x00, 0x01 and 0xFF bytes checks unescaping.
            var body = ModsBody(format, (8, 1559212036, "CF"), (19, 0, ""), (1, 7, "tiny"), (4, 2289456201, ""), (8, 0x01FF00000000FF01, "Esc"));
            var half = body.Length / 2;
            // The second half is passed first, with a text modIds page in between. The reader must
            // reassemble the halves in the right order and prefer the binary list over the text
            // ids.
            var mods = DayZWorkshopMods.Read(Rules(([2, 2], body[half..]), (Encoding.UTF8.GetBytes("modIds"), Encoding.UTF8.GetBytes("1111111")), ([1, 2], body[..half])));
            // Load order counts only kept mods, and a mod with an empty name gets workshop-<id>.
            Assert.Equal([("1559212036", "CF", 0), ("2289456201", "workshop-2289456201", 1), (0x01FF00000000FF01.ToString(), "Esc", 2)],
                mods.Select(m => (m.ExternalId, m.Name, m.LoadOrder)));
            Assert.All(mods, m => Assert.Equal(("steam_workshop", true), (m.Provider, m.Required)));
        }
    }

    [Fact]
    public void WorkshopMods_falls_back_to_text_ids_and_ignores_short_bodies()
    {
        // Without binary pages the text modIds value is scanned. The @ prefix and the semicolon,
        // comma and space separators are accepted, 123 and abc are dropped, the repeated id
        // appears once and the name is the id itself.
        var mods = DayZWorkshopMods.Read(Rules((Encoding.UTF8.GetBytes("modIds"), Encoding.UTF8.GetBytes("@1559212036;2289456201, 123 abc 1559212036")),
            (Encoding.UTF8.GetBytes("other"), Encoding.UTF8.GetBytes("99999"))));
        Assert.Equal([("1559212036", 0), ("2289456201", 1)], mods.Select(m => (m.Name, m.LoadOrder)));
        // A reply too short for a page count yields nothing, as does a binary body in format 4.
        Assert.Empty(DayZWorkshopMods.Read([5]));
        Assert.Empty(DayZWorkshopMods.Read(Rules(([1, 1], ModsBody(4, (8, 1559212036, "CF"))))));
    }

    private static void GrantOwnership(DayZSteamworksSession session)
    {
        SteamStandIn.OwnApp(DayZSteamworksSession.DayZAppId);
        Assert.True(session.TryCheckDayZOwnership(out var owns, out _));
        new LauncherAccessPolicy(owns).EnsureDayZAccess();
    }

    [Fact]
    public async Task Steamworks_session_checks_ownership_reads_metadata_and_prepares_items()
    {
        SteamStandIn.Reset();
        using var session = new DayZSteamworksSession();
        // Before TryInitialize, ownership checks fail with a message and metadata is null.
        Assert.False(session.TryCheckDayZOwnership(out _, out var notReady));
        Assert.Equal("Steamworks is not initialized.", notReady);
        Assert.Null(await session.GetWorkshopItemMetadataAsync(1));
        Assert.True(session.TryInitialize(out _));
        Assert.True(session.TryCheckDayZOwnership(out var owns, out _));
        Assert.False(owns);

        Assert.Null(await session.GetWorkshopItemMetadataAsync(3000000001));
        // Publishes 60 items with size id % 1000, so item 3000000001 reports 1.
        for (ulong id = 3000000001; id <= 3000000060; id++) SteamStandIn.PublishItem(id, $"Mod {id}", (long)id % 1000);
        Assert.Equal(new WorkshopSteamItemMetadata("3000000001", "Mod 3000000001", null, false, false, false, 1),
            await session.GetWorkshopItemMetadataAsync(3000000001));
        // 62 ids, including the unknown 9 and a repeated 3000000001, give 60 entries: unknown ids
        // are left out and duplicates collapse.
        var batch = await session.GetWorkshopItemMetadataAsync(Enumerable.Range(1, 60).Select(i => 3000000000UL + (ulong)i).Append(9UL).Append(3000000001UL));
        Assert.Equal(60, batch.Count);
        Assert.Equal("Mod 3000000060", batch["3000000060"].Title);

        GrantOwnership(session);
        var progress = new List<float>();
        // Progress ends at 1 and the item folder appears under the root content folder.
        Assert.True(await session.EnsureWorkshopItemAsync(3000000002, progress.Add, CancellationToken.None));
        Assert.Equal(1f, progress[^1]);
        Assert.True(Directory.Exists(Path.Combine(home.RootContent, "3000000002")));
        Assert.Contains("3000000002", session.GetInstalledWorkshopIds());
        var prepared = (await session.GetWorkshopItemMetadataAsync(3000000002))!;
        Assert.Equal((true, true), (prepared.IsSubscribed, prepared.IsInstalled));
        // An unpublished id cannot be prepared.
        Assert.False(await session.EnsureWorkshopItemAsync(9, null, CancellationToken.None));

        Assert.True(await session.UnsubscribeWorkshopItemAsync(3000000002));
        Assert.False((await session.GetWorkshopItemMetadataAsync(3000000002))!.IsSubscribed);
        Assert.False(await session.UnsubscribeWorkshopItemAsync(9));
        // Removes the created folder so the installed-folder list in the path tests stays at its
        // two fixture mods.
        Directory.Delete(Path.Combine(home.RootContent, "3000000002"), recursive: true);
    }
}
