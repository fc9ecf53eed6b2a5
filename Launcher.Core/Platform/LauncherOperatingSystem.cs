/*
 * Names the three operating systems the launcher tells apart.
 */
namespace Launcher.Core.Platform;

public enum LauncherOperatingSystem
{
    Windows,
    Linux,
    MacOS
}
