using Launcher.Core.Models;
using Launcher.GameAdapters.DayZ;
using Steamworks;

namespace Launcher.Tests;

[Collection("Steam home")]
public class WorkshopContentServiceTests(SteamHomeFixture home)
{
    private static ModReference Mod(string id, int loadOrder, string provider = "steam_workshop", bool required = true) =>
        new(provider, id, "Mod " + id, required, loadOrder, []);

    private static async Task<List<string>> Stages(DayZWorkshopContentService service, params ModReference[] mods)
    {
        var stages = new List<string>();
        await foreach (var step in service.EnsureModsAsync(mods)) stages.Add(step.Stage);
        return stages;
    }

    [Fact]
    public async Task Lists_installed_ids_and_mods_with_name_hints()
    {
        SteamStandIn.Reset();
        using var offline = new DayZWorkshopContentService(["777777"], preferSteamworks: false);
        Assert.Equal(["1559212036", "2289456201", "777777"], (await offline.GetInstalledWorkshopIdsAsync()).Order());
        var mods = await offline.GetInstalledModsAsync(new Dictionary<string, string> { ["2289456201"] = "Namalsk Island" });
        Assert.Equal([("1559212036", 100L, true), ("777777", 0L, false), ("Namalsk Island", 250L, true)], mods.Select(m => (m.Name, m.SizeBytes, m.IsInstalled)));

        SteamStandIn.PublishItem(1559212036, "Community Framework", 5000);
        using var online = new DayZWorkshopContentService(preferSteamworks: true);
        Assert.Equal("Community Framework", (await online.GetInstalledModsAsync()).Single(m => m.WorkshopId == "1559212036").Name);
    }

    [Fact]
    public async Task Missing_mods_and_plan_states()
    {
        SteamStandIn.Reset();
        SteamStandIn.PublishItem(1559212036, "Community Framework", 5000);
        SteamStandIn.PublishItem(2289461232, "Namalsk Survival", 7000);
        using var service = new DayZWorkshopContentService(preferSteamworks: true);
        ModReference[] required = [Mod("2289461232", 2), Mod("1559212036", 0), Mod("2289456201", 1), Mod("local-pack", 3, "local"), Mod("1111111", 4, required: false), Mod("0", 5)];

        Assert.Equal(["2289461232"], (await service.GetMissingModsAsync(required)).Select(m => m.ExternalId));
        var plan = await service.BuildPlanAsync(required);
        Assert.Equal([("1559212036", WorkshopModPlanState.NeedsUpdate, 100L, 5000L), ("2289456201", WorkshopModPlanState.Ready, 250L, null),
                ("2289461232", WorkshopModPlanState.MissingFromDisk, 0L, 7000L), ("local-pack", WorkshopModPlanState.Blocked, 0L, null), ("0", WorkshopModPlanState.Blocked, 0L, null)],
            plan.Items.Select(i => (i.WorkshopId, i.State, i.SizeOnDiskBytes, i.WorkshopSizeBytes)));
        Assert.Equal("Namalsk Survival", plan.Items[2].Name);
        Assert.True(plan.NeedsPreparation);
        Assert.True(plan.AvailableDiskBytes > 0);
        Assert.False((await service.BuildPlanAsync([Mod("2289456201", 0)])).NeedsPreparation);
    }

    [Fact]
    public async Task Subscribe_unsubscribe_and_confirmed_delete()
    {
        SteamStandIn.Reset();
        using var offline = new DayZWorkshopContentService(preferSteamworks: false);
        await offline.RequestSubscribeAsync("888888");
        Assert.Contains("888888", await offline.GetInstalledWorkshopIdsAsync());
        Assert.Equal("Steamworks is disabled.", (await offline.UnsubscribeAsync("888888")).Message);

        using var online = new DayZWorkshopContentService(preferSteamworks: true, allowDownloads: true);
        SteamStandIn.PublishItem(4000000001, "Trader", 10);
        await online.RequestSubscribeAsync("4000000001");
        var folder = Path.Combine(home.RootContent, "4000000001");
        Assert.True(Directory.Exists(folder));
        Assert.Equal(new WorkshopCleanupResult("4000000001", true, false, "Unsubscribed 4000000001."), await online.UnsubscribeAsync("4000000001"));
        Assert.Equal("Invalid Workshop ID.", (await online.UnsubscribeAsync("abc")).Message);

        Assert.Equal("Deletion requires explicit confirmation.", (await online.DeleteInstalledModAsync("4000000001", confirmed: false)).Message);
        Assert.Equal("Installed Workshop folder was not found.", (await online.DeleteInstalledModAsync("5000000000", confirmed: true)).Message);
        Assert.Equal(new WorkshopCleanupResult("4000000001", false, true, "Deleted 4000000001 from disk."), await online.DeleteInstalledModAsync("4000000001", confirmed: true));
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public async Task EnsureMods_reports_missing_when_downloads_are_off_and_done_when_installed()
    {
        using var service = new DayZWorkshopContentService(preferSteamworks: false);
        Assert.Equal(["checking", "missing"], await Stages(service, Mod("4000000002", 0)));
        Assert.Equal(["checking", "done"], await Stages(service, Mod("1559212036", 0)));
        using var noSteamCmd = new DayZWorkshopContentService(steamCmdPath: Path.Combine(home.Home, "none"), allowDownloads: true, preferSteamworks: false);
        Assert.Equal(["checking", "missing"], await Stages(noSteamCmd, Mod("4000000002", 0)));
    }

    [Fact]
    public async Task EnsureMods_prepares_through_steamworks_once_ownership_is_verified()
    {
        SteamStandIn.Reset();
        using var session = new DayZSteamworksSession();
        Assert.True(session.TryInitialize(out _));
        Assert.Throws<InvalidOperationException>(() => new LauncherAccessPolicy(session.TryCheckDayZOwnership(out var none, out _) && none).EnsureDayZAccess());
        SteamStandIn.OwnApp(DayZSteamworksSession.DayZAppId);
        new LauncherAccessPolicy(session.TryCheckDayZOwnership(out var owns, out _) && owns).EnsureDayZAccess();

        SteamStandIn.PublishItem(4000000003, "Weapons", 10);
        using var service = new DayZWorkshopContentService(allowDownloads: true, preferSteamworks: true);
        Assert.Equal(["checking", "steamworks", "download", "installed", "done"], await Stages(service, Mod("4000000003", 0), Mod("1559212036", 1)));
        Assert.True(Directory.Exists(Path.Combine(home.RootContent, "4000000003")));
        Assert.Equal(["checking", "steamworks", "download", "failed"], await Stages(service, Mod("4000000004", 0)));
        Directory.Delete(Path.Combine(home.RootContent, "4000000003"), recursive: true);
    }

    [Fact]
    public async Task EnsureMods_prepares_through_steamcmd()
    {
        var repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "stubs", "steamcmd", "steamcmd"))) repo = Path.GetDirectoryName(repo)!;
        var steamCmd = Path.Combine(Directory.CreateDirectory(Path.Combine(home.Home, "steamcmd")).FullName, "steamcmd");
        File.Copy(Path.Combine(repo, "stubs", "steamcmd", "steamcmd"), steamCmd, overwrite: true);
        File.SetUnixFileMode(steamCmd, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        using var service = new DayZWorkshopContentService(steamCmdPath: steamCmd, allowDownloads: true, preferSteamworks: false);
        Assert.Equal(["checking", "download", "installed", "done"], await Stages(service, Mod("4000000005", 0)));
        Assert.True(Directory.Exists(Path.Combine(home.Home, "steamcmd", "steamapps", "workshop", "content", "221100", "4000000005")));
        Assert.Contains("4000000005", await service.GetInstalledWorkshopIdsAsync());

        // A SteamCMD that writes more than a pipe holds before it downloads.
        var chatty = Path.Combine(home.Home, "steamcmd", "chatty");
        File.WriteAllText(chatty, $"#!/usr/bin/env bash\nseq 100000\nseq 100000 >&2\nexec \"{steamCmd}\" \"$@\"\n");
        File.SetUnixFileMode(chatty, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        using var chattyService = new DayZWorkshopContentService(steamCmdPath: chatty, allowDownloads: true, preferSteamworks: false);
        Assert.Equal(["checking", "download", "installed", "done"], await Stages(chattyService, Mod("4000000006", 0)).WaitAsync(TimeSpan.FromSeconds(30)));
    }
}
