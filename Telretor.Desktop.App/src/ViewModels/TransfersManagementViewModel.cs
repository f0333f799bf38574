/*
 * Shapes data about stock transfers between branches for display and entry. TransferRowViewModel
 * and TransferDetailsViewModel turn DTOs into fixed text and status brushes, keyed on a trimmed
 * lowercase status value. Details can also be built from an existing row through FromRow, in which
 * case their items and events are empty. The branch and product option wrappers feed selection
 * lists, and each chosen product becomes a TransferItemViewModel whose quantity edits call back to
 * its owner. TransferComposerViewModel holds the search and notes text, and the Can* flags on the
 * details encode which status allows which next step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class TransferRowViewModel
{
    public TransferRowViewModel(
        TransferRowDto transfer,
        WorkspaceThemePalette palette,
        bool isPendingSync = false,
        string? pendingSyncQueueUuid = null)
    {
        Id = transfer.Id;
        Uuid = transfer.Uuid;
        // A blank transfer number, branch name or requester falls back to a placeholder.
        // RouteDisplay is built from the filled-in names, so a missing destination shows as "...
        // -> Destination branch".
        TransferNumber = string.IsNullOrWhiteSpace(transfer.TransferNumber) ? "-" : transfer.TransferNumber;
        SourceBranchId = transfer.SourceBranchId;
        DestinationBranchId = transfer.DestinationBranchId;
        SourceBranchName = string.IsNullOrWhiteSpace(transfer.SourceBranchName) ? "Source branch" : transfer.SourceBranchName;
        DestinationBranchName = string.IsNullOrWhiteSpace(transfer.DestinationBranchName) ? "Destination branch" : transfer.DestinationBranchName;
        RouteDisplay = $"{SourceBranchName} -> {DestinationBranchName}";
        RequestedByName = string.IsNullOrWhiteSpace(transfer.RequestedByName) ? "-" : transfer.RequestedByName;
        // Kept as a trimmed lowercase key for the brush switches; a blank status counts as
        // "requested".
        StatusValue = string.IsNullOrWhiteSpace(transfer.Status) ? "requested" : transfer.Status.Trim().ToLowerInvariant();
        // Title-cases the key for display; for example, "discrepancy" becomes "Discrepancy".
        StatusText = Humanize(StatusValue, "Requested");
        Notes = transfer.Notes ?? string.Empty;
        CreatedAtIso = transfer.CreatedAt ?? string.Empty;
        // A missing or unparseable date sorts as the build time. CreatedAtIso keeps the raw
        // string, or an empty string when it is null.
        SortDate = DateTimeOffset.TryParse(transfer.CreatedAt, out var createdAt)
            ? createdAt
            : DateTimeOffset.UtcNow;
        CreatedDisplay = SortDate.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture);
        IsPendingSync = isPendingSync;
        PendingSyncQueueUuid = pendingSyncQueueUuid;
        // Matches exact lowercase keys; any other status, including "requested", gets the primary
        // brushes. TransferDetailsViewModel repeats this mapping, so the two must stay aligned.
        StatusBackgroundBrush = StatusValue switch
        {
            "received" => palette.SoftSuccessBrush,
            "cancelled" or "discrepancy" => palette.SoftDangerBrush,
            "dispatched" => palette.SoftInfoBrush,
            "approved" => palette.SoftWarningBrush,
            _ => palette.SoftPrimaryBrush
        };
        StatusForegroundBrush = StatusValue switch
        {
            "received" => palette.SuccessBrush,
            "cancelled" or "discrepancy" => palette.DangerBrush,
            "dispatched" => palette.InfoBrush,
            "approved" => palette.WarningBrush,
            _ => palette.PrimaryBrush
        };
    }

    public int Id { get; }

    public string? Uuid { get; }

    public string TransferNumber { get; }

    public int SourceBranchId { get; }

    public int DestinationBranchId { get; }

    public string SourceBranchName { get; }

    public string DestinationBranchName { get; }

    public string RouteDisplay { get; }

    public string RequestedByName { get; }

    public string StatusValue { get; }

    public string StatusText { get; }

    public string Notes { get; }

    public string CreatedAtIso { get; }

    public DateTimeOffset SortDate { get; }

    public string CreatedDisplay { get; }

    public bool IsPendingSync { get; }

    public string? PendingSyncQueueUuid { get; }

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    private static string Humanize(string? value, string fallback)
    {
        var source = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        var normalized = source.Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}

public sealed class TransferBranchOptionViewModel
{
    public TransferBranchOptionViewModel(TransferBranchDto branch)
    {
        Id = branch.Id;
        // A blank name shows the id instead; for example, id 7 gives "Branch 7".
        Name = string.IsNullOrWhiteSpace(branch.Name) ? $"Branch {branch.Id}" : branch.Name;
    }

    public int Id { get; }

    public string Name { get; }
}

public sealed class TransferProductOptionViewModel
{
    public TransferProductOptionViewModel(TransferProductDto product)
    {
        Id = product.Id;
        Name = string.IsNullOrWhiteSpace(product.Name) ? "Unnamed product" : product.Name;
        Sku = product.Sku;
        StockQuantity = product.StockQuantity;
    }

    public int Id { get; }

    public string Name { get; }

    public string? Sku { get; }

    public decimal StockQuantity { get; }

    /// <summary>
    /// Shows "Name / Sku" when a SKU is present, and just the name otherwise.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(Sku) ? Name : $"{Name} / {Sku}";

    /// <summary>
    /// A stock figure with two decimals, formatted by the interpolated string with the current
    /// culture, unlike the invariant formats used by the detail rows.
    /// </summary>
    public string StockDisplay => $"Stock: {StockQuantity:N2}";
}

public sealed class TransferItemViewModel : ViewModelBase
{
    /// <summary>
    /// Callback supplied by the owner; it runs after every real quantity change so the owner can
    /// react to the new quantity.
    /// </summary>
    private readonly Action _onChanged;
    private string _quantityText = "1";

    /// <summary>
    /// Copies the product's id, name, SKU and stock text; the quantity starts at the "1" default.
    /// </summary>
    public TransferItemViewModel(TransferProductOptionViewModel product, Action onChanged)
    {
        _onChanged = onChanged;
        ProductId = product.Id;
        ProductName = product.Name;
        Sku = product.Sku;
        AvailableStockDisplay = product.StockDisplay;
    }

    public int ProductId { get; }

    public string ProductName { get; }

    public string? Sku { get; }

    public string AvailableStockDisplay { get; }

    public string QuantityText
    {
        get => _quantityText;
        set
        {
            // Runs only when the text actually changed. Quantity is derived, so its notification
            // is raised here before the owner's callback is invoked.
            if (SetProperty(ref _quantityText, value))
            {
                RaisePropertyChanged(nameof(Quantity));
                _onChanged();
            }
        }
    }

    /// <summary>
    /// Parsed on each read with the invariant culture: "2.5" gives 2.5, "-3" clamps to 0, and text
    /// that fails to parse gives 0.
    /// </summary>
    public decimal Quantity
    {
        get
        {
            return decimal.TryParse(
                QuantityText,
                NumberStyles.Number,
                CultureInfo.InvariantCulture,
                out var value)
                ? Math.Max(0m, value)
                : 0m;
        }
    }
}

public sealed class TransferComposerViewModel : ViewModelBase
{
    private string _productSearchText = string.Empty;
    private string _notes = string.Empty;

    public string ProductSearchText
    {
        get => _productSearchText;
        set => SetProperty(ref _productSearchText, value);
    }

    public string Notes
    {
        get => _notes;
        set => SetProperty(ref _notes, value);
    }

    /// <summary>
    /// Clears both fields through the setters so bound views are notified.
    /// </summary>
    public void Reset()
    {
        ProductSearchText = string.Empty;
        Notes = string.Empty;
    }
}

public sealed class TransferDetailsViewModel
{
    public TransferDetailsViewModel(
        TransferDetailsDto transfer,
        WorkspaceThemePalette palette)
    {
        Id = transfer.Id;
        TransferNumber = string.IsNullOrWhiteSpace(transfer.TransferNumber) ? "-" : transfer.TransferNumber;
        // Uses the branch names as received, without the placeholders that the list row applies.
        RouteDisplay = $"{transfer.SourceBranchName} -> {transfer.DestinationBranchName}";
        RequestedByName = string.IsNullOrWhiteSpace(transfer.RequestedByName) ? "-" : transfer.RequestedByName;
        // Same normalization as the row, so the Can* checks below see lowercase keys.
        StatusValue = string.IsNullOrWhiteSpace(transfer.Status) ? "requested" : transfer.Status.Trim().ToLowerInvariant();
        StatusText = Humanize(StatusValue, "Requested");
        Notes = transfer.Notes ?? string.Empty;
        // Unlike the list row, an unparseable date shows "-" here instead of the current time.
        CreatedDisplay = DateTimeOffset.TryParse(transfer.CreatedAt, out var createdAt)
            ? createdAt.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "-";
        // Items and events are turned into lists once, so HasItems and HasEvents reflect fixed
        // counts.
        Items = transfer.Items.Select(item => new TransferDetailItemViewModel(item)).ToList();
        Events = transfer.Events.Select(item => new TransferEventViewModel(item)).ToList();
        StatusBackgroundBrush = StatusValue switch
        {
            "received" => palette.SoftSuccessBrush,
            "cancelled" or "discrepancy" => palette.SoftDangerBrush,
            "dispatched" => palette.SoftInfoBrush,
            "approved" => palette.SoftWarningBrush,
            _ => palette.SoftPrimaryBrush
        };
        StatusForegroundBrush = StatusValue switch
        {
            "received" => palette.SuccessBrush,
            "cancelled" or "discrepancy" => palette.DangerBrush,
            "dispatched" => palette.InfoBrush,
            "approved" => palette.WarningBrush,
            _ => palette.PrimaryBrush
        };
    }

    /// <summary>
    /// Reached only through FromRow: copies the row's formatted values and brushes and leaves Items
    /// and Events empty, so HasItems and HasEvents are false.
    /// </summary>
    private TransferDetailsViewModel(
        TransferRowViewModel row,
        WorkspaceThemePalette palette)
    {
        Id = row.Id;
        TransferNumber = row.TransferNumber;
        RouteDisplay = row.RouteDisplay;
        RequestedByName = row.RequestedByName;
        StatusValue = row.StatusValue;
        StatusText = row.StatusText;
        Notes = row.Notes;
        CreatedDisplay = row.CreatedDisplay;
        Items = Array.Empty<TransferDetailItemViewModel>();
        Events = Array.Empty<TransferEventViewModel>();
        StatusBackgroundBrush = row.StatusBackgroundBrush;
        StatusForegroundBrush = row.StatusForegroundBrush;
    }

    public int Id { get; }

    public string TransferNumber { get; }

    public string RouteDisplay { get; }

    public string RequestedByName { get; }

    public string StatusValue { get; }

    public string StatusText { get; }

    public string Notes { get; }

    public string CreatedDisplay { get; }

    public IReadOnlyList<TransferDetailItemViewModel> Items { get; }

    public IReadOnlyList<TransferEventViewModel> Events { get; }

    public bool HasItems => Items.Count > 0;

    public bool HasEvents => Events.Count > 0;

    /// <summary>
    /// Workflow steps: a requested transfer can be approved or cancelled, an approved one
    /// dispatched or cancelled, and a dispatched one received. Received, cancelled and discrepancy
    /// allow no further step.
    /// </summary>
    public bool CanApprove => StatusValue == "requested";

    public bool CanDispatch => StatusValue == "approved";

    public bool CanReceive => StatusValue == "dispatched";

    public bool CanCancel => StatusValue is "requested" or "approved";

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    /// <summary>
    /// Builds a details view from a list row alone, so the result has no items or events.
    /// </summary>
    public static TransferDetailsViewModel FromRow(
        TransferRowViewModel row,
        WorkspaceThemePalette palette)
    {
        return new TransferDetailsViewModel(row, palette);
    }

    private static string Humanize(string? value, string fallback)
    {
        var source = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        var normalized = source.Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}

public sealed class TransferDetailItemViewModel
{
    public TransferDetailItemViewModel(TransferItemDto item)
    {
        ProductName = string.IsNullOrWhiteSpace(item.ProductName) ? "Product" : item.ProductName;
        Sku = item.Sku;
        // All four quantities use two decimals with the invariant culture; for example, 1250 shows
        // as "1,250.00".
        RequestedQuantityDisplay = item.RequestedQuantity.ToString("N2", CultureInfo.InvariantCulture);
        ApprovedQuantityDisplay = item.ApprovedQuantity.ToString("N2", CultureInfo.InvariantCulture);
        DispatchedQuantityDisplay = item.DispatchedQuantity.ToString("N2", CultureInfo.InvariantCulture);
        ReceivedQuantityDisplay = item.ReceivedQuantity.ToString("N2", CultureInfo.InvariantCulture);
    }

    public string ProductName { get; }

    public string? Sku { get; }

    public string RequestedQuantityDisplay { get; }

    public string ApprovedQuantityDisplay { get; }

    public string DispatchedQuantityDisplay { get; }

    public string ReceivedQuantityDisplay { get; }
}

public sealed class TransferEventViewModel
{
    public TransferEventViewModel(TransferEventDto item)
    {
        // Null becomes empty, and underscores turn into spaces. Words are title-cased without
        // lowercasing first, so "stock_received" gives "Stock Received", while hyphens stay as
        // they are.
        EventType = CultureInfo.InvariantCulture.TextInfo.ToTitleCase((item.EventType ?? string.Empty).Replace('_', ' '));
        EventByName = string.IsNullOrWhiteSpace(item.EventByName) ? "-" : item.EventByName;
        BranchName = string.IsNullOrWhiteSpace(item.BranchName) ? "-" : item.BranchName;
        Notes = string.IsNullOrWhiteSpace(item.Notes) ? "-" : item.Notes;
        CreatedDisplay = DateTimeOffset.TryParse(item.CreatedAt, out var createdAt)
            ? createdAt.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "-";
    }

    public string EventType { get; }

    public string EventByName { get; }

    public string BranchName { get; }

    public string Notes { get; }

    public string CreatedDisplay { get; }
}
