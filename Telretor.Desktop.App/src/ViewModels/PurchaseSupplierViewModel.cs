/*
 * Copies a supplier's id, name and UUID from its transfer object into read-only properties.
 */
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class PurchaseSupplierViewModel
{
    public PurchaseSupplierViewModel(PurchaseSupplierDto supplier)
    {
        Id = supplier.Id;
        Name = supplier.Name;
        Uuid = supplier.Uuid;
    }

    public int Id { get; }
    public string Name { get; }
    public string Uuid { get; }
}
