/*
 * Immutable positional records for launcher API data: release changelogs, per-platform
 * downloadable artifacts, and launch manifests. A manifest nests connection fields, their mod list
 * and a signature. Records give value equality, but the List members are shared references, so two
 * equal-looking records may still differ after one list changes.
 */
namespace Launcher.Api;

public sealed record LauncherReleaseChangelogDto(
    string Summary,
    List<LauncherReleaseChangelogSectionDto> Sections,
    List<string> UpgradeNotes);

public sealed record LauncherReleaseChangelogSectionDto(
    string Type,
    string Title,
    List<string> Items);

/// <summary>
/// SizeBytes is long, so artifacts beyond int's 2,147,483,647-byte limit still fit.
/// </summary>
public sealed record LauncherArtifactDto(
    string Platform,
    string Url,
    string Sha256,
    long SizeBytes);

/// <summary>
/// IssuedAt and ExpiresAt are only carried here, and nothing in these records checks them.
/// </summary>
public sealed record LaunchManifestDto(
    int Version,
    string Id,
    string ServerId,
    string GameId,
    DateTimeOffset IssuedAt,
    DateTimeOffset ExpiresAt,
    StructuredLaunchFieldsDto Fields,
    ManifestSignatureDto Signature);

public sealed record StructuredLaunchFieldsDto(
    string Address,
    int Port,
    bool PasswordRequired,
    List<ModReferenceDto> Mods,
    string ConnectProfile,
    List<string> ExtraAllowlistedFlags);

/// <summary>
/// A server's mod; Dependencies may be absent and is read as an empty list by the client.
/// </summary>
public sealed record ModReferenceDto(
    string Provider,
    string ExternalId,
    string Name,
    bool Required,
    int LoadOrder,
    List<string>? Dependencies);

public sealed record ManifestSignatureDto(string Algorithm, string KeyId, string Value);
