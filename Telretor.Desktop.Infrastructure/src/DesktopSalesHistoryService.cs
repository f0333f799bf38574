/*
 * Reads and changes completed sales through the hosted API: paged history, single sale details,
 * voiding and recording payments. Every call goes through the shared IApiClient with the session's
 * base URL and access token, and a false Success flag on the returned envelope becomes a
 * DesktopApiException with the server's message or a fixed fallback. The history and detail calls
 * always use the session's branch. Voiding and payment recording let the caller name another
 * branch and fall back to the session branch only when none is given.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopSalesHistoryService : ISalesHistoryService
{
    private readonly IApiClient _apiClient;

    public DesktopSalesHistoryService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<SalesHistoryEnvelope> GetHistoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        SalesHistoryQuery query,
        CancellationToken cancellationToken = default)
    {
        // Date range, status and search are passed through unchanged, and null ones are sent as
        // empty values after escaping. Page is raised to at least 1 and per-page clamped to 5–100,
        // so 0 and 500 become 1 and 100.
        var parameters = new Dictionary<string, string>
        {
            ["branch_id"] = session.Branch.Id.ToString(),
            ["date_from"] = query.DateFrom,
            ["date_to"] = query.DateTo,
            ["status"] = query.Status,
            ["search"] = query.Search,
            ["page"] = Math.Max(1, query.Page).ToString(),
            ["per_page"] = Math.Clamp(query.PerPage, 5, 100).ToString()
        };

        var path = "api/v1/sales/history?" + string.Join(
            "&",
            parameters.Select(parameter => Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));

        var response = await _apiClient.ResolveGetAsync<SalesHistoryEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load sales history.");
        }

        return response.Envelope;
    }

    public async Task<SaleDetailsEnvelope> GetSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        CancellationToken cancellationToken = default)
    {
        // The sale id forms the path segment and the session's branch is passed as a query value.
        var path = $"api/v1/sales/{saleId}?branch_id={session.Branch.Id}";

        var response = await _apiClient.ResolveGetAsync<SaleDetailsEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load the sale.");
        }

        return response.Envelope;
    }

    public async Task<SaleVoidEnvelope> VoidSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        var path = $"api/v1/sales/{saleId}/void";
        // The body's branch is the explicit branchId when one is passed, otherwise the session
        // branch: passing 7 sends branch_id 7 whatever the session holds.
        var response = await _apiClient.PostAsync<SaleVoidEnvelope>(
            session.BaseUrl,
            path,
            new
            {
                branch_id = branchId ?? session.Branch.Id
            },
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to void the sale.");
        }

        return response.Envelope;
    }

    public async Task<SaleDetailsEnvelope> RecordPaymentAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        SalePaymentRequest request,
        CancellationToken cancellationToken = default)
    {
        // ??= keeps a BranchId the caller already set and fills in the session branch only when it
        // is null, unlike the purchase, supplier and transfer calls, which overwrite it.
        request.BranchId ??= session.Branch.Id;

        var path = $"api/v1/sales/{saleId}/payment";
        // The payment call is typed to return SaleDetailsEnvelope, the same shape GetSaleAsync
        // returns, rather than a separate mutation envelope.
        var response = await _apiClient.PostAsync<SaleDetailsEnvelope>(
            session.BaseUrl,
            path,
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to record the sale payment.");
        }

        return response.Envelope;
    }
}
