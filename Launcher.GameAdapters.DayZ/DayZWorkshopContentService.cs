/*
 * Tracks DayZ Workshop mods by combining three sources: an in-memory set of IDs counted as
 * installed, numeric folders found under the Workshop content roots, and item metadata from a
 * Steamworks session when it initializes. BuildPlanAsync sorts the required mods into Blocked,
 * MissingFromDisk, NeedsUpdate or Ready. EnsureModsAsync starts from that plan, prepares pending
 * mods through Steamworks, and falls back to SteamCMD when Steamworks cannot start. Subscribe,
 * unsubscribe, delete and successful downloads update the shared ID set. Constructor arguments
 * take precedence, and environment variables fill in the options left unset.
 */
namespace Launcher.GameAdapters.DayZ;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Core.Abstractions;
using Launcher.Core.Models;
using Launcher.Core.Services;

public sealed class DayZWorkshopContentService : IWorkshopContentService, IDisposable
{
    /// <summary>
    /// IDs counted as installed even when no folder exists, compared ordinally. Subscribing and
    /// successful downloads add to it; a successful unsubscribe or delete removes from it.
    /// </summary>
    private readonly HashSet<string> _seedInstalled;
    /// <summary>
    /// Only checked, and only for existence as a file, when EnsureModsAsync falls back to SteamCMD.
    /// </summary>
    private readonly string? _steamCmdPath;
    private readonly bool _allowDownloads;
    private readonly bool _preferSteamworks;
    /// <summary>
    /// Owned by this service and released in Dispose; every method calls TryInitialize before using
    /// it.
    /// </summary>
    private readonly DayZSteamworksSession _steamworks = new();

    public DayZWorkshopContentService(
        IEnumerable<string>? installedWorkshopIds = null,
        string? steamCmdPath = null,
        bool allowDownloads = false,
        bool? preferSteamworks = null)
    {
        // A null argument gives an empty set, and repeated IDs collapse into one entry.
        _seedInstalled = new HashSet<string>(installedWorkshopIds ?? Array.Empty<string>(), StringComparer.Ordinal);
        _steamCmdPath = steamCmdPath ?? Environment.GetEnvironmentVariable("STEAMCMD_PATH");
        // Downloads are on if the argument is true or the variable is exactly "1"; a value such as
        // "true" does not count.
        _allowDownloads = allowDownloads
            || string.Equals(Environment.GetEnvironmentVariable("DAYZ_WORKSHOP_DOWNLOADS"), "1", StringComparison.Ordinal);
        // An explicit argument always wins; when it is null, Steamworks stays preferred unless the
        // variable is exactly "1".
        _preferSteamworks = preferSteamworks
            ?? !string.Equals(Environment.GetEnvironmentVariable("DAYZ_DISABLE_STEAMWORKS"), "1", StringComparison.Ordinal);
    }

    public string GameId => "dayz";

    /// <summary>
    /// Does its work synchronously and returns a finished task; the token is never checked.
    /// </summary>
    public Task<IReadOnlyList<string>> GetInstalledWorkshopIdsAsync(CancellationToken cancellationToken = default)
    {
        var ids = new HashSet<string>(_seedInstalled, StringComparer.Ordinal);
        foreach (var root in DayZPaths.WorkshopContentRoots())
        {
            if (!System.IO.Directory.Exists(root))
            {
                continue;
            }

            foreach (var dir in System.IO.Directory.EnumerateDirectories(root))
            {
                var name = System.IO.Path.GetFileName(dir);
                // Only folder names made entirely of digits count, so "123456" is added and
                // "@Mods" is skipped; char.IsDigit also accepts non-ASCII decimal digits.
                if (!string.IsNullOrWhiteSpace(name) && name.All(char.IsDigit))
                {
                    ids.Add(name);
                }
            }
        }

        // The list follows HashSet enumeration order and is not sorted.
        return Task.FromResult<IReadOnlyList<string>>(ids.ToList());
    }

    public async Task<IReadOnlyList<WorkshopInstalledMod>> GetInstalledModsAsync(
        IReadOnlyDictionary<string, string>? nameHints = null,
        CancellationToken cancellationToken = default)
    {
        var mods = new List<WorkshopInstalledMod>();
        // Steamworks is tried once per call, and the failure reason is dropped; if it fails, every
        // entry goes without metadata.
        var steamAvailable = _preferSteamworks && _steamworks.TryInitialize(out _);
        foreach (var (workshopId, path) in DayZPaths.InstalledWorkshopContentDirectories())
        {
            cancellationToken.ThrowIfCancellationRequested();
            WorkshopSteamItemMetadata? metadata = null;
            // A folder ID that does not parse as ulong gets no metadata.
            if (steamAvailable && ulong.TryParse(workshopId, out var parsedId))
            {
                metadata = await _steamworks.GetWorkshopItemMetadataAsync(parsedId, cancellationToken);
            }

            // The name is chosen in order: Steam title, then caller hint, then the ID. A
            // whitespace title is skipped, and a hint "Trader " becomes "Trader".
            var name = FirstNonEmpty(
                metadata?.Title,
                nameHints is not null && nameHints.TryGetValue(workshopId, out var hinted) ? hinted : null,
                workshopId);
            // The directory walks run on the thread pool. The token only cancels a walk that has
            // not started yet.
            var sizeBytes = await Task.Run(() => DayZPaths.DirectorySizeBytes(path), cancellationToken);
            var lastChanged = await Task.Run(() => DayZPaths.DirectoryLastChangedAt(path), cancellationToken);

            // Without metadata, the mod counts as not subscribed but installed, because its folder
            // exists.
            mods.Add(new WorkshopInstalledMod(
                workshopId,
                name,
                metadata?.PreviewImageUrl,
                path,
                sizeBytes,
                lastChanged,
                metadata?.IsSubscribed ?? false,
                metadata?.IsInstalled ?? true));
        }

        // Seeded IDs with no folder are added as placeholders with an empty path, zero size, no
        // change time, and false for both subscribed and installed.
        foreach (var id in _seedInstalled.Where(id => mods.All(m => m.WorkshopId != id)))
        {
            var hinted = nameHints is not null && nameHints.TryGetValue(id, out var name) ? name : null;
            mods.Add(new WorkshopInstalledMod(id, FirstNonEmpty(hinted, id), null, "", 0, null, false, false));
        }

        // Sorts by name, ignoring case, and breaks ties by ordinal ID.
        return mods.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ThenBy(m => m.WorkshopId, StringComparer.Ordinal).ToList();
    }

    public async Task<IReadOnlyList<ModReference>> GetMissingModsAsync(
        IReadOnlyList<ModReference> required,
        CancellationToken cancellationToken = default)
    {
        // This ID list also contains the seeded IDs, so a seeded mod never counts as missing.
        var installed = await GetInstalledWorkshopIdsAsync(cancellationToken);
        // Keeps required Steam Workshop references whose ID is non-blank, not "0" and not
        // installed, then orders them by load order.
        return required
            .Where(m => m.Required && m.Provider == "steam_workshop" && !string.IsNullOrWhiteSpace(m.ExternalId) && m.ExternalId != "0" && !installed.Contains(m.ExternalId))
            .OrderBy(m => m.LoadOrder)
            .ToList();
    }

    public async Task<WorkshopModPlan> BuildPlanAsync(IReadOnlyList<ModReference> required, CancellationToken cancellationToken = default)
    {
        // Non-required mods are dropped here, but mods from every provider are kept and classified
        // below.
        var workshopMods = required.Where(mod => mod.Required).OrderBy(mod => mod.LoadOrder).ToList();
        if (workshopMods.Count == 0)
        {
            // An empty plan still reports the free disk space.
            return new WorkshopModPlan(Array.Empty<WorkshopModPlanItem>(), DayZPaths.GetWorkshopAvailableDiskBytes());
        }

        // Assumes each ID appears once on disk; ToDictionary throws on a repeated key.
        var localPaths = DayZPaths.InstalledWorkshopContentDirectories()
            .ToDictionary(item => item.WorkshopId, item => item.ContentPath, StringComparer.Ordinal);

        // Uses the same filter as the loop below. Distinct asks Steam once per item, and a value
        // like "000" parses to zero and is excluded.
        var steamIds = workshopMods
            .Where(mod => string.Equals(mod.Provider, "steam_workshop", StringComparison.Ordinal) && ulong.TryParse(mod.ExternalId, out var id) && id != 0)
            .Select(mod => ulong.Parse(mod.ExternalId))
            .Distinct()
            .ToArray();

        // Starts out empty, so every lookup misses when Steamworks is unavailable.
        IReadOnlyDictionary<string, WorkshopSteamItemMetadata> steamMetadata = new Dictionary<string, WorkshopSteamItemMetadata>(StringComparer.Ordinal);
        if (_preferSteamworks && _steamworks.TryInitialize(out _))
        {
            steamMetadata = await _steamworks.GetWorkshopItemMetadataAsync(steamIds, cancellationToken);
        }

        var items = new List<WorkshopModPlanItem>(workshopMods.Count);
        foreach (var mod in workshopMods)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Mods from other providers, non-numeric IDs and zero IDs become Blocked items with no
            // size, and they keep their load-order position.
            if (!string.Equals(mod.Provider, "steam_workshop", StringComparison.Ordinal)
                || !ulong.TryParse(mod.ExternalId, out var steamId)
                || steamId == 0)
            {
                items.Add(new WorkshopModPlanItem(mod.ExternalId, mod.Name, WorkshopModPlanState.Blocked, 0, null, null, mod.LoadOrder));
                continue;
            }

            localPaths.TryGetValue(mod.ExternalId, out var localPath);
            steamMetadata.TryGetValue(mod.ExternalId, out var metadata);

            // A local folder or a seeded ID is enough to count as installed; otherwise only
            // Steam's own installed flag counts. For example, an ID found only in Steam metadata
            // with IsInstalled true is Ready.
            var installed = !string.IsNullOrWhiteSpace(localPath) || _seedInstalled.Contains(mod.ExternalId)
                ? true
                : metadata?.IsInstalled is true;
            // The update flag is ignored for mods that are not installed, so MissingFromDisk takes
            // priority over NeedsUpdate.
            var needsUpdate = installed && (metadata?.NeedsUpdate ?? false);
            var state = !installed
                ? WorkshopModPlanState.MissingFromDisk
                : needsUpdate
                    ? WorkshopModPlanState.NeedsUpdate
                    : WorkshopModPlanState.Ready;

            // The on-disk size comes only from a local folder; mods that are seeded only or known
            // only to Steam report 0.
            var bytes = string.IsNullOrWhiteSpace(localPath)
                ? 0
                : await Task.Run(() => DayZPaths.DirectorySizeBytes(localPath), cancellationToken);

            // Steam's size is passed on only when it is positive; zero or missing becomes null.
            items.Add(new WorkshopModPlanItem(
                mod.ExternalId,
                FirstNonEmpty(metadata?.Title, mod.Name, mod.ExternalId),
                state,
                bytes,
                metadata?.SizeBytes is > 0 ? metadata.SizeBytes : null,
                metadata?.PreviewImageUrl,
                mod.LoadOrder));
        }

        return new WorkshopModPlan(items, DayZPaths.GetWorkshopAvailableDiskBytes());
    }

    public async Task RequestSubscribeAsync(string workshopId, CancellationToken cancellationToken = default)
    {
        // The ID is recorded as installed before anything else, so later plans count it even if
        // every step below returns early.
        _seedInstalled.Add(workshopId);
        if (!_preferSteamworks || !_allowDownloads)
        {
            return;
        }

        if (!_steamworks.TryInitialize(out _))
        {
            return;
        }

        if (!ulong.TryParse(workshopId, out var itemId))
        {
            return;
        }

        // The result is discarded, so a failed download still leaves the ID in the seeded set.
        _ = await _steamworks.EnsureWorkshopItemAsync(itemId, null, cancellationToken);
    }

    public async Task<WorkshopCleanupResult> UnsubscribeAsync(string workshopId, CancellationToken cancellationToken = default)
    {
        if (!_preferSteamworks)
        {
            // Every result here keeps both flags false and carries only a reason message.
            return new WorkshopCleanupResult(workshopId, false, false, "Steamworks is disabled.");
        }

        if (!_steamworks.TryInitialize(out var reason))
        {
            return new WorkshopCleanupResult(workshopId, false, false, "Steamworks unavailable: " + (reason ?? "Steam is not running."));
        }

        if (!ulong.TryParse(workshopId, out var itemId))
        {
            return new WorkshopCleanupResult(workshopId, false, false, "Invalid Workshop ID.");
        }

        var ok = await _steamworks.UnsubscribeWorkshopItemAsync(itemId, cancellationToken);
        if (ok)
        {
            // The seeded entry is removed only after Steam confirms the unsubscribe.
            _seedInstalled.Remove(workshopId);
        }

        return new WorkshopCleanupResult(
            workshopId,
            ok,
            false,
            ok ? $"Unsubscribed {workshopId}." : $"Could not unsubscribe {workshopId}.");
    }

    /// <summary>
    /// Checks run in order: confirmation, then folder lookup, then the path check. The second flag
    /// of the result is true only after an actual deletion.
    /// </summary>
    public Task<WorkshopCleanupResult> DeleteInstalledModAsync(string workshopId, bool confirmed, CancellationToken cancellationToken = default)
    {
        if (!confirmed)
        {
            return Task.FromResult(new WorkshopCleanupResult(
                workshopId,
                false,
                false,
                "Deletion requires explicit confirmation."));
        }

        if (!DayZPaths.TryGetInstalledWorkshopContentDirectory(workshopId, out var localPath))
        {
            return Task.FromResult(new WorkshopCleanupResult(
                workshopId,
                false,
                false,
                "Installed Workshop folder was not found."));
        }

        if (!DayZPaths.IsSafeWorkshopContentPath(localPath))
        {
            return Task.FromResult(new WorkshopCleanupResult(
                workshopId,
                false,
                false,
                "Refusing to delete a path outside Steam Workshop content."));
        }

        try
        {
            // A cancelled token is caught below and reported as a failed result instead of being
            // thrown.
            cancellationToken.ThrowIfCancellationRequested();
            System.IO.Directory.Delete(localPath, recursive: true);
            _seedInstalled.Remove(workshopId);
            return Task.FromResult(new WorkshopCleanupResult(
                workshopId,
                false,
                true,
                $"Deleted {workshopId} from disk."));
        }
        catch (Exception ex)
        {
            return Task.FromResult(new WorkshopCleanupResult(
                workshopId,
                false,
                false,
                $"Could not delete {workshopId}: {ex.Message}"));
        }
    }

    /// <summary>
    /// Streams progress in percent: 5 while checking, 8 once Steamworks connects, then (index-1)/n
    /// before each mod and index/n after it. With 4 pending mods, the second goes from 25 to 50. A
    /// null percentage means indeterminate. The stream stops at the first failure.
    /// </summary>
    public async IAsyncEnumerable<WorkshopDownloadProgress> EnsureModsAsync(
        IReadOnlyList<ModReference> required,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        yield return new WorkshopDownloadProgress("", "checking", 5, "Checking installed Steam workshop mods…");

        var plan = await BuildPlanAsync(required, cancellationToken);
        // Plan items are matched back to the caller's references by ExternalId, so duplicate
        // references to one ID are all prepared.
        var pendingIds = plan.Items
            .Where(item => item.NeedsPreparation)
            .Select(item => item.WorkshopId)
            .ToHashSet(StringComparer.Ordinal);

        var pending = required
            .Where(m => pendingIds.Contains(m.ExternalId))
            .OrderBy(m => m.LoadOrder)
            .ToList();

        if (pending.Count == 0)
        {
            yield return new WorkshopDownloadProgress("", "done", 100, "All required mods installed and current");
            yield break;
        }

        // With downloads off, nothing is attempted; only the first pending ID and the count are
        // reported.
        if (!_allowDownloads)
        {
            yield return new WorkshopDownloadProgress(
                pending[0].ExternalId,
                "missing",
                null,
                $"{pending.Count} workshop mod(s) need download or update. Enable workshop downloads or update them in Steam.");
            yield break;
        }

        string? steamworksReason = null;
        // The reason is kept so the fallback message below can show it.
        if (_preferSteamworks && _steamworks.TryInitialize(out steamworksReason))
        {
            yield return new WorkshopDownloadProgress(
                "",
                "steamworks",
                8,
                "Steamworks connected — preparing required mods…");

            var index = 0;
            foreach (var mod in pending)
            {
                index++;
                if (!ulong.TryParse(mod.ExternalId, out var itemId))
                {
                    // Stops the whole stream at the first bad ID; later mods are not tried.
                    yield return new WorkshopDownloadProgress(mod.ExternalId, "failed", index * 100d / pending.Count, $"Invalid workshop id {mod.ExternalId}");
                    yield break;
                }

                yield return new WorkshopDownloadProgress(
                    mod.ExternalId,
                    "download",
                    (index - 1) * 100d / pending.Count,
                    $"Preparing {mod.Name} ({index}/{pending.Count})");

                var ok = false;
                string? error = null;
                // C# forbids yield return inside a catch block, so the exception message is stored
                // here and reported after the try. Cancellation also ends up as a failed item.
                try
                {
                    ok = await _steamworks.EnsureWorkshopItemAsync(itemId, null, cancellationToken);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                if (ok)
                {
                    // Marks the mod as seeded so later plans count it as installed even before its
                    // folder shows up.
                    _seedInstalled.Add(mod.ExternalId);
                    yield return new WorkshopDownloadProgress(
                        mod.ExternalId,
                        "installed",
                        index * 100d / pending.Count,
                        $"Ready: {mod.Name}");
                }
                else
                {
                    yield return new WorkshopDownloadProgress(
                        mod.ExternalId,
                        "failed",
                        index * 100d / pending.Count,
                        error ?? $"Steamworks failed for {mod.Name}");
                    yield break;
                }
            }

            yield return new WorkshopDownloadProgress("", "done", 100, "All required mods installed and current");
            yield break;
        }

        // No notice is given when Steamworks is turned off by preference, because no reason is
        // captured then.
        if (!string.IsNullOrWhiteSpace(steamworksReason))
        {
            yield return new WorkshopDownloadProgress(
                "",
                "steamworks",
                null,
                $"Steamworks unavailable ({steamworksReason}); trying SteamCMD fallback…");
        }

        // Without an existing SteamCMD file, the stream ends with the pending count and no
        // download is attempted.
        if (string.IsNullOrWhiteSpace(_steamCmdPath) || !System.IO.File.Exists(_steamCmdPath))
        {
            yield return new WorkshopDownloadProgress(
                pending[0].ExternalId,
                "missing",
                null,
                $"{pending.Count} workshop mod(s) need download or update. Start Steam (own DayZ) for Steamworks, or set STEAMCMD_PATH.");
            yield break;
        }

        // Uses the same per-mod progress scheme as the Steamworks loop, and the first failed
        // download stops it.
        var fallbackIndex = 0;
        foreach (var mod in pending)
        {
            fallbackIndex++;
            yield return new WorkshopDownloadProgress(
                mod.ExternalId,
                "download",
                (fallbackIndex - 1) * 100d / pending.Count,
                $"SteamCMD preparing {mod.ExternalId} ({mod.Name})");

            var ok = await RunSteamCmdDownloadAsync(mod.ExternalId, cancellationToken);
            if (ok)
            {
                _seedInstalled.Add(mod.ExternalId);
            }

            yield return new WorkshopDownloadProgress(
                mod.ExternalId,
                ok ? "installed" : "failed",
                fallbackIndex * 100d / pending.Count,
                ok ? $"Ready: {mod.Name}" : $"Failed to download or update {mod.Name}");

            if (!ok)
            {
                yield break;
            }
        }

        yield return new WorkshopDownloadProgress("", "done", 100, "All required mods installed and current via SteamCMD");
    }

    /// <summary>
    /// Runs SteamCMD with an anonymous login to download one item for the DayZ app ID. Only exit
    /// code 0 counts as success; the output is read but never inspected.
    /// </summary>
    private async Task<bool> RunSteamCmdDownloadAsync(string workshopId, CancellationToken ct)
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = _steamCmdPath!,
                ArgumentList = { "+login", "anonymous", "+workshop_download_item", DayZSteamworksSession.DayZAppId.ToString(), workshopId, "+quit" },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            using var process = Process.Start(psi);
            if (process is null)
            {
                // No process was started, which counts as a failed download.
                return false;
            }

            // Both pipes are drained, so SteamCMD never blocks on a full one; a cancelled download
            // ends the started SteamCMD with it.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var stop = ct.Register(() => process.Kill(entireProcessTree: true));
            await process.WaitForExitAsync(ct);
            return process.ExitCode == 0;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation of the caller's own token is rethrown so the enumerator stops.
            throw;
        }
        catch
        {
            // Any other failure, such as a missing executable or a kill error, reports false
            // instead of throwing.
            return false;
        }
    }

    /// <summary>
    /// Only the Steamworks session needs releasing; SteamCMD processes are disposed per call.
    /// </summary>
    public void Dispose() => _steamworks.Dispose();

    /// <summary>
    /// Returns the first non-blank value, trimmed, or "" when all are blank. For example, (null, "
    /// ", " Foo ") gives "Foo".
    /// </summary>
    private static string FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim() ?? "";
}
