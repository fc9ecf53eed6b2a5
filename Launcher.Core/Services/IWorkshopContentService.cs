/*
 * Every member except GameId is asynchronous and takes a cancellation token. Callers can list the
 * installed mods, hand in a list of required mod references to learn which are missing or to get a
 * plan, ask to subscribe, unsubscribe or delete one mod by its Workshop id, and prepare the
 * required mods.
 */
using Launcher.Core.Models;

namespace Launcher.Core.Services;

/// <summary>
/// Lists, plans, prepares and removes the Workshop mods of one game.
/// </summary>
public interface IWorkshopContentService
{
    string GameId { get; }

    Task<IReadOnlyList<string>> GetInstalledWorkshopIdsAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<WorkshopInstalledMod>> GetInstalledModsAsync(IReadOnlyDictionary<string, string>? nameHints = null, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ModReference>> GetMissingModsAsync(IReadOnlyList<ModReference> required, CancellationToken cancellationToken = default);

    Task<WorkshopModPlan> BuildPlanAsync(IReadOnlyList<ModReference> required, CancellationToken cancellationToken = default);

    Task RequestSubscribeAsync(string workshopId, CancellationToken cancellationToken = default);

    Task<WorkshopCleanupResult> UnsubscribeAsync(string workshopId, CancellationToken cancellationToken = default);

    Task<WorkshopCleanupResult> DeleteInstalledModAsync(string workshopId, bool confirmed, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an async stream of progress records rather than one result, so callers consume it
    /// with await foreach.
    /// </summary>
    IAsyncEnumerable<WorkshopDownloadProgress> EnsureModsAsync(IReadOnlyList<ModReference> required, CancellationToken cancellationToken = default);
}
