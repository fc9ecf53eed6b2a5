namespace Launcher.Core.Models;

public sealed record LaunchManifest(
    int Version,
    string Id,
    string ServerId,
    string GameId,
    DateTimeOffset IssuedAt,
    DateTimeOffset ExpiresAt,
    StructuredLaunchFields Fields,
    ManifestSignature Signature);

/// <summary>
/// Reason says why a manifest was rejected and is null when it is valid.
/// </summary>
public sealed record ManifestVerificationResult(bool IsValid, string? Reason = null);

public enum PreflightCheckState
{
    Unknown,
    Ready,
    Blocked
}
