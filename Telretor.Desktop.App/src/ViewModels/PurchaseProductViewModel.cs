/*
 * Copies a purchasable product into display-ready fields. A blank SKU or unit name gets a
 * placeholder, and the cost is passed through the supplied formatter.
 */
using System;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class PurchaseProductViewModel
{
    public PurchaseProductViewModel(PurchaseProductDto product, Func<decimal, string> moneyFormatter)
    {
        Id = product.Id;
        Name = product.Name;
        Sku = string.IsNullOrWhiteSpace(product.Sku) ? "-" : product.Sku;
        // The barcode is kept as given, including null.
        Barcode = product.Barcode;
        RequiresBatch = product.RequiresBatch;
        CostPrice = product.CostPrice;
        CostDisplay = moneyFormatter(CostPrice);
        UnitId = product.UnitId;
        UnitName = string.IsNullOrWhiteSpace(product.UnitName) ? "Unit" : product.UnitName;
        // This is built after the SKU fallback, so a product without a SKU reads "Name / - /
        // cost".
        DisplayLabel = $"{Name} / {Sku} / {CostDisplay}";
    }

    public int Id { get; }
    public string Name { get; }
    public string Sku { get; }
    public string? Barcode { get; }
    public bool RequiresBatch { get; }
    public decimal CostPrice { get; }
    public string CostDisplay { get; }
    public int UnitId { get; }
    public string UnitName { get; }
    public string DisplayLabel { get; }
}
