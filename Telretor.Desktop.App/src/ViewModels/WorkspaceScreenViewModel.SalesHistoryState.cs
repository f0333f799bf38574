using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// The last known copy of every hosted sale row seen in this session, by sale id. It lets a
    /// local-only reload still list those sales, with any queued payment or void applied.
    /// </summary>
    private readonly Dictionary<int, SalesHistoryRowDto> _cachedSalesHistoryRows = [];

    /// <summary>
    /// Keeps the row in the session cache and refreshes the visible row with the same id.
    /// </summary>
    private Task SaveCachedSalesHistoryRowAsync(SalesHistoryRowDto sale)
    {
        if (sale.Id <= 0)
        {
            return Task.CompletedTask;
        }

        _cachedSalesHistoryRows[sale.Id] = sale;
        var visible = SalesHistoryRows.FirstOrDefault(row => row.Id == sale.Id && !row.IsLocalPending);
        if (visible is not null)
        {
            SalesHistoryRows[SalesHistoryRows.IndexOf(visible)] = new SalesHistoryRowViewModel(
                sale,
                FormatMoney,
                _themePalette,
                false,
                visible.IsLocalCached);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the history row for a sale returned by a payment or void. The profit figure is not
    /// part of the sale details, so it is kept from the row already known.
    /// </summary>
    private SalesHistoryRowDto CreateSalesHistoryRow(SaleDetailsDto sale)
    {
        var known = _cachedSalesHistoryRows.GetValueOrDefault(sale.Id);
        return new SalesHistoryRowDto
        {
            Id = sale.Id,
            InvoiceNumber = sale.InvoiceNumber,
            CreatedAt = sale.CreatedAt,
            CustomerName = sale.CustomerName,
            UserName = sale.UserName,
            ItemCount = sale.Items.Count > 0 ? sale.Items.Count : known?.ItemCount ?? 0,
            TotalAmount = sale.TotalAmount,
            PaidAmount = sale.PaidAmount,
            ProfitAmount = known?.ProfitAmount ?? SalesHistoryRows.FirstOrDefault(row => row.Id == sale.Id)?.ProfitAmount ?? 0m,
            Status = sale.Status,
            PaymentStatus = sale.PaymentStatus,
            PaymentMethod = sale.PaymentMethod
        };
    }

    /// <summary>
    /// Rebuilds the local rows of the history list: offline sales still waiting to sync go on top,
    /// and while the screen stays local-only the cached hosted rows fill in whatever the list does
    /// not already show.
    /// </summary>
    private void MergeLocalSalesHistoryIntoSalesHistory()
    {
        foreach (var localRow in SalesHistoryRows.Where(row => row.IsLocalOnly).ToList())
        {
            SalesHistoryRows.Remove(localRow);
        }

        if (ShouldStayLocalOnly)
        {
            foreach (var cached in _cachedSalesHistoryRows.Values.OrderByDescending(row => ParseDate(row.CreatedAt)))
            {
                if (SalesHistoryRows.All(row => row.Id != cached.Id))
                {
                    SalesHistoryRows.Add(new SalesHistoryRowViewModel(cached, FormatMoney, _themePalette, false, true));
                }
            }
        }

        var insertAt = 0;
        foreach (var sale in PendingOfflineSales.OrderByDescending(sale => sale.CreatedAt))
        {
            SalesHistoryRows.Insert(insertAt++, new SalesHistoryRowViewModel(
                new SalesHistoryRowDto
                {
                    Id = 0,
                    InvoiceNumber = sale.LocalReference,
                    CreatedAt = sale.CreatedAt.ToString("O", CultureInfo.InvariantCulture),
                    CustomerName = sale.CustomerName,
                    UserName = Session.User.Name,
                    ItemCount = sale.ItemCount,
                    TotalAmount = sale.TotalAmount,
                    PaidAmount = Math.Min(sale.PaidAmount, sale.TotalAmount),
                    Status = "pending_sync",
                    PaymentStatus = sale.PaymentStatus,
                    PaymentMethod = sale.PaymentMethod
                },
                FormatMoney,
                _themePalette,
                true,
                false));
        }

        RefreshSalesHistoryFilter();
    }

    /// <summary>
    /// Shows a queued void on the visible sale straight away. Stock is only restored by the
    /// server when the void syncs.
    /// </summary>
    private void ApplyQueuedVoidToVisibleSale(int saleId)
    {
        var sale = ResolveKnownSalesHistoryRow(saleId);
        if (sale is null)
        {
            return;
        }

        sale.Status = "voided";
        _ = SaveCachedSalesHistoryRowAsync(sale);
        RefreshSalesHistoryFilter();
    }

    /// <summary>
    /// Adds a queued payment to the visible sale, so its balance due and payment status change at
    /// once. The method and reference travel with the queued request.
    /// </summary>
    private void ApplyQueuedPaymentToVisibleSale(int saleId, decimal amount, string method, string? reference)
    {
        var sale = ResolveKnownSalesHistoryRow(saleId);
        if (sale is null)
        {
            return;
        }

        sale.PaidAmount += amount;
        sale.PaymentStatus = sale.PaidAmount >= sale.TotalAmount ? "paid" : sale.PaidAmount > 0m ? "partial" : "unpaid";
        _ = SaveCachedSalesHistoryRowAsync(sale);
        RefreshSalesHistoryFilter();
        StatusMessage = $"{FormatMoney(amount)} by {method}{(string.IsNullOrWhiteSpace(reference) ? string.Empty : " (" + reference + ")")} is waiting to sync for {sale.InvoiceNumber}.";
    }

    /// <summary>
    /// A copy of the known row for the sale: the cached one when there is one, otherwise one built
    /// from the visible row.
    /// </summary>
    private SalesHistoryRowDto? ResolveKnownSalesHistoryRow(int saleId)
    {
        if (_cachedSalesHistoryRows.TryGetValue(saleId, out var cached))
        {
            return new SalesHistoryRowDto
            {
                Id = cached.Id,
                InvoiceNumber = cached.InvoiceNumber,
                CreatedAt = cached.CreatedAt,
                CustomerName = cached.CustomerName,
                UserName = cached.UserName,
                ItemCount = cached.ItemCount,
                TotalAmount = cached.TotalAmount,
                PaidAmount = cached.PaidAmount,
                ProfitAmount = cached.ProfitAmount,
                Status = cached.Status,
                PaymentStatus = cached.PaymentStatus,
                PaymentMethod = cached.PaymentMethod
            };
        }

        var row = SalesHistoryRows.FirstOrDefault(item => item.Id == saleId && !item.IsLocalPending);
        return row is null
            ? null
            : new SalesHistoryRowDto
            {
                Id = row.Id,
                InvoiceNumber = row.InvoiceNumber,
                CreatedAt = row.CreatedAt == DateTimeOffset.MinValue ? null : row.CreatedAt.ToString("O", CultureInfo.InvariantCulture),
                CustomerName = row.CustomerName,
                UserName = row.CashierName,
                ItemCount = (int)row.ItemCount,
                TotalAmount = row.TotalAmount,
                PaidAmount = row.PaidAmount,
                ProfitAmount = row.ProfitAmount,
                Status = row.StatusText,
                PaymentStatus = row.PaymentStatusText,
                PaymentMethod = row.PaymentMethod
            };
    }

    /// <summary>
    /// Moves the product's stock by the queued adjustment, both in the list and in the POS context
    /// it is rebuilt from, so the new level survives a reload before sync.
    /// </summary>
    private void ApplyQueuedInventoryAdjustment(ProductChoiceViewModel product, InventoryAdjustmentRequest request)
    {
        var newStock = request.Type.Trim().ToLowerInvariant() switch
        {
            "set" => request.Quantity,
            "subtract" => product.StockQuantity - request.Quantity,
            _ => product.StockQuantity + request.Quantity
        };

        var contextProduct = _posContext.Products.FirstOrDefault(item => item.Id == product.ProductId);
        if (contextProduct is not null)
        {
            contextProduct.StockQuantity = newStock;
        }

        AddOrUpdateProduct(CopyProductWithStock(product, newStock));
    }
}
