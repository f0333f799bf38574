/*
 * Wraps the purchase endpoints of the hosted API for the desktop client: listing, setup data,
 * creation, details, receiving and payment of purchase orders. Each method builds a relative path
 * scoped to the session's branch and sends it through the shared IApiClient with the session's
 * base URL and access token. It then returns the envelope from the response. A response whose
 * Success flag is false becomes a DesktopApiException carrying the server's message, or a fixed
 * fallback text when the server sent none, so callers receive only envelopes marked successful.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopPurchaseService : IPurchaseService
{
    /// <summary>
    /// Shared client that performs every HTTP call; the service keeps no other state, and each
    /// method takes the session it works for as a parameter.
    /// </summary>
    private readonly IApiClient _apiClient;

    public DesktopPurchaseService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<PurchaseListEnvelope> GetPurchasesAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PurchaseListQuery query,
        CancellationToken cancellationToken = default)
    {
        // Paging values are normalised before sending: a page of 0 or -3 becomes 1, a per-page
        // size of 2 becomes 5 and one of 250 becomes 100, so the server gets a page of at least 1
        // and a size between 5 and 100.
        var parameters = new Dictionary<string, string>
        {
            ["branch_id"] = session.Branch.Id.ToString(),
            ["search"] = query.Search,
            ["page"] = Math.Max(1, query.Page).ToString(),
            ["per_page"] = Math.Clamp(query.PerPage, 5, 100).ToString()
        };

        // Each key and value is percent-escaped and the pairs are joined with &; a null search
        // becomes an empty value, so search= is still sent rather than dropped. For example, a
        // search of "a b" goes out as search=a%20b.
        var path = "api/v1/purchases?" + string.Join(
            "&",
            parameters.Select(parameter => Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));

        var response = await _apiClient.ResolveGetAsync<PurchaseListEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        // The server's message is preferred; the fixed text is used only when Message is null.
        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load purchases.");
        }

        return response.Envelope;
    }

    public async Task<PurchaseContextEnvelope> GetContextAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken = default)
    {
        // Setup data is requested for the session's branch only, passed as a query value.
        var path = $"api/v1/purchases/context?branch_id={session.Branch.Id}";
        var response = await _apiClient.ResolveGetAsync<PurchaseContextEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load purchase setup data.");
        }

        return response.Envelope;
    }

    public async Task<PurchaseMutationEnvelope> CreatePurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PurchaseCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        // The branch is always taken from the session, overwriting any BranchId the caller set;
        // the caller's request object is changed as a side effect.
        request.BranchId = session.Branch.Id;

        var response = await _apiClient.PostAsync<PurchaseMutationEnvelope>(
            session.BaseUrl,
            "api/v1/purchases",
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to create purchase order.");
        }

        return response.Envelope;
    }

    public async Task<PurchaseDetailsEnvelope> GetPurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        CancellationToken cancellationToken = default)
    {
        // The purchase id forms the path segment and the session's branch goes in the query
        // string.
        var path = $"api/v1/purchases/{purchaseId}?branch_id={session.Branch.Id}";
        var response = await _apiClient.ResolveGetAsync<PurchaseDetailsEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load purchase order.");
        }

        return response.Envelope;
    }

    public async Task<PurchaseMutationEnvelope> ReceivePurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        CancellationToken cancellationToken = default)
    {
        // Receiving sends only the session's branch id as an anonymous body; the purchase id
        // travels in the path.
        var response = await _apiClient.PostAsync<PurchaseMutationEnvelope>(
            session.BaseUrl,
            $"api/v1/purchases/{purchaseId}/receive",
            new
            {
                branch_id = session.Branch.Id
            },
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to receive purchase order.");
        }

        return response.Envelope;
    }

    public async Task<PurchaseMutationEnvelope> RecordPaymentAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        PurchasePaymentRequest request,
        CancellationToken cancellationToken = default)
    {
        // As with creation, the session branch replaces whatever BranchId the caller put on the
        // payment request.
        request.BranchId = session.Branch.Id;

        var response = await _apiClient.PostAsync<PurchaseMutationEnvelope>(
            session.BaseUrl,
            $"api/v1/purchases/{purchaseId}/payment",
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to record purchase payment.");
        }

        return response.Envelope;
    }
}
