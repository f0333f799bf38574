/*
 * Builds printable report tables and their column headers for the active report, and runs the
 * workspace's refresh, heartbeat, checkout, held-sale and purchase flows, choosing on each call
 * between the hosted server and the local database. Most hosted calls share one pattern: when
 * ShouldStayLocalOnly is set they read cached snapshots instead; otherwise they call the service,
 * call SetOperationalConnectivity(true) and save a snapshot locally, and on an exception that
 * ShouldUseLocalFallback accepts they mark connectivity false and fall back to cached data.
 * Refresh, sale and hold work runs inside RunBusyAsync, and LoadLocalCollectionsAsync is called
 * after changes so locally queued items appear in the lists. Paging fields such as
 * _purchaseCurrentPage are set before a load and then replaced by the page the server reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using SkiaSharp;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Each row becomes six cells in a fixed order (Primary, Secondary, three metrics, Status),
    /// lining up with the six headers that GetReportTableHeaders returns for every key and kind.
    /// </summary>
    private ReportPrintTable BuildReportPrintTable(ReportTableKind kind, string title, IReadOnlyList<ReportTableRowViewModel> rows)
    {
        return new ReportPrintTable
        {
            Title = title,
            Headers = GetReportTableHeaders(kind),
            Rows = rows.Select(row => (IReadOnlyList<string>)new[] { row.Primary, row.Secondary, row.MetricOne, row.MetricTwo, row.MetricThree, row.Status })
                .ToList()
        };
    }

    /// <summary>
    /// Special cases are tested first: for "inventory" the Primary and Secondary kinds get product
    /// columns and Tertiary gets category summary columns, and for "consolidated" the Secondary
    /// kind gets per-branch stock columns. Any other combination uses the per-report switch, and an
    /// unrecognised key gets generic headers.
    /// </summary>
    private IReadOnlyList<string> GetReportTableHeaders(ReportTableKind kind)
    {
        if (ActiveReportKey == "inventory" && kind == ReportTableKind.Primary)
        {
            return new[] { "Product", "Category", "Stock", "Min Level", "Stock Value", "Status" };
        }

        if (ActiveReportKey == "inventory" && kind == ReportTableKind.Secondary)
        {
            return new[] { "Product", "Category", "Stock", "Min Level", "Stock Value", "Status" };
        }

        if (ActiveReportKey == "inventory" && kind == ReportTableKind.Tertiary)
        {
            // The tertiary inventory table is summarised per category rather than per product.
            return new[] { "Category", "Products", "Total Stock", "Stock Value", "Low Stock", "Status" };
        }

        if (ActiveReportKey == "consolidated" && kind == ReportTableKind.Secondary)
        {
            // For consolidated reports the secondary table shows stock figures per branch instead
            // of the sales figures used by the switch below.
            return new[] { "Branch", "Products", "Quantity", "Low Stock", "Stock Value", "Status" };
        }

        // Reached only when none of the special cases above matched, for example "consolidated"
        // with the Primary kind, which gets the sales and expenses columns.
        return ActiveReportKey switch
        {
            "sales" => new[] { "Period", "Transactions", "Total Sales", "Collected Cash", "Balance Due", "Status" },
            "inventory" => new[] { "Product", "Category", "Stock", "Min Level", "Stock Value", "Status" },
            "expiry" => new[] { "Product / Batch", "SKU / Category", "Qty Left", "Expiry Date", "Value", "Status" },
            "products" => new[] { "Product", "Category / SKU", "Stock", "Selling Price", "Estimated Profit", "Status" },
            "fast_slow" => new[] { "Product", "Category / SKU", "Current Stock", "Min Level", "Days of Stock", "Movement" },
            "users" => new[] { "Cashier", "Role", "Transactions", "Revenue", "Average Sale", "Status" },
            "consolidated" => new[] { "Branch", "Workspace", "Transactions", "Sales", "Expenses", "Status" },
            _ => new[] { "Report Item", "Detail", "Count / Qty", "Value", "Result", "Status" }
        };
    }

    /// <summary>
    /// Every report key, including unrecognised ones, maps to true, and kind is not read.
    /// </summary>
    private bool ShouldShowReportStatusBadge(ReportTableKind kind)
    {
        return ActiveReportKey switch
        {
            "sales" => true,
            "products" => true,
            "inventory" => true,
            "expiry" => true,
            "fast_slow" => true,
            "users" => true,
            "consolidated" => true,
            _ => true
        };
    }

    /// <summary>
    /// In local-only mode the cached snapshot (or a fallback built from _posContext) is applied and
    /// local collections are reloaded, whatever force says. Otherwise the fetch is skipped when
    /// force is false and units, item types and serial tracking options are all non-empty; any one
    /// empty list triggers a fetch.
    /// </summary>
    private async Task EnsureCatalogContextLoadedAsync(bool force = false, bool incremental = false)
    {
        if (ShouldStayLocalOnly)
        {
            await ApplyCachedOrFallbackCatalogContextAsync();
            await LoadLocalCollectionsAsync();
            return;
        }

        if (!force && CatalogUnits.Count > 0 && ProductItemTypes.Count > 0 && SerialTrackingModeOptions.Count > 0)
        {
            return;
        }

        // With incremental set, the stored "catalog_context" cursor is sent as since so only
        // changes are requested; otherwise null asks for the full context.
        var since = incremental
            ? await _localDatabaseService.GetSyncCursorAsync(Session, "catalog_context")
            : null;
        var context = await _catalogService.GetContextAsync(Session, Configuration, since: since);
        ApplyCatalogContext(context);
        // The snapshot is saved after applying it so later offline starts can read it through
        // ApplyCachedOrFallbackCatalogContextAsync.
        await _localDatabaseService.SaveCatalogContextSnapshotAsync(Session, context);
        if (incremental)
        {
            // The cursor is advanced only after the snapshot write completes, so a failed write
            // leaves the old cursor and the same changes are requested next time.
            await SaveSyncCursorFromGeneratedAtAsync("catalog_context", context.GeneratedAt);
        }
    }

    private async Task ApplyCachedOrFallbackCatalogContextAsync()
    {
        // The snapshot is looked up by session and the current branch id; when none exists the
        // fallback context derived from _posContext is applied instead.
        var cachedContext = await _localDatabaseService.GetCatalogContextSnapshotAsync(Session, Session.Branch.Id);
        ApplyCatalogContext(cachedContext ?? CreateFallbackCatalogContext(_posContext));
    }

    private async Task SaveSyncCursorFromGeneratedAtAsync(string channel, string? generatedAt)
    {
        // When ParseDate yields null for GeneratedAt, the current UTC time becomes the cursor, so
        // the next incremental fetch starts from now.
        var cursor = ParseDate(generatedAt) ?? DateTimeOffset.UtcNow;
        await _localDatabaseService.SaveSyncCursorAsync(Session, channel, cursor);
    }

    /// <summary>
    /// The dashboard summary request serves only as a reachability probe; its result is discarded
    /// and true is returned only when it succeeds. manualSync lets the probe run even in local-only
    /// mode. Each branch updates SyncConnectionText and raises change notifications for both
    /// brushes so bindings re-read them.
    /// </summary>
    private async Task<bool> ProbeHostedConnectionAsync(bool manualSync = false)
    {
        if (ShouldStayLocalOnly && !manualSync)
        {
            IsHostedConnectionAvailable = false;
            SyncConnectionText = IsOfflineMode
                ? "Offline session active. Manual sync requires signing in online first."
                : "Offline Mode is active. Use manual Sync only when you are ready to connect.";
            RaisePropertyChanged(nameof(SyncConnectionBrush));
            RaisePropertyChanged(nameof(SyncConnectionBackgroundBrush));
            return false;
        }

        try
        {
            await _dashboardService.GetSummaryAsync(Session, Configuration, Session.Branch.Id);
            SetOperationalConnectivity(true);
            IsHostedConnectionAvailable = true;
            SyncConnectionText = "Hosted server reachable. Sync can continue.";
            RaisePropertyChanged(nameof(SyncConnectionBrush));
            RaisePropertyChanged(nameof(SyncConnectionBackgroundBrush));
            return true;
        }
        catch (Exception exception) when (ShouldUseLocalFallback(exception))
        {
            SetOperationalConnectivity(false);
            IsHostedConnectionAvailable = false;
            SyncConnectionText = "Hosted server unavailable. Reconnect to sync this workstation.";
            RaisePropertyChanged(nameof(SyncConnectionBrush));
            RaisePropertyChanged(nameof(SyncConnectionBackgroundBrush));
            return false;
        }
        catch (Exception exception)
        {
            IsHostedConnectionAvailable = false;
            SyncConnectionText = NormalizeDesktopMessage(exception.Message, "Hosted connection could not be confirmed.");
            RaisePropertyChanged(nameof(SyncConnectionBrush));
            RaisePropertyChanged(nameof(SyncConnectionBackgroundBrush));
            return false;
        }
    }

    private async Task RefreshAsync()
    {
        await RunBusyAsync(async () =>
        {
            // Local-only mode skips the hosted attempt entirely and is handled like a failed
            // hosted refresh.
            var refreshedHostedData = ShouldStayLocalOnly ? false : await TryRefreshHostedStateAsync(force: true);
            if (!refreshedHostedData)
            {
                // Each cache is applied only when present, so a missing cache leaves the current
                // dashboard or POS values untouched.
                var cachedSummary = await _dashboardService.GetCachedSummaryAsync(Session, Session.Branch.Id);
                if (cachedSummary is not null)
                {
                    ApplyDashboardSummary(cachedSummary);
                }

                var cachedContext = await _posService.GetCachedContextAsync(Session, Session.Branch.Id);
                if (cachedContext is not null)
                {
                    ApplyPosContext(cachedContext);
                }

                await ApplyCachedOrFallbackCatalogContextAsync();
            }
            else
            {
                // force: true re-fetches the full catalog context even when its lists are already
                // populated.
                await EnsureCatalogContextLoadedAsync(force: true);
            }

            var status = await _localDatabaseService.GetStatusAsync();
            // The stored status is what RefreshHeartbeatAsync later sends with the heartbeat.
            _localDatabaseStatus = status;
            await LoadLocalCollectionsAsync();
            // Module lists reload only after a successful hosted refresh and only for views that
            // are open; false keeps the current page, while sales history uses its default and
            // returns to page 1.
            if (refreshedHostedData && IsSalesHistoryModule && !IsSaleDetailsOpen)
            {
                await LoadSalesHistoryAsync();
            }
            if (refreshedHostedData && IsPurchasesModule && IsPurchaseListOpen)
            {
                await LoadPurchasesAsync(false);
            }
            if (refreshedHostedData && IsSuppliersModule && IsSuppliersListOpen)
            {
                await LoadSuppliersAsync(false);
            }
            if (refreshedHostedData && IsExpensesModule)
            {
                await LoadExpensesAsync(false);
            }
            if (refreshedHostedData && IsPaymentsModule)
            {
                await LoadPaymentsAsync(false);
            }
            if (refreshedHostedData && IsTransfersModule && IsTransferListOpen)
            {
                await LoadTransfersAsync(false);
            }
            RaiseDashboardProperties();
            // A status message is set only on the cached path; on success the messages set by the
            // loaders above remain.
            if (!refreshedHostedData)
            {
                StatusMessage = "Hosted server unavailable. Workstation refreshed from cached data and local queue.";
            }
        });
    }

    /// <summary>
    /// Validation runs before any busy state is set; a failure is shown both as a notification and
    /// in StatusMessage.
    /// </summary>
    private async Task CompleteSaleAsync()
    {
        var validationError = ValidateSaleSubmission();
        if (validationError is not null)
        {
            ShowErrorNotification(validationError, "Sale not completed");
            StatusMessage = validationError;
            return;
        }

        // The finally block clears IsCompletingSale and re-raises command states even if the busy
        // work throws, so sale commands are not left disabled.
        IsCompletingSale = true;
        RaiseCatalogCommandStates();
        try
        {
            await RunBusyAsync(async () =>
            {
                var request = BuildSaleRequest();
                // The prefix is "Offline mode is on. " when offline save mode is enabled outside
                // an offline session, else "Hosted server unavailable. " when hosted operations
                // are possible, else null. For example, with OfflineSaveModeEnabled true,
                // IsOfflineMode false and hosted operations possible, the prefix is "Offline mode
                // is on. " and forceOffline is false.
                if (ShouldSavePosOfflineFirst())
                {
                    await QueueSaleOfflineAsync(
                        request,
                        OfflineSaveModeEnabled && !IsOfflineMode
                            ? "Offline mode is on. "
                            : CanAttemptHostedOperations() ? "Hosted server unavailable. " : null,
                        forceOffline: IsOfflineMode || !CanAttemptHostedOperations());
                }
                else if (!await TryCompleteSaleOnlineAsync(request))
                {
                    // An online attempt that returns false is queued locally with forceOffline
                    // set.
                    await QueueSaleOfflineAsync(request, CanAttemptHostedOperations() ? "Hosted server unavailable. " : null, forceOffline: true);
                }
                // After either path the cart, customer, discount and paid amount are reset to
                // their defaults before local collections reload.
                Cart.Clear();
                SelectedCustomer = null;
                DiscountType = "fixed";
                DiscountValueText = "0";
                PaidAmountText = "0";
                await LoadLocalCollectionsAsync();
                RaiseMoneyProperties();
                // Command availability depends on the cart, which is now empty, so each command
                // re-evaluates CanExecute.
                _completeSaleCommand.RaiseCanExecuteChanged();
                _holdSaleCommand.RaiseCanExecuteChanged();
                _printThermalCommand.RaiseCanExecuteChanged();
                _printPdfCommand.RaiseCanExecuteChanged();
            });
        }
        finally
        {
            IsCompletingSale = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// Mirrors CompleteSaleAsync without validation; the paid amount is not reset here because a
    /// held sale keeps no payment.
    /// </summary>
    private async Task HoldSaleAsync()
    {
        IsHoldingSale = true;
        RaiseCatalogCommandStates();
        try
        {
            await RunBusyAsync(async () =>
            {
                if (ShouldSavePosOfflineFirst())
                {
                    await StoreHeldSaleOfflineAsync(
                        OfflineSaveModeEnabled && !IsOfflineMode
                            ? "Offline mode is on. "
                            : CanAttemptHostedOperations() ? "Hosted server unavailable. " : null,
                        forceOffline: IsOfflineMode || !CanAttemptHostedOperations());
                }
                else if (!await TryHoldSaleOnlineAsync())
                {
                    await StoreHeldSaleOfflineAsync(CanAttemptHostedOperations() ? "Hosted server unavailable. " : null, forceOffline: true);
                }
                Cart.Clear();
                SelectedCustomer = null;
                DiscountType = "fixed";
                DiscountValueText = "0";
                await LoadLocalCollectionsAsync();
                RaiseMoneyProperties();
            });
        }
        finally
        {
            IsHoldingSale = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// Local held sales are restored from their snapshot and then deleted; server held sales need a
    /// TransactionId, and a held item without one is ignored.
    /// </summary>
    private async void RecallHeldSale(object? parameter)
    {
        if (parameter is HeldTransactionViewModel held)
        {
            if (held.IsLocal)
            {
                // The cart is restored before the snapshot is deleted and the item removed from
                // LocalHeldTransactions.
                RestoreCart(held.CartLines);
                await _localDatabaseService.DeleteHeldSaleSnapshotAsync(Session, held.Key);
                LocalHeldTransactions.Remove(held);
                StatusMessage = "Local held sale restored.";
                return;
            }

            if (held.TransactionId is null)
            {
                return;
            }

            try
            {
                var result = await _posService.RecallHeldTransactionAsync(Session, Configuration, held.TransactionId.Value, Session.Branch.Id);
                SetOperationalConnectivity(true);
                RestoreCart(result.Cart);
                // The held item leaves ServerHeldTransactions only after the server recall
                // succeeds; on failure it stays listed.
                ServerHeldTransactions.Remove(held);
                StatusMessage = "Server held sale restored to cart.";
            }
            catch (Exception exception) when (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                StatusMessage = "Hosted server unavailable. Only locally cached held sales can be restored right now.";
            }
            catch (Exception exception)
            {
                StatusMessage = exception.Message;
            }
        }
    }

    /// <summary>
    /// Without a registered device there is no Uuid to send, so nothing happens.
    /// </summary>
    private async Task RefreshHeartbeatAsync()
    {
        if (Session.Device is null)
        {
            return;
        }

        await RunBusyAsync(async () =>
        {
            try
            {
                // Approved offline work is synced and local collections are reloaded before the
                // heartbeat, which carries the _localDatabaseStatus stored by RefreshAsync.
                var syncResult = await _workstationSyncService.SyncApprovedOfflineWorkAsync(Session, Configuration);
                await LoadLocalCollectionsAsync();
                var heartbeat = await _deviceAccessService.SendHeartbeatAsync(Session, Configuration, Session.Device.Uuid, _localDatabaseStatus);
                if (heartbeat?.OfflineSession is not null)
                {
                    // The offline policy is created first when absent so the returned offline
                    // session has somewhere to be stored.
                    Session.OfflinePolicy ??= new OfflinePolicyDto();
                    Session.OfflinePolicy.Session = heartbeat.OfflineSession;
                }
                Session.LastSyncedAt = DateTimeOffset.UtcNow;
                SetOperationalConnectivity(true);
                // The sync summary is prefixed only when the sync reported changes.
                StatusMessage = syncResult.HasChanges
                    ? $"{syncResult.Summary} / heartbeat sent successfully at {DateTime.Now:t}."
                    : $"Heartbeat sent successfully at {DateTime.Now:t}.";
                RaiseDashboardProperties();
            }
            catch (Exception exception) when (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                await LoadLocalCollectionsAsync();
                StatusMessage = "Hosted server is unavailable. The local queue will sync automatically when the connection returns.";
            }
        });
    }

    private async Task LoadSalesHistoryAsync(bool resetPage = true)
    {
        // Local-only mode shows just the local pending sales merged into the current list, without
        // a hosted request.
        if (ShouldStayLocalOnly)
        {
            MergeLocalSalesHistoryIntoSalesHistory();
            RefreshSalesHistoryFilter();
            StatusMessage = "Showing local pending sales from this workstation. Hosted sales will refresh after reconnection.";
            return;
        }

        // The date range is validated before the page reset, so an invalid range keeps the current
        // page and skips the request.
        if (!TryNormalizeSalesDateRange(out var normalizedDateFrom, out var normalizedDateTo, out var validationError))
        {
            ShowErrorNotification(validationError, "Invalid date range");
            return;
        }

        if (resetPage)
        {
            _salesHistoryCurrentPage = 1;
        }

        try
        {
            IsSalesHistoryLoading = true;
            // Page and per-page are clamped to at least 1; for example a current page of 0 is sent
            // as 1.
            var history = await _salesHistoryService.GetHistoryAsync(Session, Configuration, new SalesHistoryQuery
            {
                DateFrom = normalizedDateFrom,
                DateTo = normalizedDateTo,
                Status = SelectedSalesStatusFilter?.Value ?? string.Empty,
                Search = SalesHistorySearchText.Trim(),
                Page = Math.Max(1, _salesHistoryCurrentPage),
                PerPage = Math.Max(1, _salesHistoryPerPage)
            });

            _salesHistory = history;
            // The server's pagination replaces the local values, clamped the same way.
            _salesHistoryCurrentPage = Math.Max(1, history.Pagination.CurrentPage);
            _salesHistoryPerPage = Math.Max(1, history.Pagination.PerPage);

            SalesHistoryRows.Clear();
            foreach (var sale in history.Sales)
            {
                SalesHistoryRows.Add(new SalesHistoryRowViewModel(sale, FormatMoney, _themePalette, false, false));
                // Each hosted sale is also written to the local cache as it is added to the rows.
                await SaveCachedSalesHistoryRowAsync(sale);
            }

            // Local pending sales are merged in after the hosted rows, then the filter is
            // reapplied to the combined list.
            MergeLocalSalesHistoryIntoSalesHistory();
            RefreshSalesHistoryFilter();
            SetOperationalConnectivity(true);
            StatusMessage = $"Loaded {history.Pagination.TotalRecords:N0} sales record(s) from the hosted workspace.";
        }
        catch (Exception exception)
        {
            // Every failure ends in a notification; connectivity is marked false only for
            // connectivity-class failures.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Sales history could not be loaded."), "Sales history unavailable");
        }
        finally
        {
            IsSalesHistoryLoading = false;
        }
    }

    private async Task LoadPurchasesAsync(bool resetPage = true)
    {
        // Local-only mode shows the cached snapshot, or an empty successful envelope when none
        // exists, plus queued local orders.
        if (ShouldStayLocalOnly)
        {
            if (resetPage)
            {
                _purchaseCurrentPage = 1;
            }

            LoadPurchaseRowsFromEnvelope(await _localDatabaseService.GetPurchaseSnapshotAsync(Session, Session.Branch.Id)
                ?? new PurchaseListEnvelope { Success = true });
            await LoadLocalCollectionsAsync();
            RaisePurchaseProperties();
            StatusMessage = "Showing cached and queued purchase orders from this workstation.";
            return;
        }

        if (resetPage)
        {
            _purchaseCurrentPage = 1;
        }

        try
        {
            IsPurchasesLoading = true;
            var envelope = await _purchaseService.GetPurchasesAsync(Session, Configuration, new PurchaseListQuery
            {
                Search = PurchaseSearchText.Trim(),
                Page = Math.Max(1, _purchaseCurrentPage),
                PerPage = Math.Max(1, _purchasePerPage)
            });

            _purchaseList = envelope;
            _purchaseCurrentPage = Math.Max(1, envelope.Pagination.CurrentPage);
            _purchasePerPage = Math.Max(1, envelope.Pagination.PerPage);
            LoadPurchaseRowsFromEnvelope(envelope);
            // The snapshot is saved after the rows are loaded so offline views can show this page
            // later.
            await _localDatabaseService.SavePurchaseSnapshotAsync(Session, envelope);
            await LoadLocalCollectionsAsync();
            RefreshPurchaseFilter();
            SetOperationalConnectivity(true);
            StatusMessage = $"Loaded {envelope.Pagination.TotalRecords:N0} purchase order(s) from the hosted workspace.";
        }
        catch (Exception exception)
        {
            // Connectivity-class failures fall back to the cached snapshot and return without a
            // notification; the finally block still clears the loading flag.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                LoadPurchaseRowsFromEnvelope(await _localDatabaseService.GetPurchaseSnapshotAsync(Session, Session.Branch.Id)
                    ?? new PurchaseListEnvelope { Success = true });
                await LoadLocalCollectionsAsync();
                StatusMessage = "Hosted purchases are unavailable. Showing cached and queued purchase orders.";
                return;
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Purchases could not be loaded."), "Purchases unavailable");
        }
        finally
        {
            IsPurchasesLoading = false;
        }
    }

    private async Task LoadPurchaseContextAsync()
    {
        if (ShouldStayLocalOnly)
        {
            // Local-only mode derives purchase suppliers from the supplier rows already loaded and
            // products from the catalog.
            SyncPurchaseSuppliersFromSupplierRows();
            SyncPurchaseProductsFromCatalog();
            return;
        }
        else
        {
            try
            {
                var context = await _purchaseService.GetContextAsync(Session, Configuration);

                PurchaseSuppliers.Clear();
                foreach (var supplier in context.Suppliers)
                {
                    PurchaseSuppliers.Add(new PurchaseSupplierViewModel(supplier));
                }

                // The supplier snapshot is a single page built from the context, with each
                // supplier marked "active" and PerPage at least 20: 7 suppliers give PerPage 20,
                // 35 suppliers give 35.
                var supplierSnapshot = new SupplierListEnvelope
                {
                    Success = true,
                    Suppliers = context.Suppliers.Select(supplier => new SupplierRowDto
                    {
                        Id = supplier.Id,
                        Uuid = supplier.Uuid,
                        Name = supplier.Name,
                        Status = "active"
                    }).ToList(),
                    Pagination = new SupplierPaginationDto
                    {
                        CurrentPage = 1,
                        PerPage = Math.Max(20, context.Suppliers.Count),
                        TotalRecords = context.Suppliers.Count,
                        TotalPages = 1
                    }
                };
                await _localDatabaseService.SaveSupplierSnapshotAsync(Session, supplierSnapshot);

                PurchaseProducts.Clear();
                foreach (var product in context.Products)
                {
                    PurchaseProducts.Add(new PurchaseProductViewModel(product, FormatMoney));
                }
            }
            catch (Exception exception) when (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                var supplierSnapshot = await _localDatabaseService.GetSupplierSnapshotAsync(Session, Session.Branch.Id);
                if (supplierSnapshot is not null)
                {
                    LoadSupplierRowsFromEnvelope(supplierSnapshot);
                }

                SyncPurchaseSuppliersFromSupplierRows();
                SyncPurchaseProductsFromCatalog();
            }
        }

        // Reached after the online or fallback path; other exceptions propagate to the caller,
        // which OpenPurchaseCreateAsync catches.
        RefreshPurchaseProductFilter();
        // An existing selection is kept; otherwise the first supplier is chosen, or null when the
        // list is empty.
        SelectedPurchaseSupplier ??= PurchaseSuppliers.FirstOrDefault();
    }

    private async Task ChangePurchasePageAsync(int delta)
    {
        // The next page comes from the last loaded envelope's pagination; for example current page
        // 3 of 3 with delta +1 gives 4, which is out of range, so nothing loads.
        var nextPage = _purchaseList.Pagination.CurrentPage + delta;
        if (nextPage < 1 || nextPage > PurchaseTotalPages)
        {
            return;
        }

        _purchaseCurrentPage = nextPage;
        await LoadPurchasesAsync(false);
    }

    private async Task OpenPurchaseCreateAsync()
    {
        try
        {
            // The context loads before the composer resets, so a failed load leaves the current
            // view and composer unchanged.
            await LoadPurchaseContextAsync();
            ResetPurchaseComposer();
            _isPurchaseCreateOpen = true;
            _isPurchaseDetailsOpen = false;
            RaisePurchaseProperties();
        }
        catch (Exception exception)
        {
            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Purchase setup data could not be loaded."), "Purchase setup unavailable");
        }
    }

    private void BackToPurchaseList()
    {
        _isPurchaseCreateOpen = false;
        _isPurchaseDetailsOpen = false;
        ActivePurchaseDetails = null;
        RaisePurchaseProperties();
        // The list reloads from page 1 only when it is empty and hosted access is allowed; the
        // call is not awaited, so this method returns before rows arrive.
        if (PurchaseRows.Count == 0 && !ShouldStayLocalOnly)
        {
            _ = LoadPurchasesAsync();
        }
    }

    private void ResetPurchaseComposer()
    {
        PurchaseReferenceText = string.Empty;
        PurchaseAmountPaidText = "0";
        PurchaseNotesText = string.Empty;
        PurchaseProductSearchText = string.Empty;
        // The composer starts at today's date with the first status and payment options, or null
        // when an option list is empty.
        PurchaseDate = new DateTimeOffset(DateTime.Today);
        SelectedPurchaseStatusOption = PurchaseStatusOptions.FirstOrDefault();
        SelectedPurchasePaymentMethodOption = PurchasePaymentMethodOptions.FirstOrDefault();
        SelectedPurchaseProduct = null;
        PurchaseOrderItems.Clear();
        RaisePurchaseProperties();
    }

    private void AddSelectedPurchaseItem()
    {
        if (SelectedPurchaseProduct is null)
        {
            return;
        }

        // Adding a product already on the order raises its quantity by 1 instead of adding a
        // second line, formatted invariantly with up to four decimals, so 2.5 becomes "3.5".
        var existing = PurchaseOrderItems.FirstOrDefault(item => item.ProductId == SelectedPurchaseProduct.Id);
        if (existing is not null)
        {
            existing.QuantityText = (existing.Quantity + 1).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            // RaisePurchaseProperties is passed in so the item can trigger a refresh of the order
            // totals when it changes.
            PurchaseOrderItems.Add(new PurchaseOrderItemViewModel(SelectedPurchaseProduct, FormatMoney, RaisePurchaseProperties));
        }

        // The selection and search text are cleared so the next product starts from an empty
        // search.
        SelectedPurchaseProduct = null;
        PurchaseProductSearchText = string.Empty;
        RaisePurchaseProperties();
    }

    private void RemovePurchaseItem(PurchaseOrderItemViewModel? item)
    {
        // A null item is ignored.
        if (item is null)
        {
            return;
        }

        PurchaseOrderItems.Remove(item);
        RaisePurchaseProperties();
    }
}
