/*
 * Runs the workspace's customer, stock, sale-payment and sale-void actions, and opens the category
 * composer. Each save action follows the same path: validate the composer input, build a request,
 * and then either queue it offline or call the hosted service and refresh local state. If the call
 * fails with an error that counts as a connectivity failure, the action queues the same request,
 * applies a local preview and marks the workspace offline. A busy flag per action is set before
 * the work and cleared in a finally block, with command states raised both times so buttons
 * re-evaluate. Dialogs open in one method and close or confirm in others, sharing pending fields
 * such as PendingDeleteCustomer, ActiveInventoryProduct and the _pendingRecordPayment values.
 */
using System.Globalization;
using Avalonia.Collections;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// Creates a new customer or updates the one in _editingCustomer. Each is either queued offline
    /// first or sent to the hosted service, and falls back to the queue on connectivity errors. The
    /// composer is closed and reset only on success or queued paths. On other failures it stays
    /// open with its text, so the user can retry.
    /// </summary>
    private async Task SaveCustomerAsync()
    {
        // A name that is empty after trimming (for example "   ") stops the save before any
        // request is built.
        var name = CustomerComposer.Name.Trim();
        if (name.Length == 0)
        {
            ShowErrorNotification("Enter a customer name before saving.", "Customer required");
            return;
        }

        // Optional fields that are blank or whitespace are sent as null rather than as empty
        // strings; non-blank values are trimmed.
        var request = new PosCustomerCreateRequest
        {
            BranchId = Session.Branch.Id,
            Name = name,
            Phone = string.IsNullOrWhiteSpace(CustomerComposer.Phone) ? null : CustomerComposer.Phone.Trim(),
            Email = string.IsNullOrWhiteSpace(CustomerComposer.Email) ? null : CustomerComposer.Email.Trim(),
            Address = string.IsNullOrWhiteSpace(CustomerComposer.Address) ? null : CustomerComposer.Address.Trim()
        };

        // IsSavingCustomer is set inside the busy wrapper and cleared in the finally below, so the
        // flag covers exactly the awaited work.
        await RunBusyAsync(async () =>
        {
            IsSavingCustomer = true;
            RaiseCatalogCommandStates();

            try
            {
                // Only an existing customer with a positive id takes the update path. A null
                // customer, a null id or an id of zero or less falls through to create.
                var editingCustomer = _editingCustomer;
                if (editingCustomer?.Id is > 0)
                {
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        // Queues the update and replaces the list entry with a preview built from
                        // the edited record and the request. The list shows the new values before
                        // sync.
                        await QueueCustomerUpdateAsync(editingCustomer.Id.Value, request, name);
                        AddOrUpdateCustomer(CreateCustomerUpdatePreview(editingCustomer, request));

                        ShowCustomerComposer = false;
                        _editingCustomer = null;
                        ResetCustomerComposer();
                        RaiseCustomerComposerProperties();

                        ShowSuccessNotification("Customer update saved offline and will upload during sync.", "Customer queued");
                        StatusMessage = name + " update was saved offline and is waiting to sync.";
                        return;
                    }

                    var updateResult = await _posService.UpdateCustomerAsync(
                        Session,
                        Configuration,
                        editingCustomer.Id.Value,
                        request);

                    // When the server returns a usable customer (id above zero), that record wins.
                    // Otherwise the entry is rebuilt from the request, keeping the edited record's
                    // type, status, order count, spend and loyalty points, which the request does
                    // not carry.
                    if (updateResult.Customer is { Id: > 0 })
                    {
                        AddOrUpdateCustomer(CreateCustomerChoiceViewModel(updateResult.Customer));
                    }
                    else
                    {
                        AddOrUpdateCustomer(new CustomerChoiceViewModel
                        {
                            Id = editingCustomer.Id,
                            Name = name,
                            Phone = request.Phone,
                            Email = request.Email,
                            Address = request.Address,
                            TypeText = editingCustomer.TypeText,
                            StatusText = editingCustomer.StatusText,
                            TotalOrders = editingCustomer.TotalOrders,
                            TotalSpent = editingCustomer.TotalSpent,
                            LoyaltyPoints = editingCustomer.LoyaltyPoints
                        });
                    }

                    // Reloads the POS context and local collections so the desktop list matches
                    // the server after the update. A refresh failure that counts as a
                    // local-fallback case only marks connectivity offline, because the update
                    // itself already succeeded.
                    try
                    {
                        _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id);
                        ApplyPosContext(_posContext);
                        await LoadLocalCollectionsAsync();
                    }
                    catch (Exception refreshEx) when (ShouldUseLocalFallback(refreshEx))
                    {
                        SetOperationalConnectivity(false);
                    }

                    ShowCustomerComposer = false;
                    _editingCustomer = null;
                    ResetCustomerComposer();
                    RaiseCustomerComposerProperties();

                    ShowSuccessNotification(updateResult.Message ?? "Customer updated successfully.", "Customer updated");
                    StatusMessage = name + " was updated and the desktop customer list refreshed.";
                    return;
                }

                if (ShouldSaveMutationOfflineFirst())
                {
                    // The same local id goes to the queued create and to the pending list entry,
                    // so the entry and the queued mutation refer to one customer until sync.
                    var localCustomerId = NextPendingEntityId();
                    var queuedCustomerMessage = await QueueCustomerCreateAsync(request, name, localCustomerId);
                    var pendingCustomer = AddOrUpdatePendingCustomer(request, queuedCustomerMessage, localCustomerId);

                    ShowCustomerComposer = false;
                    _editingCustomer = null;
                    ResetCustomerComposer();
                    RaiseCustomerComposerProperties();

                    ShowSuccessNotification("Customer saved offline and added to this workstation list immediately.", "Customer queued");
                    StatusMessage = pendingCustomer.Name + " was saved offline and is waiting to sync.";
                    return;
                }

                var result = await _posService.CreateCustomerAsync(Session, Configuration, request);

                // The created customer is selected at once, so it is current even if the refresh
                // below fails.
                if (result.Customer is { Id: > 0 } createdCustomer)
                {
                    SelectedCustomer = AddOrUpdateCustomer(CreateCustomerChoiceViewModel(createdCustomer));
                }

                try
                {
                    _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id);
                    ApplyPosContext(_posContext);
                    await LoadLocalCollectionsAsync();

                    // The refresh can rebuild Customers with new instances, so the selection is
                    // moved to the reloaded entry with the same id. If none matches, the earlier
                    // selection is kept.
                    if (result.Customer is { Id: > 0 } refreshedCustomer)
                    {
                        SelectedCustomer = Customers.FirstOrDefault(existing => existing.Id == refreshedCustomer.Id)
                            ?? SelectedCustomer;
                    }
                }
                catch (Exception refreshEx) when (ShouldUseLocalFallback(refreshEx))
                {
                    SetOperationalConnectivity(false);
                }

                ShowCustomerComposer = false;
                _editingCustomer = null;
                ResetCustomerComposer();
                RaiseCustomerComposerProperties();

                ShowSuccessNotification(result.Message ?? "Customer created successfully.", "Customer saved");
                StatusMessage = "Customer created and added to the current POS session.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                var editingCustomer = _editingCustomer;
                CustomerChoiceViewModel pendingCustomer;
                // Rechecks _editingCustomer to choose between queueing an update of the existing
                // record and queueing a create under a fresh local id.
                if (editingCustomer?.Id is > 0)
                {
                    await QueueCustomerUpdateAsync(editingCustomer.Id.Value, request, name);
                    pendingCustomer = AddOrUpdateCustomer(CreateCustomerUpdatePreview(editingCustomer, request));
                }
                else
                {
                    var localCustomerId = NextPendingEntityId();
                    var queuedCustomerMessage = await QueueCustomerCreateAsync(request, name, localCustomerId);
                    pendingCustomer = AddOrUpdatePendingCustomer(request, queuedCustomerMessage, localCustomerId);
                }

                ShowCustomerComposer = false;
                _editingCustomer = null;
                ResetCustomerComposer();
                RaiseCustomerComposerProperties();

                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the customer was saved offline and added to the list for sync.", "Customer queued");
                StatusMessage = pendingCustomer.Name + " was saved offline and is waiting to sync.";
            }
            catch (Exception ex)
            {
                ShowErrorNotification(
                    NormalizeDesktopMessage(ex.Message, "Customer could not be created right now."),
                    "Customer not saved");
            }
            finally
            {
                IsSavingCustomer = false;
                RaiseCatalogCommandStates();
            }
        });
    }

    /// <summary>
    /// Deletes the customer staged in PendingDeleteCustomer. A customer with a negative id is
    /// passed to CancelPendingCustomerCreateAsync. Otherwise the delete is queued offline first,
    /// sent to the hosted service, or queued after a connectivity failure.
    /// </summary>
    private async Task ConfirmDeleteCustomerAsync()
    {
        // Returns when there is no staged customer or its id is null or zero; negative ids
        // continue to the pending-create branch.
        if (PendingDeleteCustomer?.Id is null or 0)
        {
            return;
        }

        // Captured before any await, so clearing PendingDeleteCustomer later does not affect which
        // customer this call deletes.
        var customer = PendingDeleteCustomer;

        // The deleting flag is set outside RunBusyAsync and cleared in the outer finally, so it is
        // reset even if the busy wrapper itself throws.
        IsDeletingCustomer = true;
        RaiseCatalogCommandStates();

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    // An id below zero is not sent to the server as a delete.
                    // CancelPendingCustomerCreateAsync handles it and nothing further runs here.
                    if (customer.Id is < 0)
                    {
                        await CancelPendingCustomerCreateAsync(customer);
                        return;
                    }

                    if (ShouldSaveMutationOfflineFirst())
                    {
                        await QueueCustomerDeleteAsync(customer.Id.Value, customer.Name);

                        RemoveCustomerFromLocalState(customer);
                        ShowDeleteCustomerConfirmation = false;
                        PendingDeleteCustomer = null;
                        // Only the offline-first path refreshes the pending sync status after
                        // queueing; the connectivity-fallback path below does not call it.
                        await RefreshPendingSyncStatusAsync();
                        ShowSuccessNotification(customer.Name + " deletion was saved offline for sync.", "Customer delete queued");
                        StatusMessage = customer.Name + " will be deleted from the web workspace during sync.";
                        return;
                    }

                    await _posService.DeleteCustomerAsync(Session, Configuration, customer.Id.Value, Session.Branch.Id);
                    RemoveCustomerFromLocalState(customer);
                    ShowDeleteCustomerConfirmation = false;
                    PendingDeleteCustomer = null;

                    ShowSuccessNotification(customer.Name + " was removed from the customer list.", "Customer deleted");
                    StatusMessage = customer.Name + " was deleted from the active workspace.";
                }
                catch (Exception ex) when (ShouldUseQueuedOfflineFallback(ex))
                {
                    await QueueCustomerDeleteAsync(customer.Id.Value, customer.Name);

                    RemoveCustomerFromLocalState(customer);
                    ShowDeleteCustomerConfirmation = false;
                    PendingDeleteCustomer = null;
                    SetOperationalConnectivity(false);

                    ShowSuccessNotification("Network unavailable, so the customer delete was saved offline for sync.", "Customer delete queued");
                    StatusMessage = customer.Name + " deletion was queued for sync.";
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(
                        NormalizeDesktopMessage(ex.Message, "Customer could not be deleted."),
                        "Delete failed");
                }
            });
        }
        finally
        {
            IsDeletingCustomer = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// Opens the statement panel for a saved customer and loads its ledger from the hosted service.
    /// If loading fails, the panel still shows an empty statement for that customer.
    /// </summary>
    private async Task OpenCustomerStatementAsync(CustomerChoiceViewModel? customer)
    {
        // Returns for a null customer and for ids that are null, zero or negative, so customers
        // only held locally have no statement.
        if (customer?.Id is not > 0)
        {
            return;
        }

        // Statements are never served from local data. Local-only mode, or a state where hosted
        // operations cannot be attempted, stops here before the panel opens.
        if (ShouldStayLocalOnly || !CanAttemptHostedOperations())
        {
            ShowErrorNotification("Customer statements need an online connection to load the latest ledger.", "Online required");
            return;
        }

        // The panel opens and the previous statement is cleared before the request, so the view
        // shows the loading state instead of another customer's ledger.
        IsCustomerStatementOpen = true;
        IsLoadingCustomerStatement = true;
        ActiveCustomerStatement = null;
        StatusMessage = "Loading statement for " + customer.Name + ".";

        try
        {
            var result = await _posService.GetCustomerStatementAsync(
                Session,
                Configuration,
                customer.Id.Value,
                Session.Branch.Id);

            // FormatMoney is passed in so statement amounts use the same money format as the rest
            // of the workspace.
            ActiveCustomerStatement = new CustomerStatementViewModel(result, FormatMoney);
            SetOperationalConnectivity(true);
            StatusMessage = "Statement loaded for " + ActiveCustomerStatement.CustomerName + ".";
        }
        catch (Exception ex) when (ShouldUseLocalFallback(ex))
        {
            SetOperationalConnectivity(false);
            ShowErrorNotification("Customer statement could not be loaded because the hosted workspace is unavailable.", "Statement unavailable");
            // An empty statement for this customer replaces null, so the open panel still has a
            // customer to show after the failure.
            ActiveCustomerStatement = CustomerStatementViewModel.Empty(customer, FormatMoney);
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "Customer statement could not be loaded."),
                "Statement unavailable");
            ActiveCustomerStatement = CustomerStatementViewModel.Empty(customer, FormatMoney);
        }
        finally
        {
            // Cleared in finally so the loading indicator stops on success and on both failure
            // handlers.
            IsLoadingCustomerStatement = false;
        }
    }

    /// <summary>
    /// Closes the statement panel and drops the loaded statement, so reopening always starts a
    /// fresh load.
    /// </summary>
    private void BackToCustomers()
    {
        IsCustomerStatementOpen = false;
        ActiveCustomerStatement = null;
        StatusMessage = "Customer list ready.";
    }

    private void PrintCustomerStatement()
    {
        // Does nothing until a statement has been loaded into ActiveCustomerStatement.
        if (ActiveCustomerStatement is null)
        {
            return;
        }

        ShowSuccessNotification("Customer statement print preview will use the native print preview workflow in the next print slice.", "Statement ready");
        StatusMessage = "Statement for " + ActiveCustomerStatement.CustomerName + " is ready.";
    }

    /// <summary>
    /// Opens the stock adjustment dialog for the chosen product with the composer reset to type
    /// "add". The dialog is refused when CanAdjustInventory is false.
    /// </summary>
    private void OpenInventoryAdjustment(ProductChoiceViewModel? product)
    {
        if (product is null)
        {
            return;
        }

        if (!CanAdjustInventory)
        {
            ShowErrorNotification("Stock adjustment is only available online for roles with inventory adjustment permission.", "Adjustment unavailable");
            return;
        }

        ActiveInventoryProduct = product;
        // Resetting to "add" on every open means a type picked in an earlier session of the dialog
        // never carries over. The property change is raised so bindings on
        // SelectedInventoryAdjustmentType re-read the reset type.
        InventoryAdjustmentComposer.Reset("add");
        RaisePropertyChanged(nameof(SelectedInventoryAdjustmentType));
        ShowInventoryAdjustment = true;
        RaiseCatalogCommandStates();
        StatusMessage = "Ready to adjust stock for " + product.Name + ".";
    }

    /// <summary>
    /// Closes the adjustment dialog, clears the active product and resets the composer. It does
    /// nothing while a save is running, so the dialog and product are not torn down mid-save.
    /// </summary>
    private void CloseInventoryAdjustment()
    {
        if (IsSavingInventoryAdjustment)
        {
            return;
        }

        ShowInventoryAdjustment = false;
        ActiveInventoryProduct = null;
        InventoryAdjustmentComposer.Reset("add");
        RaisePropertyChanged(nameof(SelectedInventoryAdjustmentType));
        RaiseCatalogCommandStates();
    }

    /// <summary>
    /// Validates the composer and applies the stock adjustment to ActiveInventoryProduct.
    /// Offline-first or connectivity-fallback paths apply it locally and queue it; the online path
    /// calls the catalog service and then refreshes the catalog.
    /// </summary>
    private async Task SaveInventoryAdjustmentAsync()
    {
        // The product is captured once; closing the dialog later in this method clears
        // ActiveInventoryProduct but not this local.
        var product = ActiveInventoryProduct;
        if (product is null || product.ProductId <= 0)
        {
            return;
        }

        // Parses with the invariant culture, so "1,250.5" reads as 1250.5 whatever the workstation
        // locale. Text that does not parse, and any value of zero or below, is rejected, so the
        // quantity is always positive and the direction comes from the composer's Type.
        if (!decimal.TryParse(
                InventoryAdjustmentComposer.QuantityText,
                NumberStyles.Number,
                CultureInfo.InvariantCulture,
                out var quantity)
            || quantity <= 0)
        {
            ShowErrorNotification("Enter a valid adjustment quantity greater than zero.", "Quantity required");
            return;
        }

        // A reason is required, and whitespace-only text counts as empty.
        var reason = InventoryAdjustmentComposer.Reason.Trim();
        if (reason.Length == 0)
        {
            ShowErrorNotification("Enter a reason for this stock adjustment.", "Reason required");
            return;
        }

        IsSavingInventoryAdjustment = true;
        RaiseCatalogCommandStates();

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    var request = new InventoryAdjustmentRequest
                    {
                        BranchId = Session.Branch.Id,
                        Type = InventoryAdjustmentComposer.Type,
                        Quantity = quantity,
                        Reason = reason
                    };

                    // The local stock change is applied before the adjustment is queued, so the
                    // visible quantity updates even though the upload waits for sync.
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        ApplyQueuedInventoryAdjustment(product, request);
                        await QueueInventoryAdjustmentAsync(product.ProductId, request, product.Name);
                        ShowInventoryAdjustment = false;
                        ActiveInventoryProduct = null;
                        InventoryAdjustmentComposer.Reset("add");
                        RaisePropertyChanged(nameof(SelectedInventoryAdjustmentType));
                        ShowSuccessNotification("Stock adjustment saved offline and will upload during sync.", "Adjustment queued");
                        StatusMessage = product.Name + " stock was adjusted locally and queued for sync.";
                        return;
                    }

                    var result = await _catalogService.AdjustInventoryAsync(
                        Session,
                        Configuration,
                        product.ProductId,
                        request);

                    // The catalog is refreshed before the dialog closes, so stock figures shown
                    // afterwards come from the server.
                    await RefreshCatalogAfterMutationAsync();

                    ShowInventoryAdjustment = false;
                    ActiveInventoryProduct = null;
                    InventoryAdjustmentComposer.Reset("add");
                    RaisePropertyChanged(nameof(SelectedInventoryAdjustmentType));

                    ShowSuccessNotification(result.Message ?? "Stock adjustment saved successfully.", "Stock adjusted");
                    StatusMessage = product.Name + " stock was adjusted and the desktop inventory refreshed.";
                }
                catch (Exception ex) when (ShouldUseLocalFallback(ex))
                {
                    var request = new InventoryAdjustmentRequest
                    {
                        BranchId = Session.Branch.Id,
                        Type = InventoryAdjustmentComposer.Type,
                        Quantity = quantity,
                        Reason = reason
                    };

                    ApplyQueuedInventoryAdjustment(product, request);
                    await QueueInventoryAdjustmentAsync(product.ProductId, request, product.Name);

                    ShowInventoryAdjustment = false;
                    ActiveInventoryProduct = null;
                    InventoryAdjustmentComposer.Reset("add");
                    RaisePropertyChanged(nameof(SelectedInventoryAdjustmentType));
                    SetOperationalConnectivity(false);

                    ShowSuccessNotification("Network unavailable, so the stock adjustment was saved offline for sync.", "Adjustment queued");
                    StatusMessage = product.Name + " stock was adjusted locally and queued for sync.";
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(
                        NormalizeDesktopMessage(ex.Message, "Stock adjustment could not be saved."),
                        "Adjustment failed");
                }
            });
        }
        finally
        {
            IsSavingInventoryAdjustment = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// Opens the stock history dialog for a product and fills InventoryHistoryRows from the hosted
    /// service, one row per history entry. It needs a hosted connection and never reads local data.
    /// </summary>
    private async Task OpenInventoryHistoryAsync(ProductChoiceViewModel? product)
    {
        if (product is null)
        {
            return;
        }

        if (ShouldStayLocalOnly || !CanAttemptHostedOperations())
        {
            ShowErrorNotification("Stock history needs an online connection to load the latest movements.", "Online required");
            return;
        }

        // ActiveInventoryProduct is shared with the adjustment dialog; CloseInventoryHistory
        // clears it again.
        ActiveInventoryProduct = product;
        // Rows are cleared before the dialog is shown, so an earlier product's movements never
        // appear during loading.
        InventoryHistoryRows.Clear();
        ShowInventoryHistory = true;
        IsInventoryHistoryLoading = true;
        StatusMessage = "Loading stock history for " + product.Name + ".";

        try
        {
            var envelope = await _catalogService.GetInventoryHistoryAsync(Session, Configuration, product.ProductId);
            foreach (var entry in envelope.History)
            {
                InventoryHistoryRows.Add(new InventoryHistoryRowViewModel(entry));
            }

            // Both flags are raised by hand after the loop, so the empty state is re-read once all
            // rows are in place.
            RaisePropertyChanged(nameof(HasInventoryHistoryRows));
            RaisePropertyChanged(nameof(ShowInventoryHistoryEmptyState));
            SetOperationalConnectivity(true);
            StatusMessage = "Stock history loaded for " + product.Name + ".";
        }
        catch (Exception ex) when (ShouldUseLocalFallback(ex))
        {
            SetOperationalConnectivity(false);
            ShowErrorNotification("Stock history could not be loaded because the hosted workspace is unavailable.", "History unavailable");
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "Stock history could not be loaded."),
                "History unavailable");
        }
        finally
        {
            IsInventoryHistoryLoading = false;
        }
    }

    /// <summary>
    /// Ignored while history is loading, so rows are not cleared while the load is still adding
    /// them.
    /// </summary>
    private void CloseInventoryHistory()
    {
        if (IsInventoryHistoryLoading)
        {
            return;
        }

        ShowInventoryHistory = false;
        InventoryHistoryRows.Clear();
        ActiveInventoryProduct = null;
        RaisePropertyChanged(nameof(HasInventoryHistoryRows));
        RaisePropertyChanged(nameof(ShowInventoryHistoryEmptyState));
    }

    /// <summary>
    /// Decides whether the payment dialog can open. A history row uses its own CanRecordPayment
    /// flag, a null parameter uses the open sale's details, and any other parameter type is
    /// refused. Nothing opens while the workspace is busy or a payment is being recorded.
    /// </summary>
    private bool CanOpenRecordSalePayment(object? parameter)
    {
        if (IsBusy || IsRecordingSalePayment)
        {
            return false;
        }

        return parameter switch
        {
            SalesHistoryRowViewModel row => row.CanRecordPayment,
            null => ActiveSaleDetails?.CanRecordPayment == true,
            _ => false
        };
    }

    private void OpenRecordSalePayment(object? parameter)
    {
        // Checked again here because the method can be reached without the command's can-execute
        // check.
        if (!CanOpenRecordSalePayment(parameter))
        {
            ShowErrorNotification("Only completed sales with a balance due can receive additional payment.", "Payment unavailable");
            return;
        }

        // The sale id, invoice number and balance are copied into the pending fields.
        // ConfirmRecordSalePaymentAsync and CloseRecordSalePayment work only on these copies.
        if (parameter is SalesHistoryRowViewModel row)
        {
            _pendingRecordPaymentSaleId = row.Id;
            _pendingRecordPaymentInvoiceNumber = row.InvoiceNumber;
            _pendingRecordPaymentBalance = row.BalanceDue;
        }
        else if (ActiveSaleDetails is not null)
        {
            _pendingRecordPaymentSaleId = ActiveSaleDetails.Id;
            _pendingRecordPaymentInvoiceNumber = ActiveSaleDetails.InvoiceNumber;
            _pendingRecordPaymentBalance = ActiveSaleDetails.BalanceDue;
        }
        else
        {
            return;
        }

        // Prefills the full balance using "0.##" in the invariant culture. A balance of 40 becomes
        // "40", 12.5 becomes "12.5" and 3.456 becomes "3.46".
        RecordPaymentAmountText = _pendingRecordPaymentBalance.ToString("0.##", CultureInfo.InvariantCulture);
        RecordPaymentReferenceText = string.Empty;
        SelectedRecordPaymentMethodOption = RecordPaymentMethodOptions.FirstOrDefault();
        ShowRecordSalePaymentDialog = true;
        RaiseRecordPaymentProperties();
    }

    /// <summary>
    /// Hides the dialog and resets every pending payment field. A pending sale id of 0 stops
    /// ConfirmRecordSalePaymentAsync until the dialog is opened again.
    /// </summary>
    private void CloseRecordSalePayment()
    {
        ShowRecordSalePaymentDialog = false;
        _pendingRecordPaymentSaleId = 0;
        _pendingRecordPaymentInvoiceNumber = string.Empty;
        _pendingRecordPaymentBalance = default;
        RecordPaymentAmountText = "0";
        RecordPaymentReferenceText = string.Empty;
        SelectedRecordPaymentMethodOption = RecordPaymentMethodOptions.FirstOrDefault();
        RaiseRecordPaymentProperties();
    }

    /// <summary>
    /// Validates the amount against the pending balance, then records the payment offline first,
    /// online, or in the queue after a connectivity failure. Each successful path ends by calling
    /// CloseRecordSalePayment.
    /// </summary>
    private async Task ConfirmRecordSalePaymentAsync()
    {
        if (_pendingRecordPaymentSaleId <= 0)
        {
            return;
        }

        var amount = ParseMoney(RecordPaymentAmountText);
        if (amount <= 0)
        {
            ShowErrorNotification("Enter a valid payment amount.", "Amount required");
            return;
        }

        // The amount must lie above zero and at most the pending balance. With a balance of 40,
        // both 40 and 0.5 pass, but 40.01 is rejected.
        if (amount > _pendingRecordPaymentBalance)
        {
            ShowErrorNotification("Payment amount cannot exceed the balance due.", "Amount too high");
            return;
        }

        // With no payment method option selected, "cash" is sent.
        var method = SelectedRecordPaymentMethodOption?.Value ?? "cash";
        var request = new SalePaymentRequest
        {
            BranchId = Session.Branch.Id,
            Amount = amount,
            Method = method,
            Reference = string.IsNullOrWhiteSpace(RecordPaymentReferenceText) ? null : RecordPaymentReferenceText.Trim()
        };

        IsRecordingSalePayment = true;
        RaiseCatalogCommandStates();

        try
        {
            await RunBusyAsync(async () =>
            {
                if (ShouldSaveMutationOfflineFirst())
                {
                    // The payment is queued, then applied to the visible sale so its balance
                    // reflects the payment before sync.
                    await QueueSalePaymentAsync(_pendingRecordPaymentSaleId, request, _pendingRecordPaymentInvoiceNumber);
                    ApplyQueuedPaymentToVisibleSale(_pendingRecordPaymentSaleId, amount, method, request.Reference);
                    ShowSuccessNotification("Payment saved offline and will upload during sync.", "Payment queued");
                    // The status text is set before CloseRecordSalePayment because that call
                    // clears _pendingRecordPaymentInvoiceNumber.
                    StatusMessage = "Payment for " + _pendingRecordPaymentInvoiceNumber + " was queued for sync.";
                    CloseRecordSalePayment();
                    return;
                }

                try
                {
                    var result = await _salesHistoryService.RecordPaymentAsync(
                        Session,
                        Configuration,
                        _pendingRecordPaymentSaleId,
                        request);

                    // When the server returns the updated sale, its details and cached history row
                    // are replaced before the history list reloads.
                    if (result.Sale is not null)
                    {
                        ApplyActiveSaleDetails(result.Sale);
                        await SaveCachedSalesHistoryRowAsync(CreateSalesHistoryRow(result.Sale));
                    }

                    ShowRecordSalePaymentDialog = false;
                    // The history list reloads before CloseRecordSalePayment clears the pending
                    // fields, so the status line can still name the invoice.
                    await LoadSalesHistoryAsync(false);
                    ShowSuccessNotification(result.Message ?? "Payment recorded successfully.", "Payment recorded");
                    StatusMessage = "Payment was recorded for " + _pendingRecordPaymentInvoiceNumber + ".";
                    CloseRecordSalePayment();
                }
                catch (Exception ex) when (ShouldUseQueuedOfflineFallback(ex))
                {
                    await QueueSalePaymentAsync(_pendingRecordPaymentSaleId, request, _pendingRecordPaymentInvoiceNumber);
                    ApplyQueuedPaymentToVisibleSale(_pendingRecordPaymentSaleId, amount, method, request.Reference);
                    SetOperationalConnectivity(false);
                    ShowSuccessNotification("Network unavailable, so the payment was saved offline for sync.", "Payment queued");
                    StatusMessage = "Payment for " + _pendingRecordPaymentInvoiceNumber + " was queued for sync.";
                    CloseRecordSalePayment();
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(
                        NormalizeDesktopMessage(ex.Message, "Payment could not be recorded."),
                        "Payment failed");
                }
            });
        }
        finally
        {
            IsRecordingSalePayment = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// Stages a sale for voiding and opens the confirmation. Rows whose CanVoid is false are
    /// refused with a message.
    /// </summary>
    private void VoidSaleHistory(SalesHistoryRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        if (!row.CanVoid)
        {
            ShowErrorNotification("Only completed sales can be voided.", "Void unavailable");
            return;
        }

        PendingVoidSale = row;
        ShowVoidSaleConfirmation = true;
        RaiseCatalogCommandStates();
        // The prompt is worded from ShouldSaveMutationOfflineFirst as it stands when the dialog
        // opens, telling the user whether the void will be queued or run at once.
        StatusMessage = ShouldSaveMutationOfflineFirst()
            ? "Ready to queue void for " + row.InvoiceNumber + ". Stock will reconcile during sync."
            : "Ready to void " + row.InvoiceNumber + ".";
    }

    /// <summary>
    /// Returns the history row for the open sale details. If that sale is not in the loaded rows,
    /// it builds a stand-alone row from the details. That row's item count comes from
    /// SaleDetailItems and its profit is set to zero. It returns null when no sale details are
    /// open.
    /// </summary>
    private SalesHistoryRowViewModel? ResolveActiveSaleHistoryRow()
    {
        if (ActiveSaleDetails is null)
        {
            return null;
        }

        var matched = SalesHistoryRows.FirstOrDefault(row => row.Id == ActiveSaleDetails.Id);
        if (matched is not null)
        {
            return matched;
        }

        return new SalesHistoryRowViewModel(
            new SalesHistoryRowDto
            {
                Id = ActiveSaleDetails.Id,
                InvoiceNumber = ActiveSaleDetails.InvoiceNumber,
                CreatedAt = ActiveSaleDetails.CreatedAtIso,
                CustomerName = ActiveSaleDetails.CustomerName,
                UserName = ActiveSaleDetails.CashierName,
                ItemCount = SaleDetailItems.Count,
                TotalAmount = ActiveSaleDetails.TotalAmount,
                PaidAmount = ActiveSaleDetails.PaidAmount,
                ProfitAmount = 0m,
                Status = ActiveSaleDetails.StatusText,
                PaymentStatus = ActiveSaleDetails.PaymentStatusValue,
                PaymentMethod = ActiveSaleDetails.PaymentMethodValue
            },
            FormatMoney,
            _themePalette,
            false,
            false);
    }

    /// <summary>
    /// Ignored while a void is in progress, so the confirmation and PendingVoidSale stay in place
    /// until ConfirmVoidSaleAsync finishes.
    /// </summary>
    private void CancelVoidSale()
    {
        if (IsVoidingSale)
        {
            return;
        }

        ShowVoidSaleConfirmation = false;
        PendingVoidSale = null;
        RaiseCatalogCommandStates();
    }

    /// <summary>
    /// Voids the staged sale. Offline-first and connectivity-fallback paths queue the void and mark
    /// the visible sale locally. The online path calls the sales history service and then reloads
    /// sales history and the catalog.
    /// </summary>
    private async Task ConfirmVoidSaleAsync()
    {
        // Captured before any await so the sale being voided is fixed even though PendingVoidSale
        // is cleared partway through.
        var sale = PendingVoidSale;
        if (sale is null || sale.Id <= 0)
        {
            return;
        }

        IsVoidingSale = true;
        RaiseCatalogCommandStates();

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        await QueueSaleVoidAsync(sale.Id, sale.InvoiceNumber);
                        ApplyQueuedVoidToVisibleSale(sale.Id);
                        ShowVoidSaleConfirmation = false;
                        PendingVoidSale = null;
                        ShowSuccessNotification("Sale void saved offline and will upload during sync.", "Void queued");
                        StatusMessage = sale.InvoiceNumber + " void was queued for sync.";
                        return;
                    }

                    var result = await _salesHistoryService.VoidSaleAsync(
                        Session,
                        Configuration,
                        sale.Id,
                        Session.Branch.Id);

                    // The confirmation is closed as soon as the server accepts the void, before
                    // the slower history and catalog reloads.
                    ShowVoidSaleConfirmation = false;
                    PendingVoidSale = null;

                    if (result.Sale is not null)
                    {
                        ApplyActiveSaleDetails(result.Sale);
                        await SaveCachedSalesHistoryRowAsync(CreateSalesHistoryRow(result.Sale));
                    }

                    await LoadSalesHistoryAsync(false);
                    // The catalog is reloaded after the history because a void can change stock
                    // levels, which the status message reports as restored.
                    await RefreshCatalogAfterMutationAsync();

                    ShowSuccessNotification(result.Message ?? "Sale voided successfully.", "Sale voided");
                    StatusMessage = sale.InvoiceNumber + " was voided and stock was restored.";
                }
                catch (Exception ex) when (ShouldUseQueuedOfflineFallback(ex))
                {
                    await QueueSaleVoidAsync(sale.Id, sale.InvoiceNumber);
                    ApplyQueuedVoidToVisibleSale(sale.Id);
                    ShowVoidSaleConfirmation = false;
                    PendingVoidSale = null;
                    SetOperationalConnectivity(false);
                    ShowSuccessNotification("Network unavailable, so the sale void was saved offline for sync.", "Void queued");
                    StatusMessage = sale.InvoiceNumber + " void was queued for sync.";
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(
                        NormalizeDesktopMessage(ex.Message, "Sale could not be voided."),
                        "Void failed");
                }
            });
        }
        finally
        {
            IsVoidingSale = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// A null _editingCategoryId marks the composer as creating a new category rather than editing
    /// one.
    /// </summary>
    private void OpenCategoryComposer()
    {
        _editingCategoryId = null;
        ResetCategoryComposer();
        ShowCategoryComposer = true;
        RaiseCategoryComposerProperties();
    }
}
