/*
 * Wraps a shared HttpClient for the launcher's platform API. Absolute joins every request path to
 * a normalized base URL, the body is read as JSON through the source-generated
 * PlatformApiJsonContext, and the Map overloads turn the DTOs into core model records. The server
 * catalogue sync first tries a streamed snapshot and falls back to paging through ListServersAsync
 * when that snapshot fails. If a backup catalogue URI was given, that backup is read when the API
 * path still fails with an HTTP or JSON error. The base URL can change through SetBaseUrl and is
 * read on each call, so later requests follow it.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Launcher.Core.Models;

namespace Launcher.Api;

public sealed partial class PlatformApiClient
{
    /// <summary>
    /// Backup snapshot URL wired in by Create; clients built directly with the constructor have no
    /// fallback unless they pass one.
    /// </summary>
    private const string ProductionBackupCatalogueUrl =
        "https://catalogue-mirror.example/serverlist/serverlist.json";

    private readonly HttpClient _http;
    /// <summary>
    /// Null means catalogue sync failures reach the caller instead of falling back to a backup
    /// snapshot.
    /// </summary>
    private readonly Uri? _backupCatalogueUri;
    /// <summary>
    /// Always stored without trailing slashes, so Absolute can add exactly one separator.
    /// </summary>
    private string _baseUrl;

    public PlatformApiClient(HttpClient http, string baseUrl,
        string? backupCatalogueUrl = null)
    {
        _http = http;
        _baseUrl = NormalizeBaseUrl(baseUrl);
        // A null or whitespace backup URL disables the fallback; any other value must be an
        // absolute URI or the Uri constructor throws.
        _backupCatalogueUri = string.IsNullOrWhiteSpace(backupCatalogueUrl)
            ? null
            : new Uri(backupCatalogueUrl, UriKind.Absolute);
    }

    public string BaseUrl => _baseUrl;

    /// <summary>
    /// Takes effect on the next request, since Absolute reads this field every time; the same
    /// validation as the constructor applies.
    /// </summary>
    public void SetBaseUrl(string baseUrl) => _baseUrl = NormalizeBaseUrl(baseUrl);

    /// <summary>
    /// The handler decompresses gzip, deflate and Brotli responses, every request advertises JSON,
    /// and the production backup catalogue is enabled.
    /// </summary>
    public static PlatformApiClient Create(string baseUrl)
        => new(new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = System.Net.DecompressionMethods.GZip |
                                       System.Net.DecompressionMethods.Deflate |
                                       System.Net.DecompressionMethods.Brotli,
        }) { DefaultRequestHeaders = { Accept = { System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json") } } },
        baseUrl, backupCatalogueUrl: ProductionBackupCatalogueUrl);

    public Task<LauncherConfigDto> GetConfigAsync(CancellationToken ct = default)
        => _http.GetFromJsonAsync(Absolute("v1/launcher/config"), PlatformApiJsonContext.Default.LauncherConfigDto, ct)!;

    public Task<List<AnnouncementDto>> ListAnnouncementsAsync(CancellationToken ct = default)
        => _http.GetFromJsonAsync(Absolute("v1/announcements?surface=launcher"), PlatformApiJsonContext.Default.ListAnnouncementDto, ct)!;

    public Task<LauncherReleaseDto> GetLatestReleaseAsync(CancellationToken ct = default)
        => _http.GetFromJsonAsync(Absolute("v1/launcher/releases/latest?channel=stable"),
            PlatformApiJsonContext.Default.LauncherReleaseDto, ct)!;

    public async Task<PaginatedServers> ListServersAsync(
        string? search = null,
        string? cursor = null,
        int limit = 50,
        string sort = "players",
        bool onlineOnly = true,
        string? gameId = null,
        CancellationToken ct = default)
    {
        // Clamps the page size to 1..500, e.g. 0 becomes 1 and 1000 becomes 500.
        limit = Math.Clamp(limit, 1, 500);
        // Each query value is escaped with Uri.EscapeDataString, so spaces or ampersands in sort,
        // game, search or cursor text cannot split the query string.
        string path = $"v1/servers?sort={Uri.EscapeDataString(sort)}&limit={limit}";
        if (!string.IsNullOrWhiteSpace(gameId))
            path += $"&game={Uri.EscapeDataString(gameId)}";
        // The online filter is only sent when true; false omits the parameter rather than sending
        // online=false.
        if (onlineOnly)
            path += "&online=true";
        if (!string.IsNullOrWhiteSpace(search)) path += $"&search={Uri.EscapeDataString(search)}";
        if (!string.IsNullOrWhiteSpace(cursor)) path += $"&cursor={Uri.EscapeDataString(cursor)}";

        // A JSON null body is treated as an empty last page, so callers get no items and no cursor
        // instead of a null result.
        var resp = await _http.GetFromJsonAsync(Absolute(path),
            PlatformApiJsonContext.Default.PaginatedServersDto, ct)
            ?? new PaginatedServersDto(new(), null, null);
        return new PaginatedServers(resp.Items.Select(Map).ToList(), resp.NextCursor, resp.TotalEstimate);
    }

    public async Task<IReadOnlyList<ServerSummary>> SyncCatalogueAsync(
        IProgress<(int Current, int? Total)>? progress = null,
        CancellationToken ct = default)
    {
        // Builds the compact catalogue through the fallback chain, then flattens it into a list of
        // summaries for the caller.
        CompactServerCatalogue catalogue = await SyncCompactCatalogueAsync(
            progress, ct);
        return catalogue.ToList();
    }

    /// <summary>
    /// Syncs from the API; when that fails with an HTTP or JSON error and a backup catalogue is
    /// set, the backup is read instead. The caller's cancellation still propagates.
    /// </summary>
    private async Task<CompactServerCatalogue> SyncCompactCatalogueAsync(
        IProgress<(int Current, int? Total)>? progress,
        CancellationToken ct)
    {
        // Errors caught here come from the paged fallback, since the inner method swallows
        // snapshot failures; cancellation and other exception types are not caught and propagate.
        try
        {
            return await SyncCompactCatalogueFromApiAsync(progress, ct);
        }
        catch (Exception ex) when (_backupCatalogueUri is not null && ex is HttpRequestException or JsonException)
        {
            // The backup goes through the same streaming reader and progress reporting; its own
            // failures propagate to the caller.
            return await DownloadCompactCatalogueSnapshotAsync(_backupCatalogueUri, progress, ct);
        }
    }

    private async Task<CompactServerCatalogue> SyncCompactCatalogueFromApiAsync(
        IProgress<(int Current, int? Total)>? progress,
        CancellationToken ct)
    {
        // An HTTP status error, a client timeout or a malformed snapshot from this endpoint falls
        // through to the paged listing below instead of failing the sync.
        try
        {
            return await DownloadCompactCatalogueSnapshotAsync(
                Absolute("v1/servers/catalogue.json"), progress, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // This filtered clause must stay ahead of the unfiltered one, so a cancel requested by
            // the caller is rethrown rather than treated as a timeout.
            throw;
        }
        catch (OperationCanceledException)
        {
            // The HTTP client's own timeout, not the caller's cancellation.
        }
        catch (HttpRequestException)
        {
            // Compatibility path while the optional compact snapshot rolls out.
        }
        catch (JsonException)
        {
            // A partial/unexpected snapshot must never replace the store.
        }

        // Starts with room for 4096 entries and is trimmed to its final size after paging.
        var all = new CompactServerCatalogue(4096);
        string? cursor = null;
        // Holds the latest estimate any page reported; pages without one keep the previous value,
        // and it stays null if no page reports one.
        int? total = null;
        // Caps the loop at 500 pages, which at 500 items per page bounds the fallback to 250,000
        // rows even if the server keeps returning cursors.
        int guard = 0;
        PaginatedServers current;
        do
        {
            // Checked once per page, so cancellation stops the loop between requests.
            ct.ThrowIfCancellationRequested();
            // Uses the largest page size and id ordering; onlineOnly keeps its default of true, so
            // only online servers are requested in this fallback.
            current = await ListServersAsync(search: null, cursor: cursor,
                limit: 500, sort: "id", ct: ct);
            if (current.TotalEstimate is int t) total = t;
            foreach (ServerSummary server in current.Items)
                all.AddOrUpdate(server);
            // Reports the catalogue's own count after each page, so progress reflects entries held
            // rather than rows received.
            progress?.Report((all.Count, total));
            // Paging ends on an empty page, a null or empty cursor, or the page guard, whichever
            // comes first.
            cursor = current.NextCursor;
            guard++;
        } while (current.Items.Count > 0 && !string.IsNullOrEmpty(cursor)
                    && guard < 500);
        all.TrimExcess();
        return all;
    }

    private async Task<CompactServerCatalogue> DownloadCompactCatalogueSnapshotAsync(
        Uri uri,
        IProgress<(int Current, int? Total)>? progress,
        CancellationToken ct)
    {
        using HttpResponseMessage response = await _http.GetAsync(
            uri, HttpCompletionOption.ResponseHeadersRead, ct);
        // A non-success status throws HttpRequestException, which both callers treat as a reason
        // to fall back.
        response.EnsureSuccessStatusCode();
        // The server-count header becomes the progress total only when it is present and parses as
        // an int; otherwise progress carries a null total.
        int? snapshotTotal = null;
        if (response.Headers.TryGetValues("X-Catalogue-Server-Count", out IEnumerable<string>? values) &&
            int.TryParse(values.FirstOrDefault(), out int parsedTotal))
        {
            snapshotTotal = parsedTotal;
        }

        // Only headers were awaited, so the body is parsed from the stream without HttpClient
        // first buffering the whole response.
        await using Stream content = await response.Content.ReadAsStreamAsync(ct);
        CatalogueStreamDocument document = await CatalogueJsonStreamReader.ReadAsync(
            content, snapshotTotal, progress, ct);
        // A document without the items array is raised as a JsonException, so it takes the same
        // fallback path as a parse error instead of yielding an empty catalogue.
        if (!document.FoundCatalogueArray)
            throw new JsonException("Catalogue snapshot did not contain an items array.");
        return document.Catalogue;
    }

    public async Task<ServerSummary?> GetServerAsync(string id, CancellationToken ct = default)
    {
        // A JSON null body yields null rather than an empty summary.
        var dto = await _http.GetFromJsonAsync(Absolute($"v1/servers/{id}"), PlatformApiJsonContext.Default.ServerDto, ct);
        return dto is null ? null : Map(dto);
    }

    public async Task<IReadOnlyList<ModReference>> GetServerModsAsync(
        string id, CancellationToken ct = default)
    {
        var dtos = await _http.GetFromJsonAsync(
            Absolute($"v1/servers/{Uri.EscapeDataString(id)}/mods"),
            PlatformApiJsonContext.Default.ListModReferenceDto, ct);
        // A missing or empty mod list returns a shared empty array instead of allocating a list.
        if (dtos is null || dtos.Count == 0) return Array.Empty<ModReference>();
        // Null dependency lists become empty lists, so the returned references never carry null
        // dependencies.
        return dtos.Select(x => new ModReference(
            x.Provider, x.ExternalId, x.Name, x.Required, x.LoadOrder,
            x.Dependencies ?? new List<string>())).ToList();
    }

    public async Task<ServerHistory?> GetServerHistoryAsync(
        string id,
        int hours = 168,
        CancellationToken ct = default)
    {
        // Clamps the window to 24..720 hours, e.g. 12 becomes 24 and 1000 becomes 720; the default
        // of 168 is seven days.
        hours = Math.Clamp(
            hours,
            24,
            720);
        var dto = await _http.GetFromJsonAsync(
            Absolute($"v1/servers/{Uri.EscapeDataString(id)}/history?hours={hours}"),
            PlatformApiJsonContext.Default.ServerHistoryDto,
            ct);
        if (dto is null) return null;
        // Both window summaries go through the matching Map overloads, and every point and
        // capacity change is mapped into a new list.
        return new ServerHistory(
            dto.GeneratedAt,
            dto.RangeHours,
            Map(dto.Last24Hours),
            Map(dto.Last7Days),
            dto.Points.Select(Map).ToList(),
            dto.CapacityChanges.Select(Map).ToList());
    }

    public async Task<ServerIntelligence?> GetServerIntelligenceAsync(
        string id,
        CancellationToken ct = default)
    {
        var dto = await _http.GetFromJsonAsync(
            Absolute($"v1/servers/{Uri.EscapeDataString(id)}/intelligence"),
            PlatformApiJsonContext.Default.ServerIntelligenceDto,
            ct);
        if (dto is null) return null;
        // Flattens the nested windows, current snapshot, hourly profile and three series into one
        // model; each sequence is copied into a list.
        return new ServerIntelligence(
            dto.GeneratedAt,
            dto.CollectedSince,
            Map(dto.Windows.Last24Hours),
            Map(dto.Windows.Last7Days),
            Map(dto.Windows.Last30Days),
            new ServerIntelligenceCurrent(
                dto.Current.Players,
                dto.Current.MaxPlayers,
                dto.Current.TypicalPlayersThisHour,
                dto.Current.DeltaFromTypical,
                dto.Current.Trend),
            dto.HourlyProfile.Select(item => new ServerHourlyProfile(
                item.HourUtc,
                item.SampleCount,
                item.AvailabilityPercent,
                item.AveragePlayers,
                item.PeakPlayers)).ToList(),
            dto.Series.Last24Hours.Select(Map).ToList(),
            dto.Series.Last7Days.Select(Map).ToList(),
            dto.Series.Last30Days.Select(Map).ToList(),
            dto.CapacityChanges.Select(Map).ToList());
    }

    // One-off live probe: POST /v1/servers/{id}/refresh asks the API to query
    // the server right now and returns the fresh snapshot. Returns null when
    // the response carries no server.
    public async Task<ServerRefreshResult?> RefreshServerAsync(
        string id, CancellationToken ct = default)
    {
        // The refresh request carries an empty body, because the path alone names the server.
        using var content = new ByteArrayContent(Array.Empty<byte>());
        using var response = await _http.PostAsync(
            Absolute($"v1/servers/{Uri.EscapeDataString(id)}/refresh"), content, ct);
        // A non-success status throws HttpRequestException instead of returning null.
        response.EnsureSuccessStatusCode();
        var dto = await response.Content.ReadFromJsonAsync(
            PlatformApiJsonContext.Default.ServerRefreshDto, ct);
        return dto?.Server is null
            ? null
            : new ServerRefreshResult(dto.Online, dto.ModCount, dto.RulesError, Map(dto.Server));
    }

    public async Task<LaunchManifest?> GetLaunchManifestAsync(string serverId, CancellationToken ct = default)
    {
        var dto = await _http.GetFromJsonAsync(Absolute($"v1/servers/{serverId}/launch-manifest"),
            PlatformApiJsonContext.Default.LaunchManifestDto, ct);
        return dto is null ? null : Map(dto);
    }

    // Anonymous installs analytics ping.
    public async Task<bool> ReportInstallAsync(
        string launcherVariant,
        string launcherVersion,
        string launcherOs,
        CancellationToken ct = default)
    {
        // Serialized with the source-generated context; only the launcher fields are set, while
        // server, launcher id and launch method stay null for an install event.
        var body = JsonSerializer.Serialize(
            new AnalyticsEventRequestDto(
                EventName: "launcher_install",
                ServerId: null,
                LauncherId: null,
                LaunchMethod: null,
                LauncherVariant: launcherVariant,
                LauncherVersion: launcherVersion,
                LauncherOs: launcherOs),
            PlatformApiJsonContext.Default.AnalyticsEventRequestDto);
        using var content = new StringContent(body, Encoding.UTF8, "application/json");
        using var resp = await _http.PostAsync(Absolute("v1/analytics/events"), content, ct);
        // A rejected ping comes back as false rather than throwing; transport failures from
        // PostAsync still throw.
        return resp.IsSuccessStatusCode;
    }

    /// <summary>
    /// Joins with exactly one slash, e.g. base root with path /v1/x gives root/v1/x; the result
    /// must form an absolute URI or the Uri constructor throws.
    /// </summary>
    private Uri Absolute(string relativePath) => new(_baseUrl + "/" + relativePath.TrimStart('/'));

    private static string NormalizeBaseUrl(string baseUrl)
    {
        // Null, empty and whitespace-only input throws before any state is set, so SetBaseUrl
        // keeps the previous base on bad input.
        if (string.IsNullOrWhiteSpace(baseUrl)) throw new ArgumentException("API base URL is required.", nameof(baseUrl));
        // Trims surrounding whitespace and every trailing slash, e.g. " root// " becomes "root".
        return baseUrl.Trim().TrimEnd('/');
    }

    /// <summary>
    /// Copies the server fields one to one; a missing endpoint stays null, and tags are always set
    /// to None here.
    /// </summary>
    private static ServerSummary Map(ServerDto s) => new(
        s.Id,
        s.Name,
        s.State,
        s.Region,
        s.Map,
        s.Players,
        s.MaxPlayers,
        s.Endpoint is null
            ? null
            : new ServerEndpoint(s.Endpoint.Host, s.Endpoint.GamePort, s.Endpoint.QueryPort),
        s.Verified,
        s.Modded,
        s.ModCount,
        s.GameId,
        DayZServerTags.None);

    private static ServerHistoryPoint Map(ServerHistoryPointDto point) => new(
        point.At,
        point.Players,
        point.MaxPlayers,
        point.Online);

    private static ServerCapacityChange Map(ServerCapacityChangeDto change) => new(
        change.At,
        change.From,
        change.To);

    private static ServerHistoryWindow Map(ServerHistoryWindowDto window) => new(
        window.SampleCount,
        window.AvailabilityPercent,
        window.AveragePlayers,
        window.PeakPlayers,
        window.PeakAt,
        window.BusiestHourUtc);

    private static ServerIntelligenceWindow Map(ServerIntelligenceWindowDto window) => new(
        window.SampleCount,
        window.OnlineSampleCount,
        window.AvailabilityPercent,
        window.AveragePlayers,
        window.PeakPlayers,
        window.PeakAt,
        window.BusiestHourUtc);

    /// <summary>
    /// Null dependency and extra-flag lists become empty lists, and the signature's algorithm, key
    /// id and value are copied unchanged.
    /// </summary>
    private static LaunchManifest Map(LaunchManifestDto m) => new(
        m.Version, m.Id, m.ServerId, m.GameId, m.IssuedAt, m.ExpiresAt,
        new StructuredLaunchFields(m.Fields.Address, m.Fields.Port, m.Fields.PasswordRequired,
            m.Fields.Mods.Select(x => new ModReference(x.Provider, x.ExternalId, x.Name, x.Required, x.LoadOrder,
                x.Dependencies ?? new List<string>())).ToList(),
            m.Fields.ConnectProfile, m.Fields.ExtraAllowlistedFlags ?? new List<string>()),
        new ManifestSignature(m.Signature.Algorithm, m.Signature.KeyId, m.Signature.Value));
}
