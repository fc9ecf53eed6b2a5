/*
 * Three states: unknown, up to date, or an update required.
 */
namespace Launcher.GameAdapters.DayZ;

public enum DayZUpdateState
{
    Unknown,
    UpToDate,
    UpdateRequired
}
