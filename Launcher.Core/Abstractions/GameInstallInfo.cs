/*
 * Holds an install folder, executable path and optional launch prefix arguments.
 */
using System.Collections.Generic;
using Launcher.Core.Models;

namespace Launcher.Core.Abstractions;

public sealed record GameInstallInfo(
    string InstallPath,
    string ExecutablePath,
    IReadOnlyList<string>? LaunchPrefixArguments = null);
