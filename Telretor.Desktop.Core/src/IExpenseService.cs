/*
 * Declares asynchronous expense listing, creation and deletion, each scoped by a DesktopSession
 * and PublicConfigEnvelope; creation and deletion return the same mutation envelope type.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

public interface IExpenseService
{
    Task<ExpenseListEnvelope> GetExpensesAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        ExpenseListQuery query,
        CancellationToken cancellationToken = default);

    Task<ExpenseMutationEnvelope> CreateExpenseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        ExpenseSaveRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletion is keyed by an integer id; branchId is optional and defaults to null, so callers
    /// may leave it out.
    /// </summary>
    Task<ExpenseMutationEnvelope> DeleteExpenseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int expenseId,
        int? branchId = null,
        CancellationToken cancellationToken = default);
}
