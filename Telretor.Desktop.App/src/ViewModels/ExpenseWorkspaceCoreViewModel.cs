/*
 * ExpenseRowViewModel turns one expense record into a fixed display row: blank text fields get
 * placeholders, the amount goes through the caller's formatter, a date is chosen for sorting and
 * display, and status and category colours come from the palette. ExpenseComposerViewModel holds
 * the editable fields of a new expense. Its AmountText is the stored input, and Amount is parsed
 * from it on every read. Reset puts every field back to its starting value.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class ExpenseRowViewModel
{
    public ExpenseRowViewModel(
        ExpenseRowDto expense,
        Func<decimal, string> moneyFormatter,
        WorkspaceThemePalette palette,
        bool isPendingSync = false,
        string? pendingSyncQueueUuid = null)
    {
        Id = expense.Id;
        Uuid = expense.Uuid;
        Reference = string.IsNullOrWhiteSpace(expense.Reference) ? "-" : expense.Reference;
        Category = string.IsNullOrWhiteSpace(expense.Category) ? "General" : expense.Category;
        Description = string.IsNullOrWhiteSpace(expense.Description) ? "-" : expense.Description;
        UserName = string.IsNullOrWhiteSpace(expense.UserName) ? "-" : expense.UserName;
        Amount = expense.Amount;
        AmountDisplay = moneyFormatter(Amount);
        CreatedAtIso = expense.CreatedAt ?? string.Empty;
        IsPendingSync = isPendingSync;
        PendingSyncQueueUuid = pendingSyncQueueUuid;

        // The expense date is tried first, then CreatedAt, and both parse with the current
        // culture. If neither parses, MinValue stands for "no usable date" and sorts before every
        // real date.
        SortDate = DateTimeOffset.TryParse(expense.Date, out var dateValue)
            ? dateValue
            : DateTimeOffset.TryParse(expense.CreatedAt, out var createdAtValue)
                ? createdAtValue
                : DateTimeOffset.MinValue;
        // Comparing against the MinValue sentinel sends rows with no usable date to "-" instead of
        // formatting year 1.
        DateDisplay = SortDate == DateTimeOffset.MinValue
            ? "-"
            : SortDate.LocalDateTime.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
        // Pending rows use the info colours and recorded rows the success colours, so status text
        // and brushes always agree.
        StatusText = IsPendingSync ? "Pending sync" : "Recorded";
        StatusBackgroundBrush = IsPendingSync ? palette.SoftInfoBrush : palette.SoftSuccessBrush;
        StatusForegroundBrush = IsPendingSync ? palette.InfoBrush : palette.SuccessBrush;
        CategoryBackgroundBrush = palette.SoftWarningBrush;
        CategoryForegroundBrush = palette.WarningBrush;
    }

    public int Id { get; }

    public string? Uuid { get; }

    public string Reference { get; }

    public DateTimeOffset SortDate { get; }

    public string DateDisplay { get; }

    public string Category { get; }

    public string Description { get; }

    public string UserName { get; }

    public decimal Amount { get; }

    public string AmountDisplay { get; }

    public string CreatedAtIso { get; }

    public bool IsPendingSync { get; }

    public string? PendingSyncQueueUuid { get; }

    public string StatusText { get; }

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    public IBrush CategoryBackgroundBrush { get; }

    public IBrush CategoryForegroundBrush { get; }
}

public sealed class ExpenseComposerViewModel : ViewModelBase
{
    /// <summary>
    /// Starts as today's local midnight, the same value Reset restores.
    /// </summary>
    private DateTimeOffset? _date = new DateTimeOffset(DateTime.Today);
    private string _amountText = string.Empty;
    private string _category = string.Empty;
    private string _description = string.Empty;
    private string _reference = string.Empty;

    public DateTimeOffset? Date
    {
        get => _date;
        set => SetProperty(ref _date, value);
    }

    public string AmountText
    {
        get => _amountText;
        set
        {
            if (SetProperty(ref _amountText, value))
            {
                // Amount has no field of its own, so its change is raised here to keep bindings on
                // Amount in step with the text.
                RaisePropertyChanged(nameof(Amount));
            }
        }
    }

    public decimal Amount
    {
        // Text that does not parse, such as "" or "abc", yields 0 rather than an error.
        get => decimal.TryParse(AmountText, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0m;
    }

    public string Category
    {
        get => _category;
        set => SetProperty(ref _category, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string Reference
    {
        get => _reference;
        set => SetProperty(ref _reference, value);
    }

    /// <summary>
    /// Each field is reset through its setter, so every change raises a notification, and clearing
    /// AmountText also notifies Amount.
    /// </summary>
    public void Reset()
    {
        Date = new DateTimeOffset(DateTime.Today);
        AmountText = string.Empty;
        Category = string.Empty;
        Description = string.Empty;
        Reference = string.Empty;
    }
}
