/*
 * Checks a launch manifest against fixed allowlists, endpoint syntax and expiry, and can then
 * verify its Ed25519 signature over a canonical JSON rendering. Verify runs the checks in sequence
 * and returns the first failure reason. Only when signatures are required does it resolve a public
 * key and call VerifySignature. VerifySignature rebuilds the canonical JSON through
 * BuildCanonicalJson unless the caller passes one, and decodes the base64url signature. Keys come
 * either from a single raw 32-byte key or from a dictionary indexed by key id.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Launcher.Core.Abstractions;
using Launcher.Core.Models;
using NSec.Cryptography;

namespace Launcher.Core.Security;

public sealed class LaunchManifestVerifier : IManifestVerifier
{
    private readonly byte[] _publicKeyRaw32;
    /// <summary>
    /// Looked up by Signature.KeyId. An entry not exactly 32 bytes long is ignored.
    /// </summary>
    private readonly IReadOnlyDictionary<string, byte[]> _trustedPublicKeysRaw32;
    private readonly Func<DateTimeOffset> _clock;
    /// <summary>
    /// When false, Verify accepts any non-blank signature value without checking it
    /// cryptographically.
    /// </summary>
    private readonly bool _requireCryptographicSignature;

    public LaunchManifestVerifier(byte[] publicKeyRaw32 = null, Func<DateTimeOffset> clock = null, bool requireCryptographicSignature = false)
    {
        _publicKeyRaw32 = publicKeyRaw32;
        _trustedPublicKeysRaw32 = null;
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        // A 32-byte key switches checking on even when the flag is false. If the flag is true and
        // the key is null or the wrong length, Verify fails with "Public key not configured".
        _requireCryptographicSignature = requireCryptographicSignature || (publicKeyRaw32 is not null && publicKeyRaw32.Length == 32);
    }

    /// <summary>
    /// Unlike the single-key constructor, this one requires signatures by default.
    /// </summary>
    public LaunchManifestVerifier(IReadOnlyDictionary<string, byte[]> trustedPublicKeysRaw32, Func<DateTimeOffset> clock = null, bool requireCryptographicSignature = true)
    {
        _publicKeyRaw32 = null;
        _trustedPublicKeysRaw32 = trustedPublicKeysRaw32;
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        _requireCryptographicSignature = requireCryptographicSignature;
    }

    public ManifestVerificationResult Verify(LaunchManifest manifest)
    {
        if (manifest.Version != 1)
        {
            return new ManifestVerificationResult(false, "Unsupported manifest version");
        }

        if (manifest.GameId is not ("dayz" or "arma3"))
        {
            return new ManifestVerificationResult(false, "Unsupported game id");
        }

        if (!IsValidEndpoint(manifest.Fields.Address, manifest.Fields.Port))
        {
            return new ManifestVerificationResult(false, "Malformed endpoint");
        }

        if (manifest.Fields.ConnectProfile is not ("dayz_standard" or "arma3_standard"))
        {
            return new ManifestVerificationResult(false, "Unsupported connect profile");
        }

        // Every flag must be in the allowlist; an empty list passes.
        foreach (var flag in manifest.Fields.ExtraAllowlistedFlags)
        {
            if (flag is not ("noPause" or "skipIntro"))
            {
                return new ManifestVerificationResult(false, "Unsupported launch flag");
            }
        }

        if (manifest.Fields.Address.IndexOfAny(new[] { ' ', '"', ';', '|', '&' }) >= 0)
        {
            return new ManifestVerificationResult(false, "Invalid address characters");
        }

        // A manifest whose expiry equals the clock's current value already counts as expired.
        if (manifest.ExpiresAt <= _clock())
        {
            return new ManifestVerificationResult(false, "Manifest expired");
        }

        if (manifest.Signature.Algorithm != "ed25519")
        {
            return new ManifestVerificationResult(false, "Unsupported signature algorithm");
        }

        if (string.IsNullOrWhiteSpace(manifest.Signature.Value))
        {
            return new ManifestVerificationResult(false, "Missing signature");
        }

        if (_requireCryptographicSignature)
        {
            // Checked separately so that a missing key and a bad signature give different reasons,
            // even though VerifySignature resolves the key again.
            if (!TryResolvePublicKey(manifest.Signature.KeyId, out _))
            {
                return new ManifestVerificationResult(false, "Public key not configured");
            }

            if (!VerifySignature(manifest))
            {
                return new ManifestVerificationResult(false, "Invalid signature");
            }
        }

        return new ManifestVerificationResult(true);
    }

    /// <summary>
    /// A supplied canonicalJson is signed-over text used as is. Any exception, such as malformed
    /// base64 or a failed key import, makes the result false.
    /// </summary>
    public bool VerifySignature(LaunchManifest manifest, string canonicalJson = null)
    {
        if (!TryResolvePublicKey(manifest.Signature.KeyId, out var publicKeyRaw32))
        {
            return false;
        }

        try
        {
            var algorithm = SignatureAlgorithm.Ed25519;
            var publicKey = PublicKey.Import(algorithm, publicKeyRaw32, KeyBlobFormat.RawPublicKey);
            var payload = System.Text.Encoding.UTF8.GetBytes(canonicalJson ?? BuildCanonicalJson(manifest));
            var signature = Base64UrlDecode(manifest.Signature.Value);
            return algorithm.Verify(publicKey, payload, signature);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Dictionary entries take precedence. A key id missing from the dictionary, or mapped to a
    /// wrong-length key, falls back to the single key if that is 32 bytes.
    /// </summary>
    private bool TryResolvePublicKey(string keyId, out byte[] publicKeyRaw32)
    {
        if (_trustedPublicKeysRaw32 is not null
            && _trustedPublicKeysRaw32.TryGetValue(keyId, out publicKeyRaw32)
            && publicKeyRaw32.Length == 32)
        {
            return true;
        }

        if (_publicKeyRaw32 is { Length: 32 })
        {
            publicKeyRaw32 = _publicKeyRaw32;
            return true;
        }

        // An empty array rather than null is returned, so the out value is never null.
        publicKeyRaw32 = [];
        return false;
    }

    /// <summary>
    /// Property names, their order and the formatting must match what the signer produced byte for
    /// byte, or verification fails. Timestamps are converted to UTC and truncated to milliseconds.
    /// For example, 12:00:00.5 at +02:00 is written with time 10:00:00.500 and a trailing Z.
    /// </summary>
    public static string BuildCanonicalJson(LaunchManifest manifest)
    {
        var buffer = new System.Buffers.ArrayBufferWriter<byte>();
        // Disposing the writer at the end of this block flushes it, so the buffer is read only
        // once it holds the complete JSON.
        using (var writer = new Utf8JsonWriter(buffer))
        {
            writer.WriteStartObject();
            writer.WriteNumber("version", manifest.Version);
            writer.WriteString("id", manifest.Id);
            writer.WriteString("serverId", manifest.ServerId);
            writer.WriteString("gameId", manifest.GameId);
            writer.WriteString("issuedAt", manifest.IssuedAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteString("expiresAt", manifest.ExpiresAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteStartObject("fields");
            writer.WriteString("address", manifest.Fields.Address);
            writer.WriteNumber("port", manifest.Fields.Port);
            writer.WriteBoolean("passwordRequired", manifest.Fields.PasswordRequired);
            writer.WriteStartArray("mods");
            // Mods and dependencies are written in list order; loadOrder is emitted as a value,
            // not used for sorting.
            foreach (var mod in manifest.Fields.Mods)
            {
                writer.WriteStartObject();
                writer.WriteString("provider", mod.Provider);
                writer.WriteString("externalId", mod.ExternalId);
                writer.WriteString("name", mod.Name);
                writer.WriteBoolean("required", mod.Required);
                writer.WriteNumber("loadOrder", mod.LoadOrder);
                writer.WriteStartArray("dependencies");
                foreach (var dependency in mod.Dependencies)
                {
                    writer.WriteStringValue(dependency);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteString("connectProfile", manifest.Fields.ConnectProfile);
            writer.WriteStartArray("extraAllowlistedFlags");
            foreach (var flag in manifest.Fields.ExtraAllowlistedFlags)
            {
                writer.WriteStringValue(flag);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        return System.Text.Encoding.UTF8.GetString(buffer.WrittenSpan);
    }

    private static bool IsValidEndpoint(string host, int port)
    {
        if (port is < 1 or > 65535)
        {
            return false;
        }

        // Hosts must be non-blank and at most 255 characters.
        if (string.IsNullOrWhiteSpace(host) || host.Length > 255)
        {
            return false;
        }

        if (host.Contains('/', StringComparison.Ordinal)
            || host.Contains('\\', StringComparison.Ordinal)
            || host.Contains(' ', StringComparison.Ordinal))
        {
            return false;
        }

        if (Regex.IsMatch(host, "^\\d{1,3}(\\.\\d{1,3}){3}$"))
        {
            return host.Split('.').All(part => int.TryParse(part, out var octet) && octet is >= 0 and <= 255);
        }

        // Each label is 1–63 letters, digits or hyphens, neither starting nor ending with a
        // hyphen. The lookahead caps the whole name at 253 characters, and a trailing dot fails.
        // For example, 1.2.3 has only three groups and passes here as a hostname.
        return Regex.IsMatch(host, "^(?=.{1,253}$)([a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)(\\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$");
    }

    public static byte[] Base64UrlDecode(string input)
    {
        // Maps base64url back to standard base64 and restores the padding. For example, "YQ"
        // (length 2) becomes "YQ==". A length with remainder 1 stays unpadded, so FromBase64String
        // throws, and VerifySignature catches that as false.
        var normalized = input.Replace('-', '+').Replace('_', '/');
        normalized = (normalized.Length % 4) switch
        {
            2 => normalized + "==",
            3 => normalized + "=",
            _ => normalized,
        };

        return Convert.FromBase64String(normalized);
    }

    public static string Base64UrlEncode(byte[] data)
    {
        // The inverse of Base64UrlDecode: it drops trailing "=" and swaps "+" for "-" and "/" for
        // "_".
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
