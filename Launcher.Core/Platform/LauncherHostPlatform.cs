/*
 * Works out which operating system and process architecture the launcher runs on and maps the pair
 * to a .NET runtime identifier string. Detection happens once, when Current is initialised. It
 * throws PlatformNotSupportedException on anything other than Windows, Linux or macOS.
 */
using System.Runtime.InteropServices;

namespace Launcher.Core.Platform;

public sealed record LauncherHostPlatform(
    LauncherOperatingSystem OperatingSystem,
    Architecture Architecture)
{
    /// <summary>
    /// If Detect throws here, the failure surfaces on first use of the type, wrapped in
    /// TypeInitializationException.
    /// </summary>
    public static LauncherHostPlatform Current { get; } = Detect();

    public bool IsWindows => OperatingSystem == LauncherOperatingSystem.Windows;

    public bool IsLinux => OperatingSystem == LauncherOperatingSystem.Linux;

    public bool IsMacOS => OperatingSystem == LauncherOperatingSystem.MacOS;

    /// <summary>
    /// Only Arm64 gets an arm64 suffix; every other architecture, X86 included, yields x64. For
    /// example, Linux on X86 gives linux-x64.
    /// </summary>
    public string RuntimeIdentifier => OperatingSystem switch
    {
        LauncherOperatingSystem.Windows => Architecture == Architecture.Arm64 ? "win-arm64" : "win-x64",
        LauncherOperatingSystem.Linux => Architecture == Architecture.Arm64 ? "linux-arm64" : "linux-x64",
        LauncherOperatingSystem.MacOS => Architecture == Architecture.Arm64 ? "osx-arm64" : "osx-x64",
        _ => throw new PlatformNotSupportedException()
    };

    /// <summary>
    /// Returns exactly the RuntimeIdentifier string under a second name.
    /// </summary>
    public string ArtifactPlatform => RuntimeIdentifier;

    public static LauncherHostPlatform Detect()
    {
        // The checks run in order Windows, Linux, macOS, and the first match wins.
        var operatingSystem = System.OperatingSystem.IsWindows()
            ? LauncherOperatingSystem.Windows
            : System.OperatingSystem.IsLinux()
                ? LauncherOperatingSystem.Linux
                : System.OperatingSystem.IsMacOS()
                    ? LauncherOperatingSystem.MacOS
                    : throw new PlatformNotSupportedException(
                        $"TALDANO Launcher does not support {RuntimeInformation.OSDescription}.");

        return new(operatingSystem, RuntimeInformation.ProcessArchitecture);
    }
}
