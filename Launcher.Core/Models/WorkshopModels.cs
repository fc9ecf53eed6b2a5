namespace Launcher.Core.Models;

public enum WorkshopModPlanState
{
    Ready,
    MissingFromDisk,
    NeedsUpdate,
    Blocked
}

/// <summary>
/// SizeOnDiskBytes is what the local folder holds; WorkshopSizeBytes is Steam's size when known.
/// </summary>
public sealed record WorkshopModPlanItem(
    string WorkshopId,
    string Name,
    WorkshopModPlanState State,
    long SizeOnDiskBytes,
    long? WorkshopSizeBytes,
    string? PreviewImageUrl,
    int LoadOrder)
{
    public bool NeedsPreparation => State is WorkshopModPlanState.MissingFromDisk or WorkshopModPlanState.NeedsUpdate;
}

public sealed record WorkshopModPlan(IReadOnlyList<WorkshopModPlanItem> Items, long? AvailableDiskBytes)
{
    public bool NeedsPreparation => Items.Any(item => item.NeedsPreparation);
}

public sealed record WorkshopInstalledMod(
    string WorkshopId,
    string Name,
    string? PreviewImageUrl,
    string Path,
    long SizeBytes,
    DateTimeOffset? LastChangedAt,
    bool IsSubscribed,
    bool IsInstalled);

public sealed record WorkshopCleanupResult(string WorkshopId, bool Unsubscribed, bool Deleted, string Message);

/// <summary>
/// Percent is null when a stage has no measurable progress.
/// </summary>
public sealed record WorkshopDownloadProgress(string WorkshopId, string Stage, double? Percent, string Message);
