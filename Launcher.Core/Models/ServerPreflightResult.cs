/*
 * Holds a server's pre-join check results and softens them when the only blocked check has the key
 * "manifest": that check is downgraded to Unknown, launching stays allowed and the summary is
 * rewritten.
 */
namespace Launcher.Core.Models;

public sealed record PreflightCheck(string Key, string Label, PreflightCheckState State, string Detail);

public sealed record ServerPreflightResult
{
    public ServerPreflightResult(
        string serverId,
        IReadOnlyList<PreflightCheck> checks,
        WorkshopModPlan workshopPlan,
        bool canPrepareAndLaunch,
        bool isReady,
        string summary)
    {
        ServerId = serverId;
        WorkshopPlan = workshopPlan;

        // Matches the "manifest" key exactly, so only that key counts as a verification blocker.
        var hasVerificationBlocker = checks.Any(check => check.Key == "manifest" && check.State == PreflightCheckState.Blocked);
        var hasOtherBlocker = checks.Any(check => check.State == PreflightCheckState.Blocked && check.Key != "manifest");

        // Only blocked manifest checks are replaced, keeping their key and label; other checks
        // pass through, and with no such blocker the caller's list is kept as is.
        IReadOnlyList<PreflightCheck> adjustedChecks = hasVerificationBlocker
            ? checks.Select(check => check.Key == "manifest" && check.State == PreflightCheckState.Blocked
                ? check with
                {
                    State = PreflightCheckState.Unknown,
                    Detail = "DZC could not verify this server's signed join data. The server details may be stale, changed, or misconfigured. You can still join."
                }
                : check).ToList()
            : checks;

        Checks = adjustedChecks;
        // For example, caller false plus a blocked manifest and no other blocked check gives true.
        CanPrepareAndLaunch = canPrepareAndLaunch || (hasVerificationBlocker && !hasOtherBlocker);
        // A blocked manifest check clears IsReady even when launching stays allowed.
        IsReady = isReady && !hasVerificationBlocker;

        // Without another blocker, the wording depends on whether the workshop plan needs
        // preparation.
        Summary = hasVerificationBlocker && !hasOtherBlocker
            ? workshopPlan.NeedsPreparation
                ? "Server join data could not be verified. DZC can still prepare the required mods and join; server details may be stale or incorrect."
                : "Server join data could not be verified. You can still join; server details may be stale or incorrect."
            : summary;
    }

    public string ServerId { get; }

    public IReadOnlyList<PreflightCheck> Checks { get; }

    public WorkshopModPlan WorkshopPlan { get; }

    public bool CanPrepareAndLaunch { get; }

    public bool IsReady { get; }

    public string Summary { get; }
}
