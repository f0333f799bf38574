namespace Telretor.Desktop.Core.Services;

/// <summary>
/// JSON client for the hosted API. Paths are relative ("api/v1/..."). The Resolve and Post calls
/// also return the base URL that actually answered, so callers can store it.
/// </summary>
public interface IApiClient
{
    Task<T> GetAsync<T>(
        string baseUrl,
        string path,
        string? accessToken = null,
        CancellationToken cancellationToken = default);

    Task<(T Envelope, string BaseUrl)> ResolveGetAsync<T>(
        string serverUrl,
        string path,
        string? accessToken = null,
        CancellationToken cancellationToken = default);

    Task<(T Envelope, string BaseUrl)> PostAsync<T>(
        string serverUrl,
        string path,
        object? payload,
        string? accessToken = null,
        CancellationToken cancellationToken = default);
}
