/*
 * Exercises PlatformApiClient against the shared API stub for config, announcements, releases, mod
 * search, server pages, refresh, history, intelligence, access requests, cloud profiles and
 * analytics. Client builds a fresh HttpClient whose handler first offers each request to an
 * optional reply function. Tests that only observe requests return null and still get stub data,
 * so null lets a request reach the stub. A path suffix of "/down" makes every call fail, and the
 * stub with its recorded state is shared by all tests in the class.
 */
using System.Net;
using Launcher.Api.Contracts;
using Launcher.Core;

namespace Launcher.Tests;

public class ContractsClientTests(PlatformApiStubFixture stub) : IClassFixture<PlatformApiStubFixture>
{
    private static readonly Guid Namalsk = Guid.Parse("b1c2d3e4-0000-4000-8000-000000000002");
    /// <summary>
    /// xUnit creates a new class instance for each test, so log lines from one test never appear in
    /// another.
    /// </summary>
    private readonly Log _log = new();

    /// <summary>
    /// The class compiles with no body, so it supplies only what the interface itself provides.
    /// </summary>
    private sealed class Settings : ILauncherSettingsService;

    private sealed class Log : ILauncherLogService
    {
        public List<string> Lines { get; } = [];
        /// <summary>
        /// Records only the URL behind a "network " prefix, so tests can detect transport failures
        /// without matching exception text.
        /// </summary>
        public void LogNetworkFailure(string url, Exception exception) => Lines.Add("network " + url);
        public void LogAppError(string message) => Lines.Add(message);
    }

    /// <summary>
    /// Each call builds its own client, sending "init-data" as the value expected in the
    /// X-Pelbenia-Init-Data header.
    /// </summary>
    private PlatformApiClient Client(Func<HttpRequestMessage, HttpResponseMessage?>? reply = null, string path = "") =>
        new(new HttpClient(new ReplyHandler(reply ?? (_ => null))), new Settings(), _log, stub.Url + path, "init-data");

    [Fact]
    public async Task Config_current_announcements_and_latest_release()
    {
        var initData = new List<string>();
        var client = Client(request =>
        {
            // Collects the init-data header of each request, or an empty string when it is absent.
            initData.Add(string.Join(",", request.Headers.TryGetValues("X-Pelbenia-Init-Data", out var values) ? values : []));
            return null;
        });
        Assert.Equal("1.5.0", (await client.GetLauncherConfigAsync()).LatestVersion);
        Assert.Equal([1], (await client.GetAnnouncementsAsync()).Select(a => a.Id));
        Assert.Equal([1], (await client.GetAnnouncementsAsync()).Select(a => a.Id));
        var release = (await client.GetLatestReleaseAsync())!;
        // The config request goes out without the header, while the announcement and release
        // requests carry it.
        Assert.Equal(["", "init-data", "init-data", "init-data"], initData);
        // The release maps to a mandatory update with nothing downloaded yet.
        Assert.Equal(("1.5.0", true, 0L), (release.LatestVersion, release.ToUpdateInfo().Mandatory, release.ToUpdateInfo().Downloaded));
        // On the failing path, announcements fall back to an empty list and the release to null
        // instead of throwing.
        Assert.Empty(await Client(path: "/down").GetAnnouncementsAsync());
        Assert.Null(await Client(path: "/down").GetLatestReleaseAsync());
    }

    [Fact]
    public async Task ModSearch_reads_the_counted_body()
    {
        Uri? sent = null;
        var mods = await Client(request => { sent = request.RequestUri; return null; }).GetModReferencesAsync(forceRefresh: true, searchQuery: " namalsk ");
        // The search text is trimmed, and forceRefresh adds refresh=true after the query.
        Assert.Equal("?q=namalsk&refresh=true", sent!.Query);
        Assert.Equal(["2289456201", "2289461232"], mods.Select(m => m.WorkshopId));
    }

    /// <summary>
    /// Declares a content length that may differ from the real body, to drive the catalog length
    /// checks.
    /// </summary>
    private static HttpResponseMessage Body(string json, long? declared)
    {
        var content = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)));
        content.Headers.ContentLength = declared;
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = content };
    }

    [Theory]
    [InlineData(null, "Catalog response must declare its content length.")]
    [InlineData(0L, "Catalog response exceeds the client limit (16777216 bytes).")]
    [InlineData(WireLimits.MaxCatalogBytes + 1L, "Catalog response exceeds the client limit (16777216 bytes).")]
    [InlineData(10L, "Catalog response length did not match its declaration.")]
    public async Task ModSearch_enforces_the_declared_length(long? declared, string message)
    {
        // The body is the two bytes "[]". A missing declaration is rejected, zero and one over the
        // limit are both reported as exceeding it, and 10 does not match the real length.
        var client = Client(_ => Body("[]", declared));
        Assert.Equal(message, (await Assert.ThrowsAsync<ApiRequestException>(() => client.GetModReferencesAsync())).Message);
    }

    [Fact]
    public async Task ModSearch_maps_transport_failures()
    {
        // Transport failures become ApiRequestException and are logged through LogNetworkFailure.
        var error = await Assert.ThrowsAsync<ApiRequestException>(() => Client(path: "/down").GetModReferencesAsync());
        Assert.StartsWith("Failed to communicate with the", error.Message);
        Assert.Contains(_log.Lines, line => line.StartsWith("network "));
    }

    [Fact]
    public async Task Servers_page_with_filters()
    {
        var page = await Client().GetServersAsync(1, 2);
        // Page 1 of size 2 holds two of the three servers, and the filters report a count for each
        // id.
        Assert.Equal((3, 2, 1, 2), (page.Total, page.Servers.Length, page.Page, page.PageSize));
        Assert.Equal([(1, 2), (2, 1)], page.Filters.Select(f => (f.Id, f.Count)));
        // Page 2 holds the one remaining server.
        Assert.Equal("Altis Invade and Annex", (await Client().GetServersAsync(2, 2)).Servers.Single().Name);
    }

    [Fact]
    public async Task Refresh_history_and_intelligence_by_id()
    {
        var client = Client();
        var refresh = await client.RefreshServerAsync(Namalsk, "namalsk.dayz-servers.example.org:2402");
        Assert.Equal((true, "online"), (refresh.Ok, refresh.Status));
        // A second refresh of the same server right after the first is refused as still fresh, so
        // these calls must stay in this order.
        Assert.Equal("The server data is still fresh. Try again shortly.",
            (await Assert.ThrowsAsync<ApiRequestException>(() => client.RefreshServerAsync(Namalsk, "x"))).Message);
        // An unknown id gets the not-found message rather than the freshness message.
        Assert.Equal("Server not found", (await Assert.ThrowsAsync<ApiRequestException>(() => client.RefreshServerAsync(Guid.NewGuid(), "x"))).Message);

        var history = await client.GetServerHistoryAsync(Namalsk);
        Assert.Equal(Namalsk, history.Id);
        Assert.All(history.Entries, e => Assert.Equal((true, 50), (e.Ok, e.MaxPlayers)));
        Assert.Equal("Server not found", (await Assert.ThrowsAsync<ApiRequestException>(() => client.GetServerHistoryAsync(Guid.NewGuid()))).Message);

        var intelligence = await client.GetServerIntelligenceAsync(Namalsk);
        Assert.Equal(100, intelligence.Windows.Last24Hours.AvailabilityPercent);
        Assert.NotEmpty(intelligence.Series.Last7Days);
        Assert.Equal("Server intelligence not found",
            (await Assert.ThrowsAsync<ApiRequestException>(() => client.GetServerIntelligenceAsync(Guid.NewGuid()))).Message);
    }

    [Fact]
    public async Task Access_request_and_server_by_number()
    {
        var client = Client();
        // Server 2 needs mods: the reply gives a connect address and three workshop ids to
        // prepare.
        var access = await client.RequestAccessAsync(2, 7, "Ada", null);
        Assert.Equal((LaunchStatus.NeedsMods, "namalsk.dayz-servers.example.org:2402"), (access.Status, access.ProtocolData));
        Assert.Equal(["1559212036", "2289456201", "2289461232"], access.Mod_Workshop_Ids);
        Assert.Equal(LaunchStatus.Allowed, (await client.RequestAccessAsync(1, 7, "Ada", "ada")).Status);
        // An unknown server number surfaces as a raw HttpRequestException, not as an
        // ApiRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.RequestAccessAsync(99, 7, "Ada", null));
        // A 429 from the reply function is turned into a rate-limit message.
        var tooMany = Client(_ => new HttpResponseMessage(HttpStatusCode.TooManyRequests));
        Assert.Equal("Access requests are temporarily limited. Try again shortly.",
            (await Assert.ThrowsAsync<ApiRequestException>(() => tooMany.RequestAccessAsync(1, 7, "Ada", null))).Message);

        Assert.Equal("Namalsk Hardcore", (await client.GetServerAsync(2))!.Name);
        // A missing server returns null and logs its number as an app error.
        Assert.Null(await client.GetServerAsync(99));
        Assert.Contains("Server not found: 99", _log.Lines);
    }

    [Fact]
    public async Task Cloud_profiles_get_save_and_delete()
    {
        var client = Client();
        // Saving with Guid.Empty yields a profile with a newly assigned id.
        var saved = await client.UpsertProfileAsync(new CloudProfile(Guid.Empty, "Weekend squad"));
        Assert.NotEqual(Guid.Empty, saved.Id);
        Assert.Contains(saved, await client.GetProfilesAsync());
        Assert.True(await client.DeleteProfileAsync(saved.Id));
        // A second delete of the same id reports false.
        Assert.False(await client.DeleteProfileAsync(saved.Id));
        Assert.DoesNotContain(saved, await client.GetProfilesAsync());
        // Loading profiles on the failing path gives an empty list.
        Assert.Empty(await Client(path: "/down").GetProfilesAsync());
    }

    [Fact]
    public async Task Track_reaches_the_event_list()
    {
        await Client().Track("server_join", "b1", new() { ["method"] = "steam" });
        // The stub records the event with its payload and stamps it with the launcher's own
        // version.
        Assert.Contains(stub.State.Events, e => e is AnalyticsEventRequestDto { Name: "server_join", ServerId: "b1" } dto
            && dto.Payload["method"] == "steam" && dto.AppVersion == LauncherVersion.Version);
    }
}
