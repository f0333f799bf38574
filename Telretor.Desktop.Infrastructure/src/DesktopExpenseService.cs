/*
 * Lists, records and deletes expenses for the session's branch through the API client. Each call
 * throws DesktopApiException with the server's message when the envelope reports failure. The list
 * call builds an escaped query string from the filter and clamps the paging values.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopExpenseService(IApiClient apiClient) : IExpenseService {
    public async Task<ExpenseListEnvelope> GetExpensesAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        ExpenseListQuery query,
        CancellationToken cancellationToken = default) {
        // Page is raised to at least 1 and per_page is clamped to 5 through 100. For example, page
        // 0 becomes 1, per_page 500 becomes 100 and per_page 2 becomes 5.
        var values = new Dictionary<string, string> {
            ["branch_id"] = session.Branch.Id.ToString(),
            ["search"] = query.Search,
            ["date_from"] = query.DateFrom,
            ["date_to"] = query.DateTo,
            ["page"] = Math.Max(1, query.Page).ToString(),
            ["per_page"] = Math.Clamp(query.PerPage, 5, 100).ToString()
        };
        // Every key and value is escaped. A null search or date is still sent, as an empty value
        // such as "search=".
        var path = "api/v1/expenses?" + string.Join("&", values.Select(parameter =>
            Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));
        var (envelope, _) = await apiClient.ResolveGetAsync<ExpenseListEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success) {
            throw new DesktopApiException(envelope.Message ?? "Failed to load expenses.");
        }
        return envelope;
    }

    public async Task<ExpenseMutationEnvelope> CreateExpenseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        ExpenseSaveRequest request,
        CancellationToken cancellationToken = default) {
        // The session's branch always overwrites any branch already set on the request.
        request.BranchId = session.Branch.Id;
        var (envelope, _) = await apiClient.PostAsync<ExpenseMutationEnvelope>(
            session.BaseUrl,
            "api/v1/expenses",
            request,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success) {
            throw new DesktopApiException(envelope.Message ?? "Failed to record expense.");
        }
        return envelope;
    }

    public async Task<ExpenseMutationEnvelope> DeleteExpenseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int expenseId,
        int? branchId = null,
        CancellationToken cancellationToken = default) {
        // Uses the given branch when there is one, otherwise the session's branch, and sends it as
        // a snake_case body field.
        var request = new { branch_id = branchId ?? session.Branch.Id };
        var (envelope, _) = await apiClient.PostAsync<ExpenseMutationEnvelope>(
            session.BaseUrl,
            $"api/v1/expenses/{expenseId}/delete",
            request,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success) {
            throw new DesktopApiException(envelope.Message ?? "Failed to delete expense.");
        }
        return envelope;
    }
}
