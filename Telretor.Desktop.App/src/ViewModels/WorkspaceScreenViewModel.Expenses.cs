/*
 * Drives the expense list and the record and delete flows of the workspace screen against either
 * the hosted expense service or the workstation's local store. Loading fetches one page from the
 * server and saves it as the cached snapshot; in local-only mode or when the server is
 * unreachable, that snapshot is shown instead, and both paths reload the local collections so
 * queued changes appear. Saving and deleting run inside RunBusyAsync: offline-first mode queues
 * the change, a connection failure queues it as a fallback, and any other failure is shown as an
 * error. Rows with a negative Id exist only in the local queue and are cancelled through their
 * queue uuid. IsSavingExpense and IsDeletingExpense stop the composer and the confirmation from
 * closing mid-operation.
 */
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// An expense needs a date and an amount above zero.
    /// </summary>
    public bool CanSaveExpense => CanManageExpenses && !IsBusy && !IsSavingExpense
        && ExpenseComposer.Date is not null
        && ExpenseComposer.Amount > 0m;

    /// <summary>
    /// Loads one page of expenses for the chosen date range and caches it as the expense snapshot.
    /// In local-only mode, or when the server cannot be reached, the cached snapshot is shown with
    /// the queued expense changes projected on top.
    /// </summary>
    private async Task LoadExpensesAsync(bool resetPage = true)
    {
        if (resetPage)
        {
            // Paging keeps its position only when the caller asks for it, as after a save or a
            // page change.
            _expenseCurrentPage = 1;
        }

        // The local-only path skips the date-range check below and never calls the server.
        if (ShouldStayLocalOnly)
        {
            // A missing snapshot becomes an empty successful envelope, so the list clears instead
            // of failing.
            LoadExpenseRowsFromEnvelope(await _localDatabaseService.GetExpenseSnapshotAsync(Session, Session.Branch.Id)
                ?? new ExpenseListEnvelope { Success = true });
            await LoadLocalCollectionsAsync();
            RaiseExpenseProperties();
            StatusMessage = "Showing cached and queued expenses from this workstation.";
            return;
        }

        // Either date bound may be left open; when both are set they must be in order.
        if (ExpenseDateFrom is { } from && ExpenseDateTo is { } to && from.Date > to.Date)
        {
            ShowErrorNotification("From date cannot be after To date.", "Invalid date range");
            return;
        }

        try
        {
            IsExpensesLoading = true;
            // Open date bounds are sent as empty strings and set ones as invariant yyyy-MM-dd.
            // Page and page size are clamped to at least 1.
            var envelope = await _expenseService.GetExpensesAsync(Session, Configuration, new ExpenseListQuery
            {
                Search = ExpenseSearchText.Trim(),
                DateFrom = ExpenseDateFrom?.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
                DateTo = ExpenseDateTo?.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
                Page = Math.Max(1, _expenseCurrentPage),
                PerPage = Math.Max(1, _expensePerPage)
            });

            // The server's pagination replaces the requested values; a reply of page 0 for an
            // empty result is stored as page 1.
            _expenseCurrentPage = Math.Max(1, envelope.Pagination.CurrentPage);
            _expensePerPage = Math.Max(1, envelope.Pagination.PerPage);
            LoadExpenseRowsFromEnvelope(envelope);
            // The snapshot is what later local-only or fallback loads show, so it must be saved
            // after each successful load.
            await _localDatabaseService.SaveExpenseSnapshotAsync(Session, envelope);
            await LoadLocalCollectionsAsync();
            SetOperationalConnectivity(true);
            StatusMessage = $"Loaded {envelope.Pagination.TotalRecords:N0} expense(s) from the hosted workspace.";
        }
        catch (Exception exception)
        {
            // Only the connection failures listed in ShouldUseLocalFallback fall back to the
            // snapshot. The finally block still clears the loading flag after this return.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                LoadExpenseRowsFromEnvelope(await _localDatabaseService.GetExpenseSnapshotAsync(Session, Session.Branch.Id)
                    ?? new ExpenseListEnvelope { Success = true });
                await LoadLocalCollectionsAsync();
                StatusMessage = "Hosted expenses are unavailable. Showing cached and queued expenses.";
                return;
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Expenses could not be loaded."), "Expenses unavailable");
        }
        finally
        {
            IsExpensesLoading = false;
        }
    }

    private async Task ChangeExpensePageAsync(int delta)
    {
        // Online, the next page is counted from the last loaded list's pagination; local-only
        // paging uses the tracked page because rows are filtered locally. Example: from page 3 of
        // 3, delta +1 gives 4, which is above ExpenseTotalPages, so nothing happens.
        var nextPage = (ShouldStayLocalOnly ? _expenseCurrentPage : _expenseList.Pagination.CurrentPage) + delta;
        if (nextPage < 1 || nextPage > ExpenseTotalPages)
        {
            return;
        }

        _expenseCurrentPage = nextPage;
        if (ShouldStayLocalOnly)
        {
            RefreshExpenseFilter();
            return;
        }

        // False keeps the page just chosen instead of resetting to 1.
        await LoadExpensesAsync(false);
    }

    private void OpenExpenseComposer()
    {
        // While offline, the composer opens only if this workstation may queue offline work, since
        // a save could neither reach the server nor be queued.
        if (IsOfflineMode && !CanQueueOfflineWork())
        {
            ShowErrorNotification("Recording an expense needs online access or offline sync approval on this workstation.", "Online required");
            return;
        }

        ExpenseComposer.Reset();
        ShowExpenseComposer = true;
        StatusMessage = "Record an expense for " + BranchName + ".";
    }

    private void CloseExpenseComposer()
    {
        // Closing is refused while a save is running, so the composer state stays intact until it
        // finishes.
        if (IsSavingExpense)
        {
            return;
        }

        ShowExpenseComposer = false;
        ExpenseComposer.Reset();
    }

    /// <summary>
    /// Records the expense in the composer. Offline-first mode or a network failure queues it for
    /// sync; otherwise the list is reloaded after the save, because the server does not return the
    /// new row.
    /// </summary>
    private async Task SaveExpenseAsync()
    {
        // This also guarantees a non-null Date for the null-forgiving read below.
        if (!CanSaveExpense)
        {
            return;
        }

        // The request is built once, before the busy section, so the queued fallback uploads
        // exactly what the server call would have sent. Blank reference and description become
        // null.
        var request = new ExpenseSaveRequest
        {
            BranchId = Session.Branch.Id,
            Reference = string.IsNullOrWhiteSpace(ExpenseComposer.Reference) ? null : ExpenseComposer.Reference.Trim(),
            Date = ExpenseComposer.Date!.Value.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            Category = ExpenseComposer.Category.Trim(),
            Description = string.IsNullOrWhiteSpace(ExpenseComposer.Description) ? null : ExpenseComposer.Description.Trim(),
            Amount = ExpenseComposer.Amount
        };

        await RunBusyAsync(async () =>
        {
            IsSavingExpense = true;

            try
            {
                // ShouldSaveMutationOfflineFirst mirrors ShouldStayLocalOnly.
                if (ShouldSaveMutationOfflineFirst())
                {
                    await QueueExpenseLocallyAsync(request);
                    ShowSuccessNotification("Expense saved offline and will upload during sync.", "Expense queued");
                    // Returning here still runs the finally block that clears IsSavingExpense.
                    return;
                }

                var result = await _expenseService.CreateExpenseAsync(Session, Configuration, request);
                ShowExpenseComposer = false;
                ExpenseComposer.Reset();
                SetOperationalConnectivity(true);
                ShowSuccessNotification(result.Message ?? "Expense recorded successfully.", "Expense saved");
                // The server does not return the new row, so the current page is reloaded without
                // resetting to page 1.
                await LoadExpensesAsync(false);
                StatusMessage = "Expense of " + FormatMoney(request.Amount) + " was recorded.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                // A connection failure queues the same request and marks the screen offline.
                await QueueExpenseLocallyAsync(request);
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the expense was saved offline for sync.", "Expense queued");
            }
            catch (Exception ex)
            {
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Expense could not be saved."), "Expense not saved");
            }
            finally
            {
                IsSavingExpense = false;
            }
        });
    }

    private async Task QueueExpenseLocallyAsync(ExpenseSaveRequest request)
    {
        // The queue entry is labelled with the reference or, when there is none, the formatted
        // amount, and gets a placeholder id from NextPendingEntityId.
        await QueueExpenseCreateAsync(request, request.Reference ?? FormatMoney(request.Amount), NextPendingEntityId());
        // Reloading the local collections makes the queued expense appear in the list.
        await LoadLocalCollectionsAsync();
        ShowExpenseComposer = false;
        ExpenseComposer.Reset();
        StatusMessage = "Expense of " + FormatMoney(request.Amount) + " is waiting to sync.";
    }

    private void DeleteExpense(ExpenseRowViewModel? expense)
    {
        if (expense is null)
        {
            return;
        }

        // A negative Id marks a row that exists only in the local queue; without its queue uuid it
        // could not be cancelled, so the confirmation is never opened for it.
        if (expense.Id < 0 && string.IsNullOrWhiteSpace(expense.PendingSyncQueueUuid))
        {
            ShowErrorNotification("This pending expense cannot be cancelled because its local queue reference is missing.", "Delete unavailable");
            return;
        }

        PendingDeleteExpense = expense;
        ShowDeleteExpenseConfirmation = true;
        StatusMessage = "Ready to delete " + expense.Reference + ".";
    }

    private void CancelDeleteExpense()
    {
        if (IsDeletingExpense)
        {
            return;
        }

        ShowDeleteExpenseConfirmation = false;
        // The null-forgiving assignment clears the pending row; ConfirmDeleteExpenseAsync checks
        // for null before using it.
        PendingDeleteExpense = null!;
    }

    /// <summary>
    /// Deletes the expense awaiting confirmation. An expense that exists only in the local queue
    /// has its queued create dropped instead.
    /// </summary>
    private async Task ConfirmDeleteExpenseAsync()
    {
        var expense = PendingDeleteExpense;
        // An Id of 0 is treated as nothing to delete.
        if (expense is null || expense.Id == 0)
        {
            return;
        }

        // The flag is set outside RunBusyAsync and cleared in the outer finally, so it resets even
        // if RunBusyAsync itself throws.
        IsDeletingExpense = true;

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    // A queue-only row is cancelled by removing its queued create, without calling
                    // the server.
                    if (expense.Id < 0)
                    {
                        await _localDatabaseService.DeleteQueuedSyncMutationAsync(expense.PendingSyncQueueUuid!);
                        RemoveExpenseFromLocalState(expense);
                        await LoadLocalCollectionsAsync();
                        CompleteExpenseDelete();
                        ShowSuccessNotification(expense.Reference + " was removed from the offline queue.", "Expense cancelled");
                        return;
                    }

                    // For a server row in local-only mode, a delete is queued and the row is
                    // hidden locally until sync.
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        await QueueExpenseDeleteAsync(expense.Id, expense.Reference);
                        RemoveExpenseFromLocalState(expense);
                        await LoadLocalCollectionsAsync();
                        CompleteExpenseDelete();
                        ShowSuccessNotification(expense.Reference + " deletion was saved offline for sync.", "Expense delete queued");
                        return;
                    }

                    var result = await _expenseService.DeleteExpenseAsync(Session, Configuration, expense.Id, Session.Branch.Id);
                    // A hosted delete only removes the row from local state; the local collections
                    // are not reloaded here.
                    RemoveExpenseFromLocalState(expense);
                    CompleteExpenseDelete();
                    ShowSuccessNotification(result.Message ?? expense.Reference + " was deleted.", "Expense deleted");
                    StatusMessage = expense.Reference + " was deleted from the active workspace.";
                }
                catch (Exception ex) when (ShouldUseQueuedOfflineFallback(ex))
                {
                    // A connection failure becomes a queued delete only when this workstation may
                    // queue offline work; otherwise it reaches the error branch below.
                    await QueueExpenseDeleteAsync(expense.Id, expense.Reference);
                    RemoveExpenseFromLocalState(expense);
                    await LoadLocalCollectionsAsync();
                    CompleteExpenseDelete();
                    // The screen is marked offline only after the delete has been queued and the
                    // row removed.
                    SetOperationalConnectivity(false);
                    ShowSuccessNotification("Network unavailable, so the expense delete was saved offline for sync.", "Expense delete queued");
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Expense could not be deleted."), "Delete failed");
                }
            });
        }
        finally
        {
            IsDeletingExpense = false;
        }
    }

    private void CompleteExpenseDelete()
    {
        // Shared by all three successful delete paths to close the confirmation.
        ShowDeleteExpenseConfirmation = false;
        PendingDeleteExpense = null!;
    }
}
