/*
 * Declares the contracts the desktop client codes against. One is a local store and six cover
 * server-backed work: point of sale, payments, printing, sales history, purchases and suppliers.
 * In the local store, the snapshot Save methods from dashboard through transfers each pair with a
 * Get. That Get takes the same session plus an optional branch id and returns a nullable envelope,
 * so callers must handle an absent snapshot. Every server-backed method takes both a
 * DesktopSession and a PublicConfigEnvelope, except printer listing, the two report methods and
 * IPosService.GetCachedContextAsync. All methods are asynchronous and take an optional
 * cancellation token.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

/// <summary>
/// Persistence contract for the workstation: cached server data, device bootstrap data, sync
/// cursors, offline login, offline and held sales, queued mutations, receipts and the printer
/// profile.
/// </summary>
public interface ILocalDatabaseService
{
    /// <summary>
    /// Returns a non-null status, unlike GetStatusAsync at the end of this contract, whose result
    /// is nullable.
    /// </summary>
    Task<LocalDatabaseStatus> InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores the session itself; this contract has no matching getter, so reading it back happens
    /// elsewhere or not at all.
    /// </summary>
    Task SaveSessionSnapshotAsync(
        DesktopSession session,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Keyed by a session, whereas the hosted configuration below is keyed by base URL and an
    /// optional workspace slug.
    /// </summary>
    Task SaveBranchConfigurationAsync(
        DesktopSession session,
        BranchConfigEnvelope configuration,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Needs no session, only a base URL and optional workspace slug, so it can be called before
    /// any sign-in exists.
    /// </summary>
    Task SaveHostedConfigurationAsync(
        string baseUrl,
        PublicConfigEnvelope configuration,
        string? workspaceSlug = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Save and Get take the same key values (base URL, device uuid, optional workspace slug), and
    /// the Get result is nullable.
    /// </summary>
    Task SaveDeviceBootstrapAsync(
        string baseUrl,
        string deviceUuid,
        DeviceBootstrapPayloadDto payload,
        string? workspaceSlug = null,
        CancellationToken cancellationToken = default);

    Task<DeviceBootstrapPayloadDto?> GetDeviceBootstrapAsync(
        string baseUrl,
        string deviceUuid,
        string? workspaceSlug = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// From here through transfers each pair has one shape: Save takes the session and a whole
    /// envelope, and Get takes the session plus an optional branch id.
    /// </summary>
    Task SaveDashboardSnapshotAsync(
        DesktopSession session,
        DashboardSummaryEnvelope summary,
        CancellationToken cancellationToken = default);

    Task<DashboardSummaryEnvelope?> GetDashboardSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SavePosContextSnapshotAsync(
        DesktopSession session,
        PosContextEnvelope context,
        CancellationToken cancellationToken = default);

    Task<PosContextEnvelope?> GetPosContextSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SaveCatalogContextSnapshotAsync(
        DesktopSession session,
        CatalogContextEnvelope context,
        CancellationToken cancellationToken = default);

    Task<CatalogContextEnvelope?> GetCatalogContextSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SaveSupplierSnapshotAsync(
        DesktopSession session,
        SupplierListEnvelope suppliers,
        CancellationToken cancellationToken = default);

    Task<SupplierListEnvelope?> GetSupplierSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SavePurchaseSnapshotAsync(
        DesktopSession session,
        PurchaseListEnvelope purchases,
        CancellationToken cancellationToken = default);

    Task<PurchaseListEnvelope?> GetPurchaseSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SaveExpenseSnapshotAsync(
        DesktopSession session,
        ExpenseListEnvelope expenses,
        CancellationToken cancellationToken = default);

    Task<ExpenseListEnvelope?> GetExpenseSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SavePaymentSnapshotAsync(
        DesktopSession session,
        PaymentListEnvelope payments,
        CancellationToken cancellationToken = default);

    Task<PaymentListEnvelope?> GetPaymentSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task SaveTransferSnapshotAsync(
        DesktopSession session,
        TransferListEnvelope transfers,
        CancellationToken cancellationToken = default);

    Task<TransferListEnvelope?> GetTransferSnapshotAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cursors are addressed by session and a free-form channel string. Save takes a DateTimeOffset
    /// but Get returns a nullable string, which matches the type of the since argument of
    /// IPosService.GetContextAsync.
    /// </summary>
    Task<string?> GetSyncCursorAsync(
        DesktopSession session,
        string channel,
        CancellationToken cancellationToken = default);

    Task SaveSyncCursorAsync(
        DesktopSession session,
        string channel,
        DateTimeOffset cursorAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only session and channel, so clearing is a separate operation from saving a new cursor
    /// time.
    /// </summary>
    Task ClearSyncCursorAsync(
        DesktopSession session,
        string channel,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Caches a login from a live session and its branch configuration together with the entered
    /// password. AuthenticateOfflineAsync takes no session, only base URL, workspace slug, email
    /// and password, and its nullable result leaves room for a login that cannot be matched.
    /// </summary>
    Task CacheOfflineLoginAsync(
        DesktopSession session,
        BranchConfigEnvelope configuration,
        string password,
        CancellationToken cancellationToken = default);

    Task<OfflineAuthenticationResult?> AuthenticateOfflineAsync(
        string baseUrl,
        string workspaceSlug,
        string email,
        string password,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists workspace choices from base URL and email alone, before a workspace slug is chosen;
    /// the result type is a list, not a nullable value.
    /// </summary>
    Task<IReadOnlyList<WorkspaceMembershipChoiceDto>> GetOfflineWorkspaceChoicesAsync(
        string baseUrl,
        string email,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Offline sales are saved whole and read back as a list filtered by the optional branch id.
    /// They are then marked synced by sale uuid together with an int sale id and invoice number,
    /// the same pair the sale print methods in IPrintService take.
    /// </summary>
    Task SaveOfflineSaleAsync(
        DesktopSession session,
        OfflineSaleRecord sale,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<OfflineSaleRecord>> GetPendingOfflineSalesAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task MarkOfflineSaleSyncedAsync(
        DesktopSession session,
        string saleUuid,
        int saleId,
        string invoiceNumber,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Held sale snapshots are removed by held uuid instead of being marked synced as offline sales
    /// are.
    /// </summary>
    Task SaveHeldSaleSnapshotAsync(
        DesktopSession session,
        HeldSaleSnapshotRecord snapshot,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<HeldSaleSnapshotRecord>> GetHeldSaleSnapshotsAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task DeleteHeldSaleSnapshotAsync(
        DesktopSession session,
        string heldUuid,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The payload travels as a raw JSON string alongside entity type, entity uuid and operation
    /// strings, not as a typed record. The later mark and delete calls take only the entity uuid
    /// and no session, so that uuid alone identifies a queued mutation.
    /// </summary>
    Task SaveQueuedSyncMutationAsync(
        DesktopSession session,
        string entityType,
        string entityUuid,
        string operation,
        string payloadJson,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<QueuedSyncMutationRecord>> GetPendingSyncMutationsAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task MarkQueuedSyncMutationSyncedAsync(
        string entityUuid,
        CancellationToken cancellationToken = default);

    Task DeleteQueuedSyncMutationAsync(
        string entityUuid,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Receipt archive entries are saved one at a time and read back as a list filtered by the
    /// optional branch id.
    /// </summary>
    Task SaveReceiptArchiveAsync(
        DesktopSession session,
        ReceiptArchiveRecord receipt,
        CancellationToken cancellationToken = default);

    Task SavePrinterProfileAsync(
        DesktopSession session,
        WorkstationPrinterProfile profile,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no branch id, and its nullable result means a caller may have no saved profile for
    /// this session.
    /// </summary>
    Task<WorkstationPrinterProfile?> GetPrinterProfileAsync(
        DesktopSession session,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ReceiptArchiveRecord>> GetReceiptArchiveAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task<LocalDatabaseStatus?> GetStatusAsync(
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Point-of-sale operations; each call takes the session and public configuration except
/// GetCachedContextAsync.
/// </summary>
public interface IPosService
{
    /// <summary>
    /// The cancellation token comes before the optional since string, so a caller supplying since
    /// without a token must name the argument or pass a token positionally first.
    /// </summary>
    Task<PosContextEnvelope> GetContextAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int? branchId = null,
        CancellationToken cancellationToken = default,
        string? since = null);

    /// <summary>
    /// Takes the same arguments as ILocalDatabaseService.GetPosContextSnapshotAsync and no
    /// configuration, so it can be called without one.
    /// </summary>
    Task<PosContextEnvelope?> GetCachedContextAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task<PosSaleResultEnvelope> CompleteSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PosSaleRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Create returns a PosCustomerCreateResultEnvelope, while update and delete return
    /// CustomerMutationEnvelope. Update reuses the create request type, with the customer id passed
    /// separately.
    /// </summary>
    Task<PosCustomerCreateResultEnvelope> CreateCustomerAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PosCustomerCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CustomerMutationEnvelope> UpdateCustomerAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int customerId,
        PosCustomerCreateRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete, statement and recall each accept an optional branch id beside their int id.
    /// </summary>
    Task<CustomerMutationEnvelope> DeleteCustomerAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int customerId,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task<CustomerStatementEnvelope> GetCustomerStatementAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int customerId,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Holding takes a full request, while recall below needs an int held transaction id rather
    /// than the held uuid used by the local DeleteHeldSaleSnapshotAsync.
    /// </summary>
    Task<PosHoldResultEnvelope> HoldTransactionAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PosHoldRequest request,
        CancellationToken cancellationToken = default);

    Task<PosRecallResultEnvelope> RecallHeldTransactionAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int heldTransactionId,
        int? branchId = null,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Customer receipts and supplier payments share PaymentSaveRequest and PaymentMutationEnvelope, so
/// the method chosen is the only thing in the signature that tells them apart.
/// </summary>
public interface IPaymentService
{
    Task<PaymentListEnvelope> GetPaymentsAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PaymentListQuery query,
        CancellationToken cancellationToken = default);

    Task<PaymentMutationEnvelope> ReceiveCustomerPaymentAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PaymentSaveRequest request,
        CancellationToken cancellationToken = default);

    Task<PaymentMutationEnvelope> PaySupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PaymentSaveRequest request,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Printing contract. Sale and purchase documents are identified by id plus a string and need
/// session and configuration. Reports arrive as a ReportPrintDocument that the caller supplies.
/// </summary>
public interface IPrintService
{
    /// <summary>
    /// Needs no session, so printers can be listed at any time.
    /// </summary>
    Task<IReadOnlyList<PrinterDeviceOption>> GetAvailablePrintersAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Each Open method returns a PrintPreviewDocument, while its matching Print method returns
    /// nothing. Every one accepts a nullable profileOverride that defaults to null.
    /// </summary>
    Task<PrintPreviewDocument> OpenSaleThermalReceiptAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    Task<PrintPreviewDocument> OpenSalePdfInvoiceAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    Task PrintSaleThermalReceiptAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    Task PrintSalePdfInvoiceAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Purchases are identified by id plus a string reference, where sales use id plus invoice
    /// number.
    /// </summary>
    Task<PrintPreviewDocument> OpenPurchasePdfOrderAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        string reference,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    Task PrintPurchasePdfOrderAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        string reference,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    Task<PrintPreviewDocument> OpenReportPdfAsync(
        ReportPrintDocument report,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    Task PrintReportPdfAsync(
        ReportPrintDocument report,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no document id, only session, configuration and the optional profile.
    /// </summary>
    Task PrintTestReceiptAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Sales history: query by SalesHistoryQuery, fetch one sale, void it with an optional branch id,
/// or record a payment.
/// </summary>
public interface ISalesHistoryService
{
    Task<SalesHistoryEnvelope> GetHistoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        SalesHistoryQuery query,
        CancellationToken cancellationToken = default);

    Task<SaleDetailsEnvelope> GetSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        CancellationToken cancellationToken = default);

    Task<SaleVoidEnvelope> VoidSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the full sale details rather than a separate mutation envelope.
    /// </summary>
    Task<SaleDetailsEnvelope> RecordPaymentAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        SalePaymentRequest request,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Purchase operations. GetContextAsync here takes no branch id or since string, unlike the POS
/// context call.
/// </summary>
public interface IPurchaseService
{
    Task<PurchaseListEnvelope> GetPurchasesAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PurchaseListQuery query,
        CancellationToken cancellationToken = default);

    Task<PurchaseContextEnvelope> GetContextAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken = default);

    Task<PurchaseMutationEnvelope> CreatePurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PurchaseCreateRequest request,
        CancellationToken cancellationToken = default);


    Task<PurchaseDetailsEnvelope> GetPurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only the purchase id and no request body. It and RecordPaymentAsync return
    /// PurchaseMutationEnvelope, the same type as creation.
    /// </summary>
    Task<PurchaseMutationEnvelope> ReceivePurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        CancellationToken cancellationToken = default);

    Task<PurchaseMutationEnvelope> RecordPaymentAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        PurchasePaymentRequest request,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Supplier operations. Update reuses SupplierSaveRequest from create, and only delete accepts an
/// optional branch id. GetSupplierStatementAsync takes none, unlike the customer statement in
/// IPosService.
/// </summary>
public interface ISupplierService
{
    Task<SupplierListEnvelope> GetSuppliersAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        SupplierListQuery query,
        CancellationToken cancellationToken = default);

    Task<SupplierMutationEnvelope> CreateSupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        SupplierSaveRequest request,
        CancellationToken cancellationToken = default);

    Task<SupplierMutationEnvelope> UpdateSupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int supplierId,
        SupplierSaveRequest request,
        CancellationToken cancellationToken = default);

    Task<SupplierMutationEnvelope> DeleteSupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int supplierId,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    Task<SupplierStatementEnvelope> GetSupplierStatementAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int supplierId,
        CancellationToken cancellationToken = default);
}
