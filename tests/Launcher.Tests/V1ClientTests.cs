using System.Net;
using Launcher.Api;
using Launcher.Core.Models;
using Launcher.Core.Security;

namespace Launcher.Tests;

public class V1ClientTests(PlatformApiStubFixture stub) : IClassFixture<PlatformApiStubFixture>
{
    private const string Namalsk = "7d3f1c2a-5b8e-4f10-9a61-1c2d3e4f5a02";
    private const string StubPublicKey = "VAZxLqyg-qPj4r5tyVf9QtnUqNKGLENp5QKq9rBWUEw";

    private PlatformApiClient Client(string path = "", string? backup = null, Func<HttpRequestMessage, HttpResponseMessage?>? reply = null) =>
        new(new HttpClient(new ReplyHandler(reply ?? (_ => null))), stub.Url + path, backup);

    [Fact]
    public async Task Config_announcements_and_latest_release()
    {
        var client = PlatformApiClient.Create(stub.Url + "/");
        Assert.Equal("stub-ed25519-1", (await client.GetConfigAsync()).ManifestPublicKeyId);
        Assert.Equal(["a1", "a2"], (await client.ListAnnouncementsAsync()).Select(a => a.Id));
        var release = await client.GetLatestReleaseAsync();
        Assert.Equal(("1.5.0", "linux-x64"), (release.Version, release.Artifacts[0].Platform));
    }

    [Fact]
    public async Task ListServers_pages_to_the_end_through_the_cursor()
    {
        var client = Client();
        var first = await client.ListServersAsync(limit: 3);
        Assert.Equal((3, 4), (first.Items.Count, first.TotalEstimate));
        Assert.Equal([64, 48, 37], first.Items.Select(s => s.Players));
        var last = await client.ListServersAsync(cursor: first.NextCursor, limit: 3);
        Assert.Equal("Livonia PvE Community", Assert.Single(last.Items).Name);
        Assert.Null(last.NextCursor);
        Assert.Equal(["Deer Isle Roleplay"], (await client.ListServersAsync("deer", onlineOnly: false, gameId: "dayz")).Items.Select(s => s.Name));
        Assert.Single((await client.ListServersAsync(limit: 0)).Items);
    }

    [Fact]
    public async Task SyncCatalogue_reads_the_compact_snapshot_with_tags()
    {
        var reports = new List<(int, int?)>();
        var servers = await Client().SyncCatalogueAsync(new SyncProgress(reports));
        Assert.Equal(5, servers.Count);
        Assert.Equal(DayZServerTags.Known | DayZServerTags.External | DayZServerTags.Passworded, servers.Single(s => s.Map == "enoch").Tags);
        Assert.Equal((5, 5), reports[^1]);
        Assert.Equal("Namalsk Hardcore", CatalogueSearch.Filter(servers, "nam", new HashSet<string>())[0].Name);
    }

    private sealed class SyncProgress(List<(int, int?)> reports) : IProgress<(int Current, int? Total)>
    {
        public void Report((int Current, int? Total) value) => reports.Add(value);
    }

    [Fact]
    public async Task SyncCatalogue_pages_when_the_snapshot_fails_and_reads_the_backup_when_the_api_is_down()
    {
        var paged = await Client(reply: r => r.RequestUri!.AbsolutePath.EndsWith("catalogue.json")
            ? new HttpResponseMessage(HttpStatusCode.InternalServerError) : null).SyncCatalogueAsync();
        Assert.Equal(4, paged.Count);
        Assert.All(paged, s => Assert.Equal(("online", DayZServerTags.None), (s.State, s.Tags)));

        var backup = await Client("/down", stub.Url + "/backup/serverlist.json").SyncCatalogueAsync();
        Assert.Equal(5, backup.Count);
        await Assert.ThrowsAsync<HttpRequestException>(() => Client("/down").SyncCatalogueAsync());
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Client("/down", stub.Url + "/backup/serverlist.json").SyncCatalogueAsync(ct: cancelled.Token));
    }

    [Fact]
    public async Task Server_mods_history_intelligence_and_refresh()
    {
        var client = Client();
        Assert.Equal("namalsk", (await client.GetServerAsync(Namalsk))!.Map);
        var mods = await client.GetServerModsAsync(Namalsk);
        Assert.Equal(["1559212036", "2289456201", "2289461232"], mods.Select(m => m.ExternalId));
        Assert.Equal(["1559212036"], mods[1].Dependencies);
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetServerAsync("unknown"));

        var day = (await client.GetServerHistoryAsync(Namalsk, hours: 1))!;
        Assert.Equal(24, day.RangeHours);
        Assert.All(day.Points, p => Assert.True(p.At >= day.GeneratedAt.AddHours(-24)));
        var month = (await client.GetServerHistoryAsync(Namalsk, hours: 2000))!;
        Assert.Equal(720, month.RangeHours);
        Assert.True(month.Points.Count > day.Points.Count);
        Assert.Equal(24, PopulationHistoryGraph.BucketPlayers(day.Points, day.GeneratedAt.AddHours(-24), day.GeneratedAt, 24).Count);

        var intelligence = (await client.GetServerIntelligenceAsync(Namalsk))!;
        Assert.Equal(37, intelligence.Current.Players);
        Assert.NotEmpty(intelligence.Last30DayPoints);

        var refresh = (await client.RefreshServerAsync("7d3f1c2a-5b8e-4f10-9a61-1c2d3e4f5a04"))!;
        Assert.Equal((false, 2, "deerisle"), (refresh.Online, refresh.ModCount, refresh.Server!.Map));
    }

    [Fact]
    public async Task LaunchManifest_verifies_with_the_stand_in_key_until_a_field_changes()
    {
        var manifest = (await Client().GetLaunchManifestAsync(Namalsk))!;
        var verifier = new LaunchManifestVerifier(LaunchManifestVerifier.Base64UrlDecode(StubPublicKey));
        Assert.Equal(new ManifestVerificationResult(true), verifier.Verify(manifest));
        Assert.Equal(("namalsk.dayz-servers.example.org", 2402, 3), (manifest.Fields.Address, manifest.Fields.Port, manifest.Fields.Mods.Count));
        Assert.Equal("Invalid signature", verifier.Verify(manifest with { Fields = manifest.Fields with { Address = "evil.example.org" } }).Reason);
    }

    [Fact]
    public async Task ReportInstall_reaches_the_event_list()
    {
        Assert.True(await Client().ReportInstallAsync("steam", "1.5.0", "linux"));
        Assert.Contains(stub.State.Events, e => e is AnalyticsEventRequestDto { EventName: "launcher_install", LauncherOs: "linux" });
        Assert.False(await Client("/down").ReportInstallAsync("steam", "1.5.0", "linux"));
    }
}
