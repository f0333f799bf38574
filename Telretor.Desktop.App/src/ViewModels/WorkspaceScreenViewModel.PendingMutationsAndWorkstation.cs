using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Products keep no uuid map, so this method only reshapes Products, and it ends by raising
    /// dashboard properties rather than refreshing a filter.
    /// </summary>
    private void ApplyPendingProductMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        // Sorting by CreatedAt lets later rows build on earlier ones: a create followed by a
        // delete for the same product adds the row and then removes it, leaving nothing visible.
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            // The try wraps one record at a time, so a payload that fails to deserialize or a
            // helper that throws skips only that record and the loop goes on with the next one.
            try
            {
                switch (mutation.Operation)
                {
                    case "catalog.product.create":
                        {
                            var create = JsonSerializer.Deserialize<QueuedProductCreateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (create is null)
                            {
                                break;
                            }

                            // Example: LocalProductId 0 or 12 is replaced by
                            // StablePendingEntityId(uuid, -300_000), while -12 is used as is, so a
                            // replayed create lands on the same id as the row it produced earlier
                            // and AddOrUpdateProduct updates it instead of adding a duplicate.
                            var localId = create.LocalProductId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -300_000)
                                : create.LocalProductId;
                            AddOrUpdateProduct(CreatePendingProductChoice(
                                create.Request,
                                mutation.EntityUuid,
                                localId));
                            break;
                        }
                    case "catalog.product.update":
                        {
                            var update = JsonSerializer.Deserialize<QueuedProductUpdateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (update is null)
                            {
                                break;
                            }

                            // The preview is built from the queued ProductId, the request and the
                            // entity uuid alone, without first looking the product up, so an
                            // update is applied even when no matching product is in Products.
                            var preview = CreateProductUpdatePreview(
                                update.ProductId,
                                update.Request,
                                mutation.EntityUuid);
                            AddOrUpdateProduct(preview);
                            break;
                        }
                    case "catalog.product.delete":
                        {
                            var delete = JsonSerializer.Deserialize<QueuedProductDeleteMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (delete is null)
                            {
                                break;
                            }

                            // A delete for a product that is not loaded does nothing; a delete is
                            // only applied to a row that an earlier sync or an earlier queued
                            // create has put in Products.
                            var existing = Products.FirstOrDefault(entry => entry.ProductId == delete.ProductId);
                            if (existing is not null)
                            {
                                RemoveProductFromLocalState(existing);
                            }
                            break;
                        }
                }
            }
            catch
            {
                // Ignore malformed queued records so the rest of the visible state still loads.
            }
        }

        // Raised once after the whole batch instead of once for each record, because product
        // changes feed the dashboard figures.
        RaiseDashboardProperties();
    }

    /// <summary>
    /// Customers keep no uuid map. Creates go through AddOrUpdatePendingCustomer, and an update or
    /// delete needs the customer to be in Customers already, otherwise the record is ignored.
    /// </summary>
    private void ApplyPendingCustomerMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            try
            {
                switch (mutation.Operation)
                {
                    case "customer.create":
                        {
                            var create = JsonSerializer.Deserialize<QueuedCustomerCreateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (create is null)
                            {
                                break;
                            }

                            // The same id rule as products, in the -400_000 band: a non-negative
                            // LocalCustomerId becomes a stable id from the uuid, and a negative
                            // one is kept.
                            var localId = create.LocalCustomerId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -400_000)
                                : create.LocalCustomerId;
                            AddOrUpdatePendingCustomer(create.Request, mutation.EntityUuid, localId);
                            break;
                        }
                    case "customer.update":
                        {
                            var customerUpdate = JsonSerializer.Deserialize<QueuedCustomerUpdateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (customerUpdate is null)
                            {
                                break;
                            }

                            // The preview is built from the existing row, so the fields that the
                            // queued request does not change can be taken from what is shown now.
                            var existing = Customers.FirstOrDefault(customer => customer.Id == customerUpdate.CustomerId);
                            if (existing is null)
                            {
                                break;
                            }

                            AddOrUpdateCustomer(
                                CreateCustomerUpdatePreview(existing, customerUpdate.Request));
                            break;
                        }
                    case "customer.delete":
                        {
                            var customerDelete = JsonSerializer.Deserialize<QueuedCustomerDeleteMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (customerDelete is null)
                            {
                                break;
                            }

                            var existing = Customers.FirstOrDefault(entry => entry.Id == customerDelete.CustomerId);
                            if (existing is null)
                            {
                                break;
                            }

                            // Customers are removed here directly rather than through a helper, so
                            // selection is fixed by hand: if the removed customer was selected,
                            // the first remaining one is selected, or null when the list is now
                            // empty.
                            Customers.Remove(existing);
                            if (SelectedCustomer?.Id == existing.Id)
                            {
                                SelectedCustomer = Customers.FirstOrDefault();
                            }
                            break;
                        }
                }
            }
            catch
            {
                // Ignore malformed queue rows so the visible cache can still load.
            }
        }

        // Runs after all records so the filtered view reflects the final collection once.
        RefreshCustomerFilter();
    }

    /// <summary>
    /// Cleared at the start so _pendingSupplierQueueUuids reflects only the queue passed in; ids
    /// from records that have since synced drop out.
    /// </summary>
    private void ApplyPendingSupplierMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        _pendingSupplierQueueUuids.Clear();
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            try
            {
                switch (mutation.Operation)
                {
                    case "supplier.create":
                        {
                            var create = JsonSerializer.Deserialize<QueuedSupplierCreateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (create is null)
                            {
                                break;
                            }

                            var localId = create.LocalSupplierId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -500_000)
                                : create.LocalSupplierId;
                            // The map entry is written before the row is added, keyed by the same
                            // localId the row gets.
                            _pendingSupplierQueueUuids[localId] = mutation.EntityUuid;
                            AddOrUpdateSupplier(CreatePendingSupplierRow(
                                create.Request,
                                mutation.EntityUuid,
                                localId));
                            break;
                        }
                    case "supplier.update":
                        {
                            var update = JsonSerializer.Deserialize<QueuedSupplierUpdateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (update is null)
                            {
                                break;
                            }

                            // The uuid is recorded even when the supplier is not in SupplierRows,
                            // so the map can hold ids with no visible row.
                            _pendingSupplierQueueUuids[update.SupplierId] = mutation.EntityUuid;
                            var existing = SupplierRows.FirstOrDefault(supplier => supplier.Id == update.SupplierId);
                            if (existing is null)
                            {
                                break;
                            }

                            AddOrUpdateSupplier(CreateSupplierUpdatePreview(
                                existing,
                                update.Request,
                                mutation.EntityUuid));
                            break;
                        }
                    case "supplier.delete":
                        {
                            var delete = JsonSerializer.Deserialize<QueuedSupplierDeleteMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (delete is null)
                            {
                                break;
                            }

                            var existing = SupplierRows.FirstOrDefault(entry => entry.Id == delete.SupplierId);
                            if (existing is not null)
                            {
                                RemoveSupplierFromLocalState(existing);
                            }
                            // The map entry is removed whether or not a row was found, so a queued
                            // delete leaves no pending uuid for that supplier id.
                            _pendingSupplierQueueUuids.Remove(delete.SupplierId);
                            break;
                        }
                }
            }
            catch
            {
                // Ignore malformed queue rows so the visible cache can still load.
            }
        }

        RefreshSupplierFilter();
        // Runs after the filter refresh so the purchase side is fed from the final SupplierRows.
        SyncPurchaseSuppliersFromSupplierRows();
    }

    /// <summary>
    /// Purchases handle create, receive and payment, and any other operation falls through the
    /// switch unchanged. Map entries are keyed by purchase id, and a later record for the same id
    /// overwrites the uuid, so after a create and then a payment on that purchase the map holds the
    /// payment's uuid.
    /// </summary>
    private void ApplyPendingPurchaseMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        _pendingPurchaseQueueUuids.Clear();
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            try
            {
                switch (mutation.Operation)
                {
                    case "purchase.create":
                        {
                            var create = JsonSerializer.Deserialize<QueuedPurchaseCreateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (create is null)
                            {
                                break;
                            }

                            // Non-negative LocalPurchaseId values are mapped into the -600_000
                            // band through StablePendingEntityId, and a negative one is kept.
                            var localId = create.LocalPurchaseId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -600_000)
                                : create.LocalPurchaseId;
                            _pendingPurchaseQueueUuids[localId] = mutation.EntityUuid;
                            // Unlike the other pending rows, the queue's CreatedAt is passed in,
                            // giving the pending purchase row the time at which it was queued.
                            AddOrUpdatePurchase(CreatePendingPurchaseRow(
                                create.Request,
                                mutation.EntityUuid,
                                localId,
                                mutation.CreatedAt));
                            break;
                        }
                    case "purchase.receive":
                        {
                            var receive = JsonSerializer.Deserialize<QueuedPurchaseReceiveMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (receive is null)
                            {
                                break;
                            }

                            // The purchase is marked received before its map entry is written; the
                            // map entry is written whatever MarkPurchaseReceivedLocally does with
                            // an id it cannot find.
                            MarkPurchaseReceivedLocally(receive.PurchaseId, mutation.EntityUuid);
                            _pendingPurchaseQueueUuids[receive.PurchaseId] = mutation.EntityUuid;
                            break;
                        }
                    case "purchase.payment":
                        {
                            var payment = JsonSerializer.Deserialize<QueuedPurchasePaymentMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (payment is null)
                            {
                                break;
                            }

                            // Only the payment amount from the request is applied to the visible
                            // purchase, together with the uuid of this queue record.
                            ApplyQueuedPaymentToVisiblePurchase(
                                payment.PurchaseId,
                                payment.Request.Amount,
                                mutation.EntityUuid);
                            _pendingPurchaseQueueUuids[payment.PurchaseId] = mutation.EntityUuid;
                            break;
                        }
                }
            }
            catch
            {
                // Ignore malformed queue rows so the visible cache can still load.
            }
        }

        RefreshPurchaseFilter();
    }

    /// <summary>
    /// Expenses handle only create and delete, and the uuid map is rebuilt from empty on each call.
    /// </summary>
    private void ApplyPendingExpenseMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        _pendingExpenseQueueUuids.Clear();
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            try
            {
                switch (mutation.Operation)
                {
                    case "expense.create":
                        {
                            var create = JsonSerializer.Deserialize<QueuedExpenseCreateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (create is null)
                            {
                                break;
                            }

                            // Non-negative LocalExpenseId values go to the -700_000 band through
                            // StablePendingEntityId, and a negative one is kept.
                            var localId = create.LocalExpenseId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -700_000)
                                : create.LocalExpenseId;
                            _pendingExpenseQueueUuids[localId] = mutation.EntityUuid;
                            AddOrUpdateExpense(CreatePendingExpenseRow(
                                create.Request,
                                mutation.EntityUuid,
                                localId));
                            break;
                        }
                    case "expense.delete":
                        {
                            var delete = JsonSerializer.Deserialize<QueuedExpenseDeleteMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (delete is null)
                            {
                                break;
                            }

                            var existing = ExpenseRows.FirstOrDefault(entry => entry.Id == delete.ExpenseId);
                            if (existing is not null)
                            {
                                RemoveExpenseFromLocalState(existing);
                            }

                            // As with suppliers, the pending uuid is dropped even if no visible
                            // expense matched the id.
                            _pendingExpenseQueueUuids.Remove(delete.ExpenseId);
                            break;
                        }
                }
            }
            catch
            {
                // Ignore malformed queue rows so the visible cache can still load.
            }
        }

        RefreshExpenseFilter();
    }

    /// <summary>
    /// Both payment directions share one payload type, and the Direction it carries is passed to
    /// the row builder, so one method handles money in and money out.
    /// </summary>
    private void ApplyPendingPaymentMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        _pendingPaymentQueueUuids.Clear();
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            // Other operations are filtered out before the try, so payloads from other kinds are
            // never parsed as a payment.
            if (mutation.Operation is not ("payment.receive" or "payment.pay_supplier"))
            {
                continue;
            }

            try
            {
                var payment = JsonSerializer.Deserialize<QueuedPaymentMutation>(
                    mutation.PayloadJson,
                    QueueSerializerOptions);
                if (payment is null)
                {
                    continue;
                }

                // The condition is written the other way round from the other kinds with the same
                // effect: a negative LocalPaymentId is kept, and zero or positive becomes a stable
                // id in the -800_000 band.
                var localId = payment.LocalPaymentId < 0
                    ? payment.LocalPaymentId
                    : StablePendingEntityId(mutation.EntityUuid, -800_000);
                _pendingPaymentQueueUuids[localId] = mutation.EntityUuid;
                AddOrUpdatePayment(CreatePendingPaymentRow(
                    payment.Request,
                    mutation.EntityUuid,
                    localId,
                    payment.Direction));
            }
            catch
            {
                // Ignore malformed queue rows so the visible cache can still load.
            }
        }

        RefreshPaymentFilter();
    }

    /// <summary>
    /// Transfers handle create and action, and the uuid map is rebuilt from empty for each batch
    /// passed in.
    /// </summary>
    private void ApplyPendingTransferMutationsToLocalState(
        IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        _pendingTransferQueueUuids.Clear();
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            try
            {
                switch (mutation.Operation)
                {
                    case "transfer.create":
                        {
                            var create = JsonSerializer.Deserialize<QueuedTransferCreateMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (create is null)
                            {
                                break;
                            }

                            // Non-negative LocalTransferId values go to the -900_000 band through
                            // StablePendingEntityId, and a negative one is kept.
                            var localId = create.LocalTransferId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -900_000)
                                : create.LocalTransferId;
                            _pendingTransferQueueUuids[localId] = mutation.EntityUuid;
                            AddOrUpdateTransfer(CreatePendingTransferRow(
                                create.Request,
                                mutation.EntityUuid,
                                localId));
                            break;
                        }
                    case "transfer.action":
                        {
                            var action = JsonSerializer.Deserialize<QueuedTransferActionMutation>(
                                mutation.PayloadJson,
                                QueueSerializerOptions);
                            if (action is null)
                            {
                                break;
                            }

                            // Unlike purchase receive, the map entry is written before the local
                            // action is applied, keyed by the transfer id in the payload.
                            _pendingTransferQueueUuids[action.TransferId] = mutation.EntityUuid;
                            MarkTransferActionLocally(
                                action.TransferId,
                                action.Action,
                                mutation.EntityUuid);
                            break;
                        }
                }
            }
            catch
            {
                // Ignore malformed queue rows so the visible cache can still load.
            }
        }

        RefreshTransferFilter();
    }

    /// <summary>
    /// Nothing here catches exceptions: a failure in the print service or the local database
    /// reaches the caller, and RefreshInstalledPrintersAsync turns it into a notification.
    /// </summary>
    private async Task LoadWorkstationPrinterSettingsAsync()
    {
        var installedPrinters = await _printService.GetAvailablePrintersAsync();
        var savedProfile = await _localDatabaseService.GetPrinterProfileAsync(Session);
        var savedPrinterName = savedProfile?.PrinterName;

        // InstalledPrinters must be rebuilt before ResolvePrinterSelection, because that method
        // returns an entry from this collection; if it ran against the old list, the selection
        // could point to a stale option or be null.
        InstalledPrinters.Clear();
        foreach (var printer in installedPrinters)
        {
            InstalledPrinters.Add(new PrinterOptionViewModel(printer));
        }

        SelectedInstalledPrinter = ResolvePrinterSelection(installedPrinters, savedPrinterName);
        // The width is matched without regard to case: a saved "80MM" matches an option whose
        // value is "80mm". With no profile "80mm" is looked up, and if no option matches, the
        // first option is used.
        SelectedReceiptWidthOption = ReceiptWidthOptions.FirstOrDefault(option =>
                                       string.Equals(option.Value, savedProfile?.ReceiptWidth ?? "80mm", StringComparison.OrdinalIgnoreCase))
                                   ?? ReceiptWidthOptions.FirstOrDefault();
        // With no saved profile, auto-print starts off.
        AutoPrintEnabled = savedProfile?.AutoPrint ?? false;

        // The checks go in order: no printer at all, then a saved name that was not resolved, then
        // no profile, then a normal load. A profile with a blank printer name therefore reaches
        // the final branch.
        if (SelectedInstalledPrinter is null)
        {
            WorkstationSettingsStatus = "No Windows printer was found. Pair or install a printer, then refresh this list.";
        }
        else if (!string.IsNullOrWhiteSpace(savedPrinterName) &&
                 !string.Equals(SelectedInstalledPrinter.PrinterName, savedPrinterName, StringComparison.OrdinalIgnoreCase))
        {
            WorkstationSettingsStatus =
                $"Saved printer '{savedPrinterName}' is unavailable, so Telretor switched back to {SelectedInstalledPrinter.DisplayName}.";
        }
        else if (savedProfile is null)
        {
            WorkstationSettingsStatus = "Choose a printer, receipt width, and auto-print preference for this workstation.";
        }
        else
        {
            WorkstationSettingsStatus = $"Printer profile loaded for {SelectedInstalledPrinter.DisplayName}.";
        }

        // The summary and empty-state properties are raised by name here because they depend on
        // the collection and selections changed above.
        RaisePropertyChanged("HasInstalledPrinters");
        RaisePropertyChanged("ShowInstalledPrintersEmptyState");
        RaisePropertyChanged("SelectedPrinterSummary");
        RaisePropertyChanged("SelectedPrinterDetailSummary");
        RaisePropertyChanged("ReceiptWidthSummary");
        RaisePropertyChanged("AutoPrintSummary");
        // Command states are raised last so that commands depending on a selected printer pick up
        // the new selection.
        RaiseCatalogCommandStates();
    }

    /// <summary>
    /// Saving needs a selected printer. Otherwise the method shows an error and returns without
    /// touching the busy flag.
    /// </summary>
    private async Task SaveWorkstationSettingsAsync()
    {
        if (SelectedInstalledPrinter is null)
        {
            ShowErrorNotification("Choose a Windows printer before saving workstation settings.", "Printer required");
            return;
        }

        // The flag is set and command states raised before the await, so commands can reflect the
        // save in progress; finally clears it on both success and failure.
        IsSavingWorkstationSettings = true;
        RaiseCatalogCommandStates();

        try
        {
            // The profile is built from the current selections, not from what was loaded, so
            // unsaved changes are what get stored.
            var profile = CreateCurrentPrinterProfile();
            await _localDatabaseService.SavePrinterProfileAsync(Session, profile);
            WorkstationSettingsStatus = $"Printer settings saved for {SelectedInstalledPrinter.DisplayName}.";
            ShowSuccessNotification("Printer settings saved successfully.", "Workstation ready");
        }
        catch (Exception error)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(error.Message, "Printer settings could not be saved."),
                "Settings not saved");
        }
        finally
        {
            IsSavingWorkstationSettings = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// A success notification is shown only if loading completed; any exception from the load shows
    /// a normalized error instead.
    /// </summary>
    private async Task RefreshInstalledPrintersAsync()
    {
        try
        {
            await LoadWorkstationPrinterSettingsAsync();
            ShowSuccessNotification("Printer list refreshed from Windows.", "Printers refreshed");
        }
        catch (Exception error)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(error.Message, "Installed printers could not be refreshed."),
                "Refresh failed");
        }
    }

    /// <summary>
    /// A test print needs a selected printer, and it is guarded by its own busy flag, separate from
    /// the saving flag.
    /// </summary>
    private async Task PrintWorkstationTestAsync()
    {
        if (SelectedInstalledPrinter is null)
        {
            ShowErrorNotification("Choose a Windows printer before running a test print.", "Printer required");
            return;
        }

        IsPrintingWorkstationTest = true;
        RaiseCatalogCommandStates();

        try
        {
            // The test uses the on-screen choices even if they have not been saved, so a printer
            // and width can be tried before they are stored.
            var profile = CreateCurrentPrinterProfile();
            await _printService.PrintTestReceiptAsync(Session, Configuration, profile);
            WorkstationSettingsStatus = $"Test receipt sent to {SelectedInstalledPrinter.DisplayName}.";
            ShowSuccessNotification("Test receipt sent to the selected printer.", "Print started");
        }
        catch (Exception error)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(error.Message, "The test receipt could not be printed."),
                "Print failed");
        }
        finally
        {
            IsPrintingWorkstationTest = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// In offline mode the method stops before setting the busy flag or calling the shell service,
    /// and reports the offline message as a failed check.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        if (IsOfflineMode)
        {
            UpdateStatusText = T(
                "about.update_offline",
                "Connect this workstation to the hosted server before checking for updates.");
            ShowErrorNotification(UpdateStatusText, T("about.update_check_failed_title", "Update check failed"));
            return;
        }

        IsCheckingForUpdates = true;
        RaiseCatalogCommandStates();

        try
        {
            // The check sends the current desktop version together with the session and
            // configuration, and the returned envelope decides all the update fields below.
            var envelope = await _desktopShellService.CheckForUpdatesAsync(Session, Configuration, CurrentDesktopVersion);
            // A blank LatestVersion falls back to the running version, so the stored latest
            // version is never empty when the check succeeds.
            _latestUpdateVersion = string.IsNullOrWhiteSpace(envelope.LatestVersion)
                ? CurrentDesktopVersion
                : envelope.LatestVersion;
            // The download URL and release notes are trimmed, and null becomes an empty string, so
            // later code reads strings and never null.
            _updateDownloadUrl = envelope.DownloadUrl?.Trim() ?? string.Empty;
            _updateReleaseNotes = envelope.ReleaseNotes?.Trim() ?? string.Empty;
            UpdateRequired = envelope.Required;
            UpdateAvailable = envelope.UpdateAvailable;
            // A message from the server wins; only when it is null is a localized available or
            // up-to-date text chosen from UpdateAvailable.
            UpdateStatusText = envelope.Message
                ?? (UpdateAvailable
                    ? T("about.update_available_message", "A new Telretor Desktop update is available.")
                    : T("about.update_current_message", "Telretor Desktop is up to date."));
            // Raised after every update field has been assigned, so bindings see one consistent
            // set.
            RaiseUpdateProperties();

            // Both outcomes use a success notification; only the title differs, and a required
            // update gets its own title.
            if (UpdateAvailable)
            {
                ShowSuccessNotification(
                    UpdateStatusText,
                    UpdateRequired
                        ? T("about.update_required_title", "Update required")
                        : T("about.update_available_title", "Update available"));
            }
            else
            {
                ShowSuccessNotification(UpdateStatusText, T("about.update_current_title", "Desktop current"));
            }
        }
        catch (Exception error)
        {
            // On failure the status text is replaced with the normalized error, but
            // UpdateAvailable, UpdateRequired and the stored URL keep their earlier values.
            UpdateStatusText = NormalizeDesktopMessage(error.Message, T("about.update_check_failed", "Update check could not be completed."));
            ShowErrorNotification(UpdateStatusText, T("about.update_check_failed_title", "Update check failed"));
        }
        finally
        {
            IsCheckingForUpdates = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// PrinterName is null when nothing is selected; the callers in this file check for a selection
    /// first. The device id falls back from the device uuid to the user uuid and then to the
    /// machine name, so it is not null.
    /// </summary>
    private WorkstationPrinterProfile CreateCurrentPrinterProfile()
    {
        return new WorkstationPrinterProfile
        {
            BaseUrl = Session.BaseUrl,
            DeviceUuid = Session.Device?.Uuid ?? Session.User.Uuid ?? Environment.MachineName,
            ProfileName = $"{WorkspaceName} printer",
            PrinterName = SelectedInstalledPrinter?.PrinterName,
            ReceiptWidth = SelectedReceiptWidthOption?.Value ?? "80mm",
            AutoPrint = AutoPrintEnabled
        };
    }

    /// <summary>
    /// The choice order is the saved name, compared without regard to case, then the printer
    /// flagged as default, then the first installed one. Example: printers A and B, with B as
    /// default and "c" saved, gives B; a saved "a" gives A.
    /// </summary>
    private PrinterOptionViewModel? ResolvePrinterSelection(
        IReadOnlyList<PrinterDeviceOption> installedPrinters,
        string? savedPrinterName)
    {
        // An empty list returns null at once, which also keeps installedPrinters[0] below from
        // being read out of range.
        if (installedPrinters.Count == 0)
        {
            return null;
        }

        var selected = !string.IsNullOrWhiteSpace(savedPrinterName)
            ? installedPrinters.FirstOrDefault(printer =>
                string.Equals(printer.PrinterName, savedPrinterName, StringComparison.OrdinalIgnoreCase))
            : null;

        selected ??= installedPrinters.FirstOrDefault(printer => printer.IsDefault);
        selected ??= installedPrinters[0];

        // The chosen device is mapped to its view-model entry by name; if InstalledPrinters holds
        // no entry with that name, the result is null.
        return InstalledPrinters.FirstOrDefault(printer =>
            string.Equals(printer.PrinterName, selected.PrinterName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The summary is stored before the properties are raised, so the getters read the new
    /// envelope.
    /// </summary>
    private void ApplyDashboardSummary(DashboardSummaryEnvelope summary)
    {
        _dashboardSummary = summary;
        RaiseDashboardProperties();
    }
}
