// What the launcher does when it starts, printed step by step.
// Usage: Launcher.Example <platform API base URL> [search text]
// The base URL may come from PLATFORM_API_URL instead; PLATFORM_API_PUBLIC_KEY is the base64url
// Ed25519 key that launch manifests are checked against.
using Launcher.Api;
using Launcher.Core;
using Launcher.Core.Models;
using Launcher.Core.Security;
using Launcher.GameAdapters.DayZ;
using Contracts = Launcher.Api.Contracts;

// The first argument takes precedence over PLATFORM_API_URL; a blank value from either ends the
// run with exit code 2 before any request is made.
var baseUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PLATFORM_API_URL");
if (string.IsNullOrWhiteSpace(baseUrl))
{
    Console.Error.WriteLine("Usage: Launcher.Example <platform API base URL> [search text] (or set PLATFORM_API_URL)");
    return 2;
}

var search = args.Length > 1 ? args[1] : "";
var api = PlatformApiClient.Create(baseUrl);

var config = await api.GetConfigAsync();
Console.WriteLine($"Config: games {string.Join(", ", config.EnabledGames)} enabled, minimum launcher {config.MinLauncherVersion}");
foreach (var announcement in await api.ListAnnouncementsAsync())
    Console.WriteLine($"Announcement [{announcement.Severity}] {announcement.Title}: {announcement.Message}");
var release = await api.GetLatestReleaseAsync();
Console.WriteLine($"Latest release: {release.Version} ({release.Channel}, {release.PublishedAt:yyyy-MM-dd}) {release.Notes}");

// The whole catalogue is fetched once, and ConsoleProgress prints each progress report; the search
// below runs over this local copy.
var catalogue = await api.SyncCatalogueAsync(new ConsoleProgress());
Console.WriteLine($"Catalogue: {catalogue.Count} servers synced");

// Passes an empty string set and caps the results at five; the first match drives every per-server
// step further down.
var matches = CatalogueSearch.Filter(catalogue, search, new HashSet<string>(), maxResults: 5);
if (matches.Count == 0)
    Console.WriteLine($"No server matched \"{search}\".");
foreach (var match in matches)
    Console.WriteLine($"  {match.Name} [{match.Map}, {match.Region}] {match.Players}/{match.MaxPlayers} players, {match.ModCount} mods");

var log = new ConsoleLog();
// A second client for the /api routes, built with its own HttpClient, the console log and the base
// URL with any trailing slash removed.
var contracts = new Contracts.PlatformApiClient(new HttpClient(), new NoSettings(), log, baseUrl.TrimEnd('/'), "");
var page = await contracts.GetServersAsync(1, 5, search);
Console.WriteLine($"/api servers matching \"{search}\": {page.Total} ({string.Join(", ", page.Servers.Select(s => s.Name))})");
var foundMods = await contracts.GetModReferencesAsync(searchQuery: search);
Console.WriteLine($"/api mods matching \"{search}\": {string.Join(", ", foundMods.Select(m => $"{m.Name} ({m.WorkshopId})"))}");

using var steam = new DayZSteamworksSession();
var owns = false;
// Ownership is checked only if initialization succeeded, so steamError holds the message of
// whichever step failed, and owns stays false after either failure.
if (!steam.TryInitialize(out var steamError) || !steam.TryCheckDayZOwnership(out owns, out steamError))
    Console.WriteLine($"Steamworks: {steamError}");
var policy = new LauncherAccessPolicy(owns);
Console.WriteLine($"DayZ ownership verified: {owns}; browse only: {policy.IsBrowseOnly}");

// Every server-specific step needs a match; with none, the run goes straight to the install ping.
if (matches.Count > 0)
{
    var server = (await api.GetServerAsync(matches[0].Id))!;
    Console.WriteLine($"Server: {server.Name} at {server.Endpoint?.Host}:{server.Endpoint?.GamePort}, {server.State}");
    var mods = await api.GetServerModsAsync(server.Id);
    Console.WriteLine($"Mods: {(mods.Count == 0 ? "none" : string.Join(", ", mods.Select(m => $"{m.Name} ({m.ExternalId})")))}");

    var history = (await api.GetServerHistoryAsync(server.Id, hours: 24))!;
    // Asks for 12 buckets across the 24 hours ending at GeneratedAt, matching the 24-hour range
    // requested above.
    var buckets = PopulationHistoryGraph.BucketPlayers(history.Points, history.GeneratedAt.AddHours(-24), history.GeneratedAt, 12);
    Console.WriteLine($"Players over the 24 hours to {history.GeneratedAt:yyyy-MM-dd HH:mm}: {string.Join(" ", buckets)}");
    var intelligence = (await api.GetServerIntelligenceAsync(server.Id))!;
    Console.WriteLine($"Intelligence: {intelligence.Last7Days.AvailabilityPercent}% available over 7 days, now {intelligence.Current.Trend}");
    var refresh = await api.RefreshServerAsync(server.Id);
    Console.WriteLine($"Refresh: online {refresh?.Online}, {refresh?.Server?.Players} players");

    var manifest = (await api.GetLaunchManifestAsync(server.Id))!;
    var publicKey = Environment.GetEnvironmentVariable("PLATFORM_API_PUBLIC_KEY");
    // An unset or blank PLATFORM_API_PUBLIC_KEY passes null to the verifier; otherwise the
    // base64url text is first decoded to raw key bytes.
    var verification = new LaunchManifestVerifier(string.IsNullOrWhiteSpace(publicKey) ? null : LaunchManifestVerifier.Base64UrlDecode(publicKey))
        .Verify(manifest);
    Console.WriteLine($"Launch manifest {manifest.Fields.Address}:{manifest.Fields.Port}: " +
        (verification.IsValid ? "verified" : $"rejected ({verification.Reason})"));

    using var workshop = new DayZWorkshopContentService();
    var plan = await workshop.BuildPlanAsync(mods);
    foreach (var item in plan.Items)
        Console.WriteLine($"  Workshop {item.WorkshopId} {item.Name}: {item.State}");
    // The plan above is built and printed regardless of access; only EnsureModsAsync is gated on
    // the policy, and each progress record is printed as it arrives.
    if (!policy.CanAccessGame(server.GameId))
        Console.WriteLine($"Not preparing mods: {policy.GetAccessBlockReason(server.GameId)}");
    else
        await foreach (var step in workshop.EnsureModsAsync(mods))
            Console.WriteLine($"  {step.Stage}: {step.Message}");
}

// Runs whether or not any server matched, reporting this assembly's version and the name of the OS
// platform.
Console.WriteLine($"Install ping accepted: {await api.ReportInstallAsync("example", LauncherVersion.Version, Environment.OSVersion.Platform.ToString())}");
return 0;

/// <summary>
/// The launcher's log, here the console.
/// </summary>
sealed class ConsoleLog : ILauncherLogService
{
    /// <summary>
    /// Errors go to standard error, which keeps them apart from the step output on standard output.
    /// </summary>
    public void LogNetworkFailure(string url, Exception exception) => Console.Error.WriteLine($"Network failure at {url}: {exception.Message}");

    public void LogAppError(string message) => Console.Error.WriteLine(message);
}

/// <summary>
/// Carries no settings, because the interface declares no members.
/// </summary>
sealed class NoSettings : ILauncherSettingsService;

sealed class ConsoleProgress : IProgress<(int Current, int? Total)>
{
    /// <summary>
    /// A missing total prints as a question mark: (120, null) gives "Catalogue sync: 120 of ?".
    /// </summary>
    public void Report((int Current, int? Total) value) => Console.WriteLine($"Catalogue sync: {value.Current} of {value.Total?.ToString() ?? "?"}");
}
