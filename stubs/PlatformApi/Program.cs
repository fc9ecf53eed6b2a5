// Stand-in of the launcher's platform API server, which can't be had here: a minimal API that
// answers both clients' routes with their own records, computed from one JSON data file
// (setting DataFile, default platform-data.json beside the program). Its launch manifests are
// signed with a stand-in Ed25519 key whose seed is in that file.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Launcher.Api;
using Launcher.Core;
using Launcher.Core.Models;
using Launcher.Core.Security;
using NSec.Cryptography;
using Api = Launcher.Api.Contracts;

await PlatformApiStub.Build(args).RunAsync();

public sealed record StubServer(
    ServerDto Server,
    DayZServerTags Tags,
    List<ModReferenceDto> Mods,
    ServerHistoryDto History,
    ServerIntelligenceDto Intelligence);

/// <summary>
/// The data file: v1 records first, then the /api records; an /api server's ExternalId names the
/// v1 server whose history and intelligence it shares.
/// </summary>
public sealed record StubData(
    string SigningKeyId,
    string SigningKeySeed,
    LauncherConfigDto Config,
    List<AnnouncementDto> Announcements,
    List<LauncherReleaseDto> Releases,
    List<StubServer> Servers,
    Api.LauncherConfigDto ApiConfig,
    List<Api.AnnouncementDto> ApiAnnouncements,
    List<Api.LauncherReleaseDto> ApiReleases,
    List<Api.ServerDto> ApiServers,
    List<Api.ModReferenceDto> ApiMods);

/// <summary>
/// What the stand-in keeps in memory while it runs.
/// </summary>
public sealed class StubState
{
    public ConcurrentQueue<object> Events { get; } = new();
    public ConcurrentDictionary<Guid, CloudProfile> Profiles { get; } = new();
    public ConcurrentDictionary<Guid, DateTimeOffset> Refreshed { get; } = new();
}

public static class PlatformApiStub
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var dataFile = builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "platform-data.json");
        var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(dataFile), JsonSerializerOptions.Web)
            ?? throw new InvalidDataException($"{dataFile} holds no data.");
        var state = new StubState();
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        var signingSeed = LaunchManifestVerifier.Base64UrlDecode(data.SigningKeySeed);

        StubServer? Find(string id) => data.Servers.FirstOrDefault(s => s.Server.Id == id);
        Api.ServerDto? FindApi(Guid id) => data.ApiServers.FirstOrDefault(s => s.Id == id);
        StubServer? Linked(Api.ServerDto server) => data.Servers.FirstOrDefault(s => s.Server.Id == server.ExternalId);
        IResult Accepted(object body)
        {
            state.Events.Enqueue(body);
            return Results.StatusCode(StatusCodes.Status202Accepted);
        }

        // v1 routes of Launcher.Api.PlatformApiClient.
        app.MapGet("v1/launcher/config", () => data.Config);
        app.MapGet("v1/announcements", (string? surface) => data.Announcements
            .Where(a => surface is null || string.Equals(a.Surface, surface, StringComparison.OrdinalIgnoreCase)));
        app.MapGet("v1/launcher/releases/latest", (string? channel) => data.Releases
            .Where(r => channel is null || r.Channel == channel).MaxBy(r => r.PublishedAt) is { } release
                ? Results.Ok(release)
                : Results.NotFound());
        app.MapGet("v1/servers", (string? sort, int? limit, string? game, bool? online, string? search, string? cursor) =>
        {
            var matches = data.Servers.Select(s => s.Server)
                .Where(s => game is null || string.Equals(s.GameId, game, StringComparison.OrdinalIgnoreCase))
                .Where(s => online != true || s.State == "online")
                .Where(s => string.IsNullOrWhiteSpace(search) || s.Name.Contains(search, StringComparison.OrdinalIgnoreCase));
            matches = sort switch
            {
                "id" => matches.OrderBy(s => s.Id, StringComparer.Ordinal),
                "name" => matches.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase),
                _ => matches.OrderByDescending(s => s.Players).ThenBy(s => s.Id, StringComparer.Ordinal),
            };
            var all = matches.ToList();
            var start = 0;
            if (cursor is not null && !int.TryParse(Encoding.UTF8.GetString(LaunchManifestVerifier.Base64UrlDecode(cursor)), out start))
                return Results.BadRequest();
            var page = all.Skip(start).Take(Math.Clamp(limit ?? 50, 1, 500)).ToList();
            var next = start + page.Count < all.Count
                ? LaunchManifestVerifier.Base64UrlEncode(Encoding.UTF8.GetBytes((start + page.Count).ToString()))
                : null;
            return Results.Ok(new PaginatedServersDto(page, next, all.Count));
        });
        IResult Catalogue(HttpContext context)
        {
            var items = data.Servers.Select(s => new ServerSummary(
                s.Server.Id, s.Server.Name, s.Server.State, s.Server.Region, s.Server.Map, s.Server.Players,
                s.Server.MaxPlayers, new ServerEndpoint(s.Server.Endpoint.Host, s.Server.Endpoint.GamePort, s.Server.Endpoint.QueryPort),
                s.Server.Verified, s.Server.Modded, s.Server.ModCount, s.Server.GameId, s.Tags)).ToList();
            context.Response.Headers["X-Catalogue-Server-Count"] = items.Count.ToString();
            return Results.Ok(new CatalogueSnapshotDto(1, DateTimeOffset.UtcNow, items.Count, items));
        }
        app.MapGet("v1/servers/catalogue.json", Catalogue);
        // The backup catalogue: the same compact format under its own path.
        app.MapGet("backup/serverlist.json", Catalogue);
        app.MapGet("v1/servers/{id}", (string id) => Find(id) is { } s ? Results.Ok(s.Server) : Results.NotFound());
        app.MapGet("v1/servers/{id}/mods", (string id) => Find(id) is { } s ? Results.Ok(s.Mods) : Results.NotFound());
        app.MapGet("v1/servers/{id}/history", (string id, int? hours) =>
        {
            if (Find(id) is not { } s) return Results.NotFound();
            var range = Math.Clamp(hours ?? 168, 24, 720);
            var from = s.History.GeneratedAt.AddHours(-range);
            return Results.Ok(s.History with
            {
                RangeHours = range,
                Points = s.History.Points.Where(p => p.At >= from).ToList(),
                CapacityChanges = s.History.CapacityChanges.Where(c => c.At >= from).ToList(),
            });
        });
        app.MapGet("v1/servers/{id}/intelligence", (string id) => Find(id) is { } s ? Results.Ok(s.Intelligence) : Results.NotFound());
        app.MapPost("v1/servers/{id}/refresh", (string id) => Find(id) is { } s
            ? Results.Ok(new ServerRefreshDto(s.Server.State == "online", s.Mods.Count, null, s.Server))
            : Results.NotFound());
        app.MapGet("v1/servers/{id}/launch-manifest", (string id) =>
        {
            if (Find(id) is not { } s) return Results.NotFound();
            var issuedAt = DateTimeOffset.UtcNow;
            var manifest = new LaunchManifest(1, Guid.NewGuid().ToString(), s.Server.Id, s.Server.GameId, issuedAt, issuedAt.AddMinutes(10),
                new StructuredLaunchFields(s.Server.Endpoint.Host, s.Server.Endpoint.GamePort, s.Tags.HasFlag(DayZServerTags.Passworded),
                    s.Mods.Select(m => new ModReference(m.Provider, m.ExternalId, m.Name, m.Required, m.LoadOrder, m.Dependencies ?? [])).ToList(),
                    s.Server.GameId == "arma3" ? "arma3_standard" : "dayz_standard", []),
                new ManifestSignature("ed25519", data.SigningKeyId, ""));
            using var key = Key.Import(SignatureAlgorithm.Ed25519, signingSeed, KeyBlobFormat.RawPrivateKey);
            var signature = SignatureAlgorithm.Ed25519.Sign(key, Encoding.UTF8.GetBytes(LaunchManifestVerifier.BuildCanonicalJson(manifest)));
            return Results.Ok(new LaunchManifestDto(manifest.Version, manifest.Id, manifest.ServerId, manifest.GameId, issuedAt, manifest.ExpiresAt,
                new StructuredLaunchFieldsDto(manifest.Fields.Address, manifest.Fields.Port, manifest.Fields.PasswordRequired, s.Mods,
                    manifest.Fields.ConnectProfile, []),
                new ManifestSignatureDto("ed25519", data.SigningKeyId, LaunchManifestVerifier.Base64UrlEncode(signature))));
        });
        app.MapPost("v1/analytics/events", (AnalyticsEventRequestDto body) => Accepted(body));

        // /api routes of Launcher.Api.Contracts.PlatformApiClient.
        app.MapGet("api/launcher/config", () => data.ApiConfig);
        app.MapGet("api/platform/announcements", () => data.ApiAnnouncements.Where(a => a.IsCurrent));
        app.MapGet("api/platform/releases/latest", () => data.ApiReleases.MaxBy(r => r.PublishedAt) is { } release
            ? Results.Ok(release)
            : Results.NotFound());
        app.MapGet("api/mods", (string? q) =>
        {
            var query = q?.Trim() ?? "";
            var mods = data.ApiMods.Where(m => m.Name?.Contains(query, StringComparison.OrdinalIgnoreCase) == true
                || m.WorkshopId == query).ToList();
            // Bytes carry a Content-Length, which the client's bounded read requires.
            return Results.Bytes(JsonSerializer.SerializeToUtf8Bytes(mods, JsonSerializerOptions.Web), "application/json");
        });
        app.MapGet("api/servers", (int? page, int? pageSize, string? q) =>
        {
            var matches = data.ApiServers.Where(s => string.IsNullOrWhiteSpace(q) || s.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            var number = Math.Max(1, page ?? 1);
            var size = Math.Clamp(pageSize ?? 20, 1, 100);
            var filters = matches.GroupBy(s => s.Game).Select(g => new Api.FilterOptionDto(g.Key, g.First().GameName, g.Count())).ToList();
            return new Api.PaginatedServersDto(matches.Count, matches.Skip((number - 1) * size).Take(size).ToArray(), filters, number, size);
        });
        app.MapGet("api/servers/{id:guid}/refresh", (Guid id, string? addr) =>
        {
            if (FindApi(id) is not { } server) return Results.NotFound();
            var now = DateTimeOffset.UtcNow;
            if (state.Refreshed.TryGetValue(id, out var last) && now - last < TimeSpan.FromSeconds(30))
                return Results.StatusCode(StatusCodes.Status429TooManyRequests);
            state.Refreshed[id] = now;
            return Results.Ok(new Api.ServerRefreshDto(true, server.Status ?? "online", now));
        });
        Api.ServerHistoryPointDto Entry(Api.ServerDto server, ServerHistoryPointDto point) =>
            new(point.Online, point.At, point.Players, point.MaxPlayers, server.VacEnabled, server.Name, server.Map);
        app.MapGet("api/servers/{id:guid}/history", (Guid id) => FindApi(id) is { } server
            ? Results.Ok(new Api.ServerHistoryDto(id, (Linked(server)?.History.Points ?? []).Select(p => Entry(server, p)).ToList()))
            : Results.NotFound());
        app.MapGet("api/servers/{id:guid}/intelligence", (Guid id) =>
        {
            if (FindApi(id) is not { } server || Linked(server)?.Intelligence is not { } intelligence) return Results.NotFound();
            Api.ServerIntelligenceWindowDto Window(ServerIntelligenceWindowDto w) =>
                new(w.SampleCount, w.OnlineSampleCount, w.AvailabilityPercent, w.AveragePlayers, w.PeakPlayers, w.PeakAt, w.BusiestHourUtc);
            List<Api.ServerHistoryPointDto> Series(List<ServerHistoryPointDto> points) => points.Select(p => Entry(server, p)).ToList();
            return Results.Ok(new Api.ServerIntelligenceDto(id,
                new(Window(intelligence.Windows.Last24Hours), Window(intelligence.Windows.Last7Days), Window(intelligence.Windows.Last30Days)),
                new(Series(intelligence.Series.Last24Hours), Series(intelligence.Series.Last7Days), Series(intelligence.Series.Last30Days))));
        });
        app.MapPost("api/servers/{number:long}/access", (long number) =>
        {
            if (number < 1 || number > data.ApiServers.Count) return Results.NotFound();
            var server = data.ApiServers[(int)number - 1];
            return Results.Ok(new Api.LaunchManifestDto
            {
                Status = server.Mods.Count > 0 ? Api.LaunchStatus.NeedsMods : Api.LaunchStatus.Allowed,
                Message = server.Mods.Count > 0 ? $"{server.Mods.Count} mod(s) are needed." : "",
                ProtocolData = $"{server.Host}:{server.Port}",
                External_Id = server.ExternalId,
                App_Id = 221100,
                Mod_Workshop_Ids = server.Mods,
                Required_Mods = server.Mods,
            });
        });
        app.MapGet("api/servers/{number:long}", (long number) => number >= 1 && number <= data.ApiServers.Count
            ? Results.Ok(data.ApiServers[(int)number - 1])
            : Results.NotFound());
        app.MapGet("api/profiles", () => state.Profiles.Values.OrderBy(p => p.Name));
        app.MapPost("api/profiles", (CloudProfile profile) =>
        {
            var saved = profile.Id == Guid.Empty ? profile with { Id = Guid.NewGuid() } : profile;
            state.Profiles[saved.Id] = saved;
            return saved;
        });
        app.MapDelete("api/profiles/{id:guid}", (Guid id) => state.Profiles.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());
        app.MapPost("api/analytics/events", (Api.AnalyticsEventRequestDto body) => Accepted(body));
        return app;
    }
}
