/*
 * Lists payments for the session's branch and records customer receipts and supplier payments
 * through the API client. Each call throws DesktopApiException with the server's message when the
 * envelope reports failure. The two recording calls share one request type and differ only in the
 * endpoint path.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopPaymentService(IApiClient apiClient) : IPaymentService {
    public async Task<PaymentListEnvelope> GetPaymentsAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PaymentListQuery query,
        CancellationToken cancellationToken = default) {
        // Page is raised to at least 1 and per_page is clamped to 5 through 100. For example, page
        // -3 becomes 1 and per_page 250 becomes 100.
        var values = new Dictionary<string, string> {
            ["branch_id"] = session.Branch.Id.ToString(),
            ["search"] = query.Search,
            ["page"] = Math.Max(1, query.Page).ToString(),
            ["per_page"] = Math.Clamp(query.PerPage, 5, 100).ToString()
        };
        // Key and value are escaped, and a null search is sent as "search=".
        var path = "api/v1/payments?" + string.Join("&", values.Select(parameter =>
            Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));
        var (envelope, _) = await apiClient.ResolveGetAsync<PaymentListEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success) {
            throw new DesktopApiException(envelope.Message ?? "Failed to load payments.");
        }
        return envelope;
    }

    public async Task<PaymentMutationEnvelope> ReceiveCustomerPaymentAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PaymentSaveRequest request,
        CancellationToken cancellationToken = default) {
        // Any branch already on the request is replaced by the session's branch.
        request.BranchId = session.Branch.Id;
        var (envelope, _) = await apiClient.PostAsync<PaymentMutationEnvelope>(
            session.BaseUrl,
            "api/v1/payments/receive",
            request,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success) {
            throw new DesktopApiException(envelope.Message ?? "Failed to record customer payment.");
        }
        return envelope;
    }

    public async Task<PaymentMutationEnvelope> PaySupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PaymentSaveRequest request,
        CancellationToken cancellationToken = default) {
        // The session's branch overwrites the request's branch, as it does for customer receipts.
        request.BranchId = session.Branch.Id;
        var (envelope, _) = await apiClient.PostAsync<PaymentMutationEnvelope>(
            session.BaseUrl,
            "api/v1/payments/pay",
            request,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success) {
            throw new DesktopApiException(envelope.Message ?? "Failed to record supplier payment.");
        }
        return envelope;
    }
}
