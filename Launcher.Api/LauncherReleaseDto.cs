/*
 * Immutable record describing one launcher release, with its changelog, artifact list and manifest
 * signature.
 */
namespace Launcher.Api;

public sealed record LauncherReleaseDto(
    string Version,
    string Channel,
    DateTimeOffset PublishedAt,
    string Notes,
    LauncherReleaseChangelogDto Changelog,
    List<LauncherArtifactDto> Artifacts,
    ManifestSignatureDto Signature);
