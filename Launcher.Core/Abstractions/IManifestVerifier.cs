/*
 * Checks a launch manifest and reports whether it is valid, with a reason when not.
 */
using Launcher.Core.Models;

namespace Launcher.Core.Abstractions;

public interface IManifestVerifier
{
    ManifestVerificationResult Verify(LaunchManifest manifest);
}
