/*
 * Manages one Steamworks client session for the DayZ app ID: initialization, ownership checks, and
 * subscribing to, downloading, describing and unsubscribing Workshop items. TryInitialize must
 * succeed first, because every Steam-backed method checks IsAvailable and otherwise returns false,
 * null or an empty result. The two private flags record whether the client is valid and whether
 * this instance started it, so that Dispose only shuts down a client it started. Steam callbacks
 * are pumped through RunCallbacks while a download runs and after an unsubscribe, so that
 * asynchronous Steam results can complete.
 */
using Launcher.GameAdapters;
using System.Threading;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;

namespace Launcher.GameAdapters.DayZ;

public sealed record WorkshopSteamItemMetadata(string WorkshopId, string Title, string? PreviewImageUrl, bool IsSubscribed, bool IsInstalled, bool NeedsUpdate, long SizeBytes);

public sealed record DayZUpdateStatus(DayZUpdateState State, uint? InstalledBuildId, uint? RequiredBuildId, string? Detail)
{
    /// <summary>
    /// Only UpdateRequired blocks a launch; any other state lets it proceed.
    /// </summary>
    public bool BlocksLaunch => State == DayZUpdateState.UpdateRequired;
}

/// <summary>
/// Wraps Facepunch.Steamworks for DayZ ownership and Workshop readiness checks.
/// </summary>
public sealed class DayZSteamworksSession : IDisposable
{
    public const uint DayZAppId = 221100;

    private bool _initialized;
    /// <summary>
    /// Set only when this instance called SteamClient.Init, so a client started by other code is
    /// left running on Dispose.
    /// </summary>
    private bool _ownsInit;

    /// <summary>
    /// SteamClient.IsValid is rechecked because the static client can be shut down without this
    /// instance knowing.
    /// </summary>
    public bool IsAvailable => _initialized && SteamClient.IsValid;

    public bool TryInitialize(out string? error)
    {
        error = null;
        if (_initialized && SteamClient.IsValid)
        {
            return true;
        }

        try
        {
            // The app ID file is written next to the executable before Init so that the Steam API
            // can identify the app when it was not launched through Steam.
            EnsureSteamAppIdFile();
            // A client that is already valid is reused, and _ownsInit stays false.
            if (!SteamClient.IsValid)
            {
                SteamClient.Init(DayZAppId, asyncCallbacks: true);
                _ownsInit = true;
            }

            _initialized = SteamClient.IsValid;
            if (!_initialized)
            {
                error = "SteamClient failed to initialize. Is Steam running and DayZ owned on this account?";
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            error = $"{ex.GetType().Name}: {ex.Message}";
            _initialized = false;
            return false;
        }
    }

    public void RunCallbacks()
    {
        if (IsAvailable)
        {
            SteamClient.RunCallbacks();
        }
    }

    public bool TryCheckDayZOwnership(out bool ownsDayZ, out string? error)
    {
        ownsDayZ = false;
        error = null;
        if (!IsAvailable)
        {
            error = "Steamworks is not initialized.";
            return false;
        }

        try
        {
            // Success means only that the query ran; ownsDayZ carries the actual answer.
            ownsDayZ = SteamApps.IsSubscribedToApp(DayZAppId);
            return true;
        }
        catch (Exception ex)
        {
            error = $"{ex.GetType().Name}: {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Ensures the Workshop item is subscribed and downloaded. Returns false on Steam errors.
    /// </summary>
    public async Task<bool> EnsureWorkshopItemAsync(ulong workshopId, Action<float>? progress, CancellationToken cancellationToken)
    {
        if (!IsAvailable)
        {
            return false;
        }

        var fileId = (PublishedFileId)workshopId;
        var item = await Item.GetAsync(fileId);
        if (item is null)
        {
            return false;
        }

        if (!item.Value.IsSubscribed)
        {
            if (!await item.Value.Subscribe())
            {
                return false;
            }

            // The item is fetched again so that IsInstalled and NeedsUpdate reflect the new
            // subscription; if the refetch yields null, the earlier value is kept.
            item = await Item.GetAsync(fileId) ?? item;
        }

        if (item is { IsInstalled: true, NeedsUpdate: false })
        {
            // An installed, current item reports full progress and skips the download.
            progress?.Invoke(1f);
            return true;
        }

        using var downloadCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source ends the download on caller cancellation or after 30 minutes,
        // whichever comes first.
        downloadCancellation.CancelAfter(TimeSpan.FromMinutes(30));
        // Progress is reported every 100 ms, and each report also pumps callbacks.
        var downloadTask = item.Value.DownloadAsync(p =>
        {
            progress?.Invoke(p);
            RunCallbacks();
        }, 100, downloadCancellation.Token);

        // Pump Steam callbacks while waiting for the download to complete.
        while (!downloadTask.IsCompleted)
        {
            RunCallbacks();
            // Task.Delay throws OperationCanceledException once the token is cancelled, so
            // cancellation surfaces as an exception rather than as false.
            await Task.Delay(50, downloadCancellation.Token);
        }

        var success = await downloadTask;
        RunCallbacks();
        return success;
    }

    public async Task<WorkshopSteamItemMetadata?> GetWorkshopItemMetadataAsync(
        ulong workshopId,
        CancellationToken cancellationToken = default)
    {
        if (!IsAvailable)
        {
            return null;
        }

        try
        {
            // Any failure, including cancellation, is swallowed and returns null.
            cancellationToken.ThrowIfCancellationRequested();
            var item = await Item.GetAsync((PublishedFileId)workshopId);
            return item is null ? null : ToMetadata(item.Value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Queries Steam's UGC service in batches of 50 for names, previews and sizes,
    /// allowing cached responses. It does not start downloads.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, WorkshopSteamItemMetadata>> GetWorkshopItemMetadataAsync(
        IEnumerable<ulong> workshopIds,
        CancellationToken cancellationToken = default)
    {
        var results = new Dictionary<string, WorkshopSteamItemMetadata>(StringComparer.Ordinal);
        if (!IsAvailable) return results;
        // Duplicates are removed before batching, so 120 IDs become batches of 50, 50 and 20. Only
        // the first result page of each batch is read, and cached responses up to 60 seconds old
        // are accepted.
        foreach (var chunk in workshopIds.Distinct().ToArray().Chunk(50))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var ids = chunk.Select(id => (PublishedFileId)id).ToArray();
            try
            {
                using var page = await Query.Items.WithFileId(ids).AllowCachedResponse(60).GetPageAsync(1);
                if (page == null) continue;
                foreach (var item in page.Value.Entries) { var metadata = ToMetadata(item); results[metadata.WorkshopId] = metadata; }
            }
            catch (OperationCanceledException) { throw; }
            catch { /* Steam metadata is enrichment only; failed batches are skipped. */ }
        }
        return results;
    }

    /// <summary>
    /// The size is converted to long and clamped at zero.
    /// </summary>
    private static WorkshopSteamItemMetadata ToMetadata(Item item) => new(item.Id.Value.ToString(), item.Title, item.PreviewImageUrl, item.IsSubscribed, item.IsInstalled, item.NeedsUpdate, Math.Max(0, Convert.ToInt64(item.SizeBytes)));

    public async Task<bool> UnsubscribeWorkshopItemAsync(ulong workshopId, CancellationToken cancellationToken = default)
    {
        if (!IsAvailable)
        {
            return false;
        }

        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = await Item.GetAsync((PublishedFileId)workshopId);
            if (item is null)
            {
                return false;
            }

            // An item that is already unsubscribed counts as success.
            if (!item.Value.IsSubscribed)
            {
                return true;
            }

            var result = await item.Value.Unsubscribe();
            RunCallbacks();
            return result;
        }
        catch
        {
            return false;
        }
    }

    public IReadOnlyList<string> GetInstalledWorkshopIds()
    {
        // The result comes from the local content directories, not from Steam, so it works without
        // initialization.
        return DayZPaths.InstalledWorkshopContentDirectories().Select(entry => entry.WorkshopId).ToList();
    }

    private static void EnsureSteamAppIdFile()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "steam_appid.txt");
        try
        {
            File.WriteAllText(path, DayZAppId.ToString());
        }
        catch
        {
            // Best-effort write.
        }
    }

    public void Dispose()
    {
        if (_ownsInit && SteamClient.IsValid)
        {
            try
            {
                SteamClient.Shutdown();
            }
            catch
            {
                // Best-effort shutdown.
            }
        }

        // Both flags are reset so that a later TryInitialize starts fresh.
        _initialized = false;
        _ownsInit = false;
    }
}
