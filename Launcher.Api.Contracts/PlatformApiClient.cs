/*
 * Wraps a shared HttpClient in typed calls to the platform's launcher, announcement, release, mod,
 * server, profile and analytics endpoints. Each call builds its URL from the base URL given to the
 * constructor, and most decode responses through the source-generated PlatformApiJsonContext. The
 * constructor replaces the client's User-Agent once, so every later request from that client
 * carries it. Failure handling differs per call. Announcements, profile listing and analytics log
 * errors and swallow them. The release lookup and the mod catalog log errors and rethrow them as
 * ApiRequestException. The refresh, history, intelligence and access calls map chosen status codes
 * to ApiRequestException and let other HTTP errors escape.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Launcher.Core;

namespace Launcher.Api.Contracts;

/// <summary>
/// Callers that depend on this interface rather than the class can be handed another implementation
/// of the same calls.
/// </summary>
public interface IPlatformApiClient
{
    Task<LauncherConfigDto> GetLauncherConfigAsync(string? sha256Override = null, CancellationToken cancellationToken = default);
    Task<List<AnnouncementDto>> GetAnnouncementsAsync(CancellationToken cancellationToken = default);
    Task<LauncherReleaseDto?> GetLatestReleaseAsync(CancellationToken cancellationToken = default);
    Task<List<ModReferenceDto>> GetModReferencesAsync(bool forceRefresh = false, string? searchQuery = null, CancellationToken cancellationToken = default);
    Task<PaginatedServersDto> GetServersAsync(int page, int pageSize, string? searchQuery = null, CancellationToken cancellationToken = default);
    Task<ServerRefreshDto> RefreshServerAsync(Guid id, string connectionReference, CancellationToken cancellationToken = default);
    Task<ServerHistoryDto> GetServerHistoryAsync(Guid id, CancellationToken cancellationToken = default);
    Task<ServerIntelligenceDto> GetServerIntelligenceAsync(Guid id, CancellationToken cancellationToken = default);
    Task<LaunchManifestDto> RequestAccessAsync(long serverPk, long userId, string firstName, string? username, CancellationToken cancellationToken = default);
    Task<ServerDto?> GetServerAsync(long serverPk, CancellationToken cancellationToken = default);
    Task<List<Core.CloudProfile>> GetProfilesAsync(CancellationToken cancellationToken = default);
    Task<Core.CloudProfile> UpsertProfileAsync(Core.CloudProfile profile, CancellationToken cancellationToken = default);
    Task<bool> DeleteProfileAsync(Guid id, CancellationToken cancellationToken = default);
    Task Track(string eventName, string? serverId = null, Dictionary<string, string?>? payload = null, string? appVersion = null);
}

public class PlatformApiClient : IPlatformApiClient
{
    private readonly HttpClient _httpClient;
    private readonly Core.ILauncherSettingsService _settingsService;
    private readonly Core.ILauncherLogService _logService;
    /// <summary>
    /// Each path is appended starting with "/api/", so a base ending in a slash produces a doubled
    /// slash in every URL.
    /// </summary>
    private readonly string _baseUrl;
    /// <summary>
    /// Attached per request, never to the shared defaults, on the announcement, release, mod
    /// catalog and access calls.
    /// </summary>
    private readonly string _initData;

    public PlatformApiClient(
        HttpClient httpClient,
        Core.ILauncherSettingsService settingsService,
        Core.ILauncherLogService logService,
        string baseUrl,
        string initData)
    {
        _httpClient = httpClient;
        _settingsService = settingsService;
        _logService = logService;
        _baseUrl = baseUrl;
        _initData = initData;

        // User-Agent is user-visible in analytics, security logs, and supportable
        // when users know their app version. Keep OS details coarse; SDK exposes
        // process architecture separately and avoids the full RID process form.
        var sdk = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
        var os = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        // The product token carries the launcher version from Core.LauncherVersion. The
        // parenthesised part holds the UI toolkit major version, the runtime description and the
        // OS description.
        var ua = $"PelbeniaLauncher/{Core.LauncherVersion.Version} (Avalonia/11; {sdk}; {os})";
        // Clearing first leaves a single User-Agent, because TryAddWithoutValidation would
        // otherwise append to tokens already present. The client is shared, so this changes the
        // header for every user of that HttpClient instance.
        if (_httpClient.DefaultRequestHeaders.UserAgent.Count > 0)
            _httpClient.DefaultRequestHeaders.UserAgent.Clear();
        // Adding without validation sends the raw string even when the runtime or OS description
        // holds characters the typed UserAgent parser would reject.
        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", ua);
    }

    public async Task<LauncherConfigDto> GetLauncherConfigAsync(
        string? sha256Override = null, CancellationToken cancellationToken = default)
    {
        var requestUri = $"{_baseUrl}/api/launcher/config";

        // GetFromJsonAsync throws HttpRequestException on a non-success status, so only a JSON
        // null body reaches the throw below.
        var response = await _httpClient.GetFromJsonAsync(requestUri, PlatformApiJsonContext.Default.LauncherConfigDto, cancellationToken);
        return response ?? throw new ApiRequestException("Launcher returned an empty config response.");
    }

    public async Task<List<AnnouncementDto>> GetAnnouncementsAsync(CancellationToken cancellationToken = default)
    {
        var requestUri = $"{_baseUrl}/api/platform/announcements";

        try
        {
            // Set on the request itself rather than the shared defaults, so each call sends the
            // header once and no call changes what another sends.
            using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            request.Headers.TryAddWithoutValidation("X-Pelbenia-Init-Data", _initData);
            using var message = await _httpClient.SendAsync(request, cancellationToken);
            message.EnsureSuccessStatusCode();
            var response = await message.Content.ReadFromJsonAsync(PlatformApiJsonContext.Default.ListAnnouncementDto, cancellationToken);
            // A JSON null body becomes an empty list. Any exception, cancellation included, is
            // logged and also yields an empty list, so callers cannot tell a failure from having
            // no announcements.
            return response ?? [];
        }
        catch (Exception ex)
        {
            _logService.LogNetworkFailure(requestUri, ex);
            return [];
        }
    }

    public async Task<LauncherReleaseDto?> GetLatestReleaseAsync(CancellationToken cancellationToken = default)
    {
        var requestUri = $"{_baseUrl}/api/platform/releases/latest";

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            request.Headers.TryAddWithoutValidation("X-Pelbenia-Init-Data", _initData);
            using var response = await _httpClient.SendAsync(request, cancellationToken);
            // The 404 check runs before EnsureSuccessStatusCode, so a missing release comes back
            // as null rather than as an error.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync(PlatformApiJsonContext.Default.LauncherReleaseDto, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException is translated here; JSON errors and cancellation propagate
            // unchanged.
            _logService.LogNetworkFailure(requestUri, ex);
            throw new ApiRequestException(MapHttpFailureMessage(ex), ex);
        }
    }

    public async Task<List<ModReferenceDto>> GetModReferencesAsync(
        bool forceRefresh = false,
        string? searchQuery = null,
        CancellationToken cancellationToken = default)
    {
        // The query is trimmed and then escaped. A null or blank query becomes "q=" with an empty
        // value, and "  a b " becomes "q=a%20b".
        var query = Uri.EscapeDataString((searchQuery ?? string.Empty).Trim());
        // The refresh flag is appended only when true, so the default request carries the q
        // parameter alone.
        var refreshQuery = forceRefresh ? "&refresh=true" : "";
        // The lambda defers deserialization until GetBoundedResponseAsync has buffered the body
        // and checked its size. A null result becomes an empty list.
        return await GetBoundedResponseAsync(
            $"{_baseUrl}/api/mods?q={query}{refreshQuery}",
            body => JsonSerializer.DeserializeAsync(
                body,
                PlatformApiJsonContext.Default.ListModReferenceDto,
                cancellationToken).AsTask(),
            cancellationToken)
            ?? [];
    }

    public async Task<PaginatedServersDto> GetServersAsync(
        int page,
        int pageSize,
        string? searchQuery = null,
        CancellationToken cancellationToken = default)
    {
        var query = Uri.EscapeDataString((searchQuery ?? string.Empty).Trim());
        // page and pageSize are passed through exactly as given, so the server decides what zero
        // or negative values mean.
        var response = await _httpClient.GetFromJsonAsync($"{_baseUrl}/api/servers?page={page}&pageSize={pageSize}&q={query}", PlatformApiJsonContext.Default.PaginatedServersDto, cancellationToken);
        // A null body yields an empty result with Total 0 and no servers or filters, echoing the
        // requested page and size.
        return response ?? new PaginatedServersDto(0, [], [], page, pageSize);
    }

    public async Task<ServerRefreshDto> RefreshServerAsync(
        Guid id,
        string connectionReference,
        CancellationToken cancellationToken = default)
    {
        // Unlike the search queries, the connection reference is escaped without being trimmed
        // first.
        var query = Uri.EscapeDataString(connectionReference);
        using var response = await _httpClient.GetAsync(
            $"{_baseUrl}/api/servers/{id}/refresh?addr={query}",
            cancellationToken);
        // 404 and 429 get their own messages before EnsureSuccessStatusCode. Any other failing
        // status throws HttpRequestException instead of ApiRequestException.
        if (response.StatusCode == HttpStatusCode.NotFound)
            throw new ApiRequestException("Server not found");
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
            throw new ApiRequestException("The server data is still fresh. Try again shortly.");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync(
            PlatformApiJsonContext.Default.ServerRefreshDto,
            cancellationToken)
            ?? throw new ApiRequestException(
                "Server refresh returned an empty response.");
    }

    public async Task<ServerHistoryDto> GetServerHistoryAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync(
            $"{_baseUrl}/api/servers/{id}/history",
            cancellationToken);
        // Only 404 is mapped here; other error statuses surface as HttpRequestException from
        // EnsureSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.NotFound)
            throw new ApiRequestException("Server not found");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync(
            PlatformApiJsonContext.Default.ServerHistoryDto,
            cancellationToken)
            ?? throw new ApiRequestException("Server history was empty.");
    }

    public async Task<ServerIntelligenceDto> GetServerIntelligenceAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync(
            $"{_baseUrl}/api/servers/{id}/intelligence",
            cancellationToken);
        if (response.StatusCode == HttpStatusCode.NotFound)
            throw new ApiRequestException("Server intelligence not found");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync(
            PlatformApiJsonContext.Default.ServerIntelligenceDto,
            cancellationToken)
            ?? throw new ApiRequestException(
                "Server intelligence returned an empty response.");
    }

    public async Task<LaunchManifestDto> RequestAccessAsync(
        long serverPk,
        long userId,
        string firstName,
        string? username,
        CancellationToken cancellationToken = default)
    {
        // The body uses snake_case keys through the anonymous type's property names. A null
        // username is sent as an empty string rather than being left out.
        using var request = new HttpRequestMessage(
            HttpMethod.Post,
            $"{_baseUrl}/api/servers/{serverPk}/access")
        {
            Content = JsonContent.Create(new
            {
                user_id = userId,
                first_name = firstName,
                username = username ?? string.Empty,
            }),
        };
        request.Headers.TryAddWithoutValidation(
            "X-Pelbenia-Init-Data",
            _initData);
        request.Headers.TryAddWithoutValidation(
            "X-Pelbenia-Launcher-Version",
            Core.LauncherVersion.Version);
        // ResponseHeadersRead lets the status checks run before the body is read. The using
        // declaration disposes the response if any of those checks throws.
        using var response = await _httpClient.SendAsync(
            request,
            HttpCompletionOption.ResponseHeadersRead,
            cancellationToken);
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
            throw new ApiRequestException("Access requests are temporarily limited. Try again shortly.");

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync(
                PlatformApiJsonContext.Default.LaunchManifestDto,
                cancellationToken)
            ?? throw new ApiRequestException("Server access returned an empty response.");
    }

    public async Task<ServerDto?> GetServerAsync(long serverPk, CancellationToken cancellationToken = default)
    {
        try
        {
            // The exception filter catches only 404; other statuses and JSON errors propagate to
            // the caller.
            return await _httpClient.GetFromJsonAsync($"{_baseUrl}/api/servers/{serverPk}", PlatformApiJsonContext.Default.ServerDto, cancellationToken);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A missing server is recorded as an app error rather than a network failure.
            _logService.LogAppError($"Server not found: {serverPk}");
            return null;
        }
    }

    // --- Cloud Profiles ---

    public async Task<List<Core.CloudProfile>> GetProfilesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The three profile calls serialize CloudProfile without the generated context, so
            // they use HttpClient's default web JSON options. Every failure here is logged and
            // returns an empty list.
            return await _httpClient.GetFromJsonAsync<List<Core.CloudProfile>>($"{_baseUrl}/api/profiles", cancellationToken) ?? [];
        }
        catch (Exception ex)
        {
            _logService.LogNetworkFailure($"{_baseUrl}/api/profiles", ex);
            return [];
        }
    }

    public async Task<Core.CloudProfile> UpsertProfileAsync(Core.CloudProfile profile, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/api/profiles", profile, cancellationToken);
        response.EnsureSuccessStatusCode();
        // A null JSON body falls back to the profile that was sent.
        return await response.Content.ReadFromJsonAsync<Core.CloudProfile>(cancellationToken) ?? profile;
    }

    public async Task<bool> DeleteProfileAsync(Guid id, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.DeleteAsync($"{_baseUrl}/api/profiles/{id}", cancellationToken);
        // A non-success status returns false instead of throwing, but transport errors still
        // throw.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The response status is not inspected, so the caller gets no signal either way. Exceptions
    /// are logged and not rethrown, and the method takes no CancellationToken.
    /// </summary>
    public async Task Track(string eventName, string? serverId = null, Dictionary<string, string?>? payload = null, string? appVersion = null)
    {
        try
        {
            // A null payload becomes an empty dictionary and a null version becomes the launcher's
            // own, so the body always carries both fields.
            var requestBody = new AnalyticsEventRequestDto(
                eventName,
                serverId,
                payload ?? new Dictionary<string, string?>(),
                appVersion ?? LauncherVersion.Version);

            using var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/api/analytics/events", requestBody, PlatformApiJsonContext.Default.AnalyticsEventRequestDto);
        }
        catch (Exception ex)
        {
            _logService.LogNetworkFailure($"{_baseUrl}/api/analytics/events", ex);
        }
    }

    /// <summary>
    /// Streams a large response body through a byte cap and only then allocates
    /// the typed DTO. This is not SignedRequest.ReadJsonBoundedAsync: Avalonia
    /// endpoints do not use Telegram's initData signature or hash scheme.
    /// </summary>
    private async Task<T?> GetBoundedResponseAsync<T>(
        string requestUri,
        Func<Stream, Task<T?>> deserialize,
        CancellationToken cancellationToken)
    {
        // The cap is applied twice: once to the declared Content-Length and again to the bytes
        // actually read, because the stream can differ from the header.
        const int maxBytes = Core.WireLimits.MaxCatalogBytes;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            request.Headers.TryAddWithoutValidation("X-Pelbenia-Init-Data", _initData);
            using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            // A response without a Content-Length, such as one sent with chunked transfer, is
            // refused outright rather than read.
            var length = response.Content.Headers.ContentLength
                ?? throw new ApiRequestException("Catalog response must declare its content length.");
            // A zero length fails the first test, so an empty body is refused too. With a cap of
            // 1,000, for example, a declared length of 1,001 is rejected here before anything is
            // read.
            if (length <= 0 || length > maxBytes)
                throw new ApiRequestException($"Catalog response exceeds the client limit ({maxBytes} bytes).");
            using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            // The int cast cannot overflow because length has already been checked to be at most
            // maxBytes, which is an int.
            using var buffer = new MemoryStream((int)length);
            var chunk = new byte[8192];
            while (true)
            {
                var read = await source.ReadAsync(chunk, cancellationToken);
                if (read == 0) break;
                // The check runs before each write, so the buffer never holds more than maxBytes
                // even when the server sends more than it declared.
                if (buffer.Position + read > maxBytes)
                    throw new ApiRequestException($"Catalog response exceeds the client limit ({maxBytes} bytes).");
                buffer.Write(chunk, 0, read);
            }

            // This catches both short and long bodies. If the declared length is 100 and 150 bytes
            // arrive under the cap, Position ends at 150 and the mismatch throws here.
            if (buffer.Position != length)
                throw new ApiRequestException("Catalog response length did not match its declaration.");
            // Without the rewind, the deserializer would start at the end of the buffer and find
            // no JSON.
            buffer.Position = 0;
            // The deserializer reads the counted bytes from this buffer, not the consumed response.
            return await deserialize(buffer);
        }
        catch (Exception ex) when (ex is not ApiRequestException)
        {
            // ApiRequestException thrown above skips this filter and keeps its specific message.
            // Everything else, including cancellation and JSON errors, is logged and wrapped.
            _logService.LogNetworkFailure(requestUri, ex);
            throw new ApiRequestException(MapHttpFailureMessage(ex), ex);
        }
    }

    private static string MapHttpFailureMessage(Exception ex)
    {
        if (ex is HttpRequestException httpEx)
        {
            var message = httpEx.Message;
            // This matches only the resolver's message text, so a DNS failure phrased any other
            // way gets the generic communication message.
            if (message.Contains("No such host is known", StringComparison.OrdinalIgnoreCase))
                return "Pelbenia API host could not be resolved. Verify system DNS and try again.";
            return "Failed to communicate with the Pelbenia API. Try again later.";
        }

        return "Pelbenia API request failed. Try again later.";
    }

}
