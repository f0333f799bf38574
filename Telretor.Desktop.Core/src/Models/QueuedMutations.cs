using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Models;

// Payloads stored as QueuedSyncMutationRecord.PayloadJson (JsonSerializerDefaults.Web) and read
// back by the workspace projection and by the sync replay. Local* ids are negative temporary ids
// of records created offline; other ids may also be negative when they point to such a record.

public sealed class QueuedCategoryCreateMutation
{
    public int LocalCategoryId { get; set; }

    public CatalogCategoryCreateRequest Request { get; set; } = new();
}

public sealed class QueuedCategoryUpdateMutation
{
    public int CategoryId { get; set; }

    public CatalogCategoryCreateRequest Request { get; set; } = new();
}

public sealed class QueuedCategoryDeleteMutation
{
    public int CategoryId { get; set; }
}

public sealed class QueuedUnitCreateMutation
{
    public int LocalUnitId { get; set; }

    public CatalogUnitCreateRequest Request { get; set; } = new();
}

public sealed class QueuedUnitUpdateMutation
{
    public int UnitId { get; set; }

    public CatalogUnitCreateRequest Request { get; set; } = new();
}

public sealed class QueuedUnitDeleteMutation
{
    public int UnitId { get; set; }
}

public sealed class QueuedProductCreateMutation
{
    public int LocalProductId { get; set; }

    public CatalogProductCreateRequest Request { get; set; } = new();
}

public sealed class QueuedProductUpdateMutation
{
    public int ProductId { get; set; }

    public CatalogProductCreateRequest Request { get; set; } = new();
}

public sealed class QueuedProductDeleteMutation
{
    public int ProductId { get; set; }
}

public sealed class QueuedCustomerCreateMutation
{
    public int LocalCustomerId { get; set; }

    public PosCustomerCreateRequest Request { get; set; } = new();
}

public sealed class QueuedCustomerUpdateMutation
{
    public int CustomerId { get; set; }

    public PosCustomerCreateRequest Request { get; set; } = new();
}

public sealed class QueuedCustomerDeleteMutation
{
    public int CustomerId { get; set; }

    public int? BranchId { get; set; }
}

public sealed class QueuedSupplierCreateMutation
{
    public int LocalSupplierId { get; set; }

    public SupplierSaveRequest Request { get; set; } = new();
}

public sealed class QueuedSupplierUpdateMutation
{
    public int SupplierId { get; set; }

    public SupplierSaveRequest Request { get; set; } = new();
}

public sealed class QueuedSupplierDeleteMutation
{
    public int SupplierId { get; set; }

    public int? BranchId { get; set; }
}

public sealed class QueuedPurchaseCreateMutation
{
    public int LocalPurchaseId { get; set; }

    public PurchaseCreateRequest Request { get; set; } = new();
}

public sealed class QueuedPurchaseReceiveMutation
{
    public int PurchaseId { get; set; }
}

public sealed class QueuedPurchasePaymentMutation
{
    public int PurchaseId { get; set; }

    public PurchasePaymentRequest Request { get; set; } = new();
}

public sealed class QueuedExpenseCreateMutation
{
    public int LocalExpenseId { get; set; }

    public ExpenseSaveRequest Request { get; set; } = new();
}

public sealed class QueuedExpenseDeleteMutation
{
    public int ExpenseId { get; set; }

    public int? BranchId { get; set; }
}

/// <summary>
/// Customer receipt ("payment.receive") or supplier payment ("payment.pay_supplier"). Direction is
/// "receive" or "pay_supplier"; anything but "pay_supplier" is shown as incoming.
/// </summary>
public sealed class QueuedPaymentMutation
{
    public int LocalPaymentId { get; set; }

    public string Direction { get; set; } = string.Empty;

    public PaymentSaveRequest Request { get; set; } = new();
}

public sealed class QueuedTransferCreateMutation
{
    public int LocalTransferId { get; set; }

    public TransferCreateRequest Request { get; set; } = new();
}

/// <summary>
/// Action is approve, dispatch, receive or cancel.
/// </summary>
public sealed class QueuedTransferActionMutation
{
    public int TransferId { get; set; }

    public string Action { get; set; } = string.Empty;

    public TransferActionRequest Request { get; set; } = new();
}

public sealed class QueuedSalePaymentMutation
{
    public int SaleId { get; set; }

    public SalePaymentRequest Request { get; set; } = new();
}

public sealed class QueuedInventoryAdjustmentMutation
{
    public int ProductId { get; set; }

    public InventoryAdjustmentRequest Request { get; set; } = new();
}

public sealed class QueuedSaleVoidMutation
{
    public int SaleId { get; set; }

    public int? BranchId { get; set; }
}
