using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Http;

/// <summary>
/// Sends JSON requests to the hosted API and reads the response envelope. Endpoints are relative
/// paths such as "api/v1/pos/context" joined to the base URL, or absolute URLs used as given.
/// Every call returns the envelope together with the base URL that answered it.
/// </summary>
public sealed class ApiClient : IApiClient
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _httpClient;

    public ApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Sends a GET to exactly the given base URL and returns the envelope alone.
    /// </summary>
    public async Task<T> GetAsync<T>(
        string baseUrl,
        string endpoint,
        string? accessToken = null,
        CancellationToken cancellationToken = default)
    {
        var (envelope, _) = await SendAsync<T>(HttpMethod.Get, NormalizeBaseUrl(baseUrl), endpoint, null, accessToken, cancellationToken);
        return envelope;
    }

    /// <summary>
    /// Sends a GET and resolves the base URL on the way: a URL typed without a scheme is tried
    /// as https and then http, and a URL typed with an /api or /api/v1 suffix is also tried
    /// without it. The next candidate is tried when a candidate cannot be reached, answers 404
    /// without an envelope, or answers with an HTML page; the first that answers with an envelope
    /// wins and is returned as the base URL.
    /// </summary>
    public async Task<(T Envelope, string BaseUrl)> ResolveGetAsync<T>(
        string baseUrl,
        string endpoint,
        string? accessToken = null,
        CancellationToken cancellationToken = default)
    {
        var candidates = BuildCandidateBaseUrls(baseUrl);
        DesktopApiException? lastFailure = null;
        foreach (var candidate in candidates)
        {
            try
            {
                return await SendAsync<T>(HttpMethod.Get, candidate, endpoint, null, accessToken, cancellationToken);
            }
            catch (DesktopApiException exception) when (IsResolvableFailure(exception))
            {
                lastFailure = exception;
            }
        }

        throw lastFailure ?? new DesktopApiException("No hosted server URL was configured.");
    }

    /// <summary>
    /// Sends the payload as JSON. Other base URL candidates are tried only when a candidate could
    /// not be reached at all, so a request the server received is never sent twice.
    /// </summary>
    public async Task<(T Envelope, string BaseUrl)> PostAsync<T>(
        string baseUrl,
        string endpoint,
        object? payload,
        string? accessToken = null,
        CancellationToken cancellationToken = default)
    {
        var candidates = BuildCandidateBaseUrls(baseUrl);
        DesktopApiException? lastFailure = null;
        foreach (var candidate in candidates)
        {
            try
            {
                return await SendAsync<T>(HttpMethod.Post, candidate, endpoint, payload ?? new { }, accessToken, cancellationToken);
            }
            catch (DesktopApiException exception) when (exception.InnerException is HttpRequestException)
            {
                lastFailure = exception;
            }
        }

        throw lastFailure ?? new DesktopApiException("No hosted server URL was configured.");
    }

    private async Task<(T Envelope, string BaseUrl)> SendAsync<T>(
        HttpMethod method,
        string baseUrl,
        string endpoint,
        object? payload,
        string? accessToken,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(baseUrl) && !IsAbsoluteUrl(endpoint))
        {
            throw new DesktopApiException("No hosted server URL was configured.");
        }

        var url = IsAbsoluteUrl(endpoint)
            ? endpoint.Trim()
            : baseUrl.TrimEnd('/') + "/" + endpoint.Trim().TrimStart('/');

        using var request = new HttpRequestMessage(method, url);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        if (!string.IsNullOrWhiteSpace(accessToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        if (payload is not null)
        {
            request.Content = new StringContent(
                JsonSerializer.Serialize(payload, payload.GetType(), SerializerOptions),
                Encoding.UTF8,
                "application/json");
        }

        HttpResponseMessage response;
        string body;
        try
        {
            response = await _httpClient.SendAsync(request, cancellationToken);
            body = await response.Content.ReadAsStringAsync(cancellationToken);
        }
        catch (HttpRequestException exception)
        {
            throw new DesktopApiException($"Could not reach the hosted server at {baseUrl}: {exception.Message}", exception);
        }
        catch (TaskCanceledException exception) when (!cancellationToken.IsCancellationRequested)
        {
            throw new DesktopApiException($"The request to the hosted server at {baseUrl} timed out.", exception);
        }

        using (response)
        {
            var statusCode = (int)response.StatusCode;
            var trimmedBody = body.TrimStart();
            if (trimmedBody.StartsWith('<'))
            {
                throw new DesktopApiException(
                    $"The hosted server returned an HTML error page (HTTP {statusCode}) instead of an API response.",
                    statusCode);
            }

            JsonDocument? document = null;
            try
            {
                document = trimmedBody.Length == 0 ? null : JsonDocument.Parse(trimmedBody);
            }
            catch (JsonException)
            {
            }

            using (document)
            {
                var isObject = document?.RootElement.ValueKind == JsonValueKind.Object;
                // A failed status still yields its envelope when the body carries one, so the
                // caller can show the server's own message.
                var hasEnvelope = isObject && document!.RootElement.TryGetProperty("success", out _);
                if (response.IsSuccessStatusCode ? isObject : hasEnvelope)
                {
                    T? envelope;
                    try
                    {
                        envelope = document!.RootElement.Deserialize<T>(SerializerOptions);
                    }
                    catch (JsonException exception)
                    {
                        throw new DesktopApiException($"The hosted server returned a response this workstation could not read: {exception.Message}", exception);
                    }

                    if (envelope is not null)
                    {
                        return (envelope, baseUrl.TrimEnd('/'));
                    }
                }

                var message = isObject &&
                              document!.RootElement.TryGetProperty("message", out var messageElement) &&
                              messageElement.ValueKind == JsonValueKind.String &&
                              !string.IsNullOrWhiteSpace(messageElement.GetString())
                    ? messageElement.GetString()!
                    : response.IsSuccessStatusCode
                        ? "The hosted server returned an empty or unreadable response."
                        : $"The hosted server answered HTTP {statusCode} ({response.ReasonPhrase ?? response.StatusCode.ToString()}).";

                throw new DesktopApiException(message, statusCode);
            }
        }
    }

    private static bool IsResolvableFailure(DesktopApiException exception)
    {
        return exception.InnerException is HttpRequestException or TaskCanceledException ||
               exception.StatusCode == (int)HttpStatusCode.NotFound ||
               exception.Message.Contains("HTML error page", StringComparison.Ordinal);
    }

    private static bool IsAbsoluteUrl(string endpoint)
    {
        return endpoint.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
               endpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeBaseUrl(string? baseUrl)
    {
        var trimmed = (baseUrl ?? string.Empty).Trim().TrimEnd('/');
        return trimmed.Length == 0 || IsAbsoluteUrl(trimmed) ? trimmed : "https://" + trimmed;
    }

    /// <summary>
    /// Lists the base URLs to try for a typed server address, most literal first. Example:
    /// "shop.example.com/api/v1" gives https://shop.example.com/api/v1, https://shop.example.com,
    /// http://shop.example.com/api/v1 and http://shop.example.com.
    /// </summary>
    private static List<string> BuildCandidateBaseUrls(string? baseUrl)
    {
        var trimmed = (baseUrl ?? string.Empty).Trim().TrimEnd('/');
        var withSchemes = trimmed.Length == 0 || IsAbsoluteUrl(trimmed)
            ? new[] { trimmed }
            : new[] { "https://" + trimmed, "http://" + trimmed };

        var candidates = new List<string>();
        foreach (var url in withSchemes)
        {
            candidates.Add(url);
            foreach (var suffix in new[] { "/api/v1", "/api" })
            {
                if (url.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    candidates.Add(url[..^suffix.Length]);
                    break;
                }
            }
        }

        return candidates.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }
}
