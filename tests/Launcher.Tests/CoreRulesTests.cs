/*
 * Covers launcher rules that do not depend on a game install: the access policy that gates games
 * on ownership, and the preflight result that can downgrade a lone manifest block. It also covers
 * the Ed25519 launch manifest verifier with its allow-list checks and base64url helpers, and host
 * platform detection. Manifest tests create a fresh key, sign a manifest's canonical JSON with
 * Sign, then change single fields to see which reason the verifier returns, with the verifier's
 * clock pinned to Now.
 */
using System.Runtime.InteropServices;
using Launcher.Core.Models;
using Launcher.Core.Platform;
using Launcher.Core.Security;
using NSec.Cryptography;

namespace Launcher.Tests;

public class CoreRulesTests
{
    [Fact]
    public void AccessPolicy_blocks_unverified_games_with_their_reason()
    {
        // With DayZ ownership unverified the launcher is browse-only, and the DayZ block reason is
        // the ownership message; ARMA3 gets no reason.
        var policy = new LauncherAccessPolicy(DayZOwnershipVerified: false);
        Assert.True(policy.IsBrowseOnly);
        Assert.Equal(LauncherAccessPolicy.OwnershipRequiredMessage, policy.GetAccessBlockReason("dayz"));
        Assert.Null(policy.GetAccessBlockReason("ARMA3"));
        Assert.Equal(LauncherAccessPolicy.OwnershipRequiredMessage, Assert.Throws<InvalidOperationException>(policy.EnsureDayZAccess).Message);
        Assert.Equal(LauncherAccessPolicy.Arma3OwnershipRequiredMessage, LauncherAccessPolicy.BrowseOnlyFor("arma3").GetAccessBlockReason("arma3"));
        // Even the full policy refuses an unknown game such as reforger.
        Assert.False(LauncherAccessPolicy.Full.CanAccessGame("reforger"));
        Assert.False(LauncherAccessPolicy.Full.IsBrowseOnly);
        // Full passes the DayZ check without throwing.
        LauncherAccessPolicy.Full.EnsureDayZAccess();
    }

    private static PreflightCheck Check(string key, PreflightCheckState state) => new(key, key, state, "detail");

    /// <summary>
    /// A plan with one mod missing from disk, so there is something to prepare.
    /// </summary>
    private static readonly WorkshopModPlan MissingModPlan = new(
        [new WorkshopModPlanItem("1559212036", "CF", WorkshopModPlanState.MissingFromDisk, 0, null, null, 0)], null);

    [Fact]
    public void Preflight_turns_a_lone_manifest_block_into_a_warning()
    {
        // A blocked manifest, with every other check ready and a mod plan present, is still
        // launchable. The manifest check is reported as Unknown and the summary is replaced.
        var result = new ServerPreflightResult("s", [Check("manifest", PreflightCheckState.Blocked), Check("mods", PreflightCheckState.Ready)],
            MissingModPlan, false, true, "blocked");
        Assert.True(result.CanPrepareAndLaunch);
        Assert.False(result.IsReady);
        Assert.Equal(PreflightCheckState.Unknown, result.Checks[0].State);
        Assert.Contains("can still prepare the required mods and join", result.Summary);

        // A second blocked check keeps the result blocked and the summary as given.
        var other = new ServerPreflightResult("s", [Check("manifest", PreflightCheckState.Blocked), Check("ownership", PreflightCheckState.Blocked)],
            new([], null), false, true, "owned?");
        Assert.False(other.CanPrepareAndLaunch);
        Assert.Equal("owned?", other.Summary);

        var clean = new ServerPreflightResult("s", [Check("manifest", PreflightCheckState.Ready)], new([], null), true, true, "ok");
        Assert.True(clean.IsReady);
        Assert.Equal("ok", clean.Summary);
    }

    private static readonly DateTimeOffset Now = new(2026, 6, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Signs the canonical JSON while the signature value is still empty, then stores the base64url
    /// signature. Verification succeeds afterwards, so the canonical form does not depend on the
    /// signature value.
    /// </summary>
    private static LaunchManifest Sign(Key key, LaunchManifest manifest)
    {
        var signature = SignatureAlgorithm.Ed25519.Sign(key, System.Text.Encoding.UTF8.GetBytes(LaunchManifestVerifier.BuildCanonicalJson(manifest)));
        return manifest with { Signature = manifest.Signature with { Value = LaunchManifestVerifier.Base64UrlEncode(signature) } };
    }

    /// <summary>
    /// The manifest is valid from one minute before Now to five minutes after.
    /// </summary>
    private static LaunchManifest Manifest(Key key) => Sign(key, new LaunchManifest(1, "m1", "s1", "dayz", Now.AddMinutes(-1), Now.AddMinutes(5),
        new StructuredLaunchFields("play.example.org", 2302, false,
            [new ModReference("steam_workshop", "1559212036", "CF", true, 0, ["1"])], "dayz_standard", ["noPause"]),
        new ManifestSignature("ed25519", "k1", "")));

    [Fact]
    public void Verifier_accepts_a_signed_manifest_and_rejects_changes_expiry_and_unknown_keys()
    {
        using var key = Key.Create(SignatureAlgorithm.Ed25519);
        var publicKey = key.PublicKey.Export(KeyBlobFormat.RawPublicKey);
        var verifier = new LaunchManifestVerifier(publicKey, () => Now);
        var manifest = Manifest(key);

        Assert.Equal(new ManifestVerificationResult(true), verifier.Verify(manifest));
        // Any field change after signing breaks the signature.
        Assert.Equal("Invalid signature", verifier.Verify(manifest with { Fields = manifest.Fields with { Port = 2402 } }).Reason);
        // A clock exactly at the expiry time already counts as expired.
        Assert.Equal("Manifest expired", new LaunchManifestVerifier(publicKey, () => Now.AddMinutes(5)).Verify(manifest).Reason);
        // The manifest's key id k1 must be present in the key map.
        Assert.Equal("Public key not configured", new LaunchManifestVerifier(new Dictionary<string, byte[]> { ["k2"] = publicKey }, () => Now).Verify(manifest).Reason);
        Assert.True(new LaunchManifestVerifier(new Dictionary<string, byte[]> { ["k1"] = publicKey }, () => Now).Verify(manifest).IsValid);
        Assert.True(new LaunchManifestVerifier(clock: () => Now).Verify(manifest with { Signature = manifest.Signature with { Value = "unchecked" } }).IsValid);
    }

    [Fact]
    public void Verifier_enforces_each_allow_list_rule()
    {
        using var key = Key.Create(SignatureAlgorithm.Ed25519);
        var verifier = new LaunchManifestVerifier(key.PublicKey.Export(KeyBlobFormat.RawPublicKey), () => Now);
        var manifest = Manifest(key);
        // Each case changes a field without signing again, yet gets its own reason rather than
        // Invalid signature, so these rules are checked before the signature.
        string? Reason(Func<LaunchManifest, LaunchManifest> change) => verifier.Verify(change(manifest)).Reason;

        Assert.Equal("Unsupported manifest version", Reason(m => m with { Version = 2 }));
        Assert.Equal("Unsupported game id", Reason(m => m with { GameId = "reforger" }));
        Assert.Equal("Malformed endpoint", Reason(m => m with { Fields = m.Fields with { Port = 0 } }));
        // 256 is out of range for an IPv4 octet.
        Assert.Equal("Malformed endpoint", Reason(m => m with { Fields = m.Fields with { Address = "256.1.1.1" } }));
        // A host name may not start with a dash.
        Assert.Equal("Malformed endpoint", Reason(m => m with { Fields = m.Fields with { Address = "-bad.example" } }));
        Assert.Equal("Unsupported connect profile", Reason(m => m with { Fields = m.Fields with { ConnectProfile = "custom" } }));
        // Only listed flags pass, so a mod argument is refused.
        Assert.Equal("Unsupported launch flag", Reason(m => m with { Fields = m.Fields with { ExtraAllowlistedFlags = ["-mod=x"] } }));
        Assert.Equal("Unsupported signature algorithm", Reason(m => m with { Signature = m.Signature with { Algorithm = "rsa" } }));
        // A whitespace-only value counts as missing.
        Assert.Equal("Missing signature", Reason(m => m with { Signature = m.Signature with { Value = " " } }));
        // A plain IPv4 address passes every rule once the manifest is signed again.
        Assert.Null(Reason(m => Sign(key, m with { Fields = m.Fields with { Address = "10.1.2.3" } })));
    }

    [Fact]
    public void Base64Url_round_trips_unpadded_url_safe_text()
    {
        // These bytes encode to text with '-' and '_' and no padding, which checks the URL-safe
        // alphabet.
        byte[] data = [0xfb, 0xff, 0xbf, 0x01];
        Assert.Equal("-_-_AQ", LaunchManifestVerifier.Base64UrlEncode(data));
        Assert.Equal(data, LaunchManifestVerifier.Base64UrlDecode("-_-_AQ"));
        // Five characters cannot form valid base64, so decoding throws.
        Assert.Throws<FormatException>(() => LaunchManifestVerifier.Base64UrlDecode("abcde"));
    }

    [Fact]
    public void HostPlatform_detects_this_machine()
    {
        var platform = LauncherHostPlatform.Current;
        // This assertion requires the suite to run on Linux.
        Assert.True(platform.IsLinux);
        var arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
        Assert.Equal("linux-" + arch, platform.RuntimeIdentifier);
        Assert.Equal("win-arm64", new LauncherHostPlatform(LauncherOperatingSystem.Windows, Architecture.Arm64).ArtifactPlatform);
        // X86 maps to the x64 identifier.
        Assert.Equal("osx-x64", new LauncherHostPlatform(LauncherOperatingSystem.MacOS, Architecture.X86).RuntimeIdentifier);
    }
}
