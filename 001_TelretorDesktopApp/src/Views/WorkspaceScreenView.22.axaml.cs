using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Builds the amount cell for expense rows, bound one-way to AmountDisplay.
    /// </summary>
    private static Control BuildExpenseAmountCell()
    {
        var amount = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        amount.Bind(TextBlock.TextProperty, new Binding("AmountDisplay") { Mode = BindingMode.OneWay });
        // Expense amounts are always drawn in the theme's danger brush from resources, so they
        // follow theme changes, unlike transactions which bind a per-row direction brush.
        amount.Bind(TextBlock.ForegroundProperty, amount.GetResourceObservable("ShellDangerBrush"));
        return amount;
    }

    private static Control BuildExpenseStatusCell()
    {
        var badge = new Border
        {
            Padding = new Avalonia.Thickness(8, 1),
            CornerRadius = new Avalonia.CornerRadius(999),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Background and text colours come from the row, so each status supplies its own matching
        // pair.
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush") { Mode = BindingMode.OneWay });

        var status = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusText") { Mode = BindingMode.OneWay });
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush") { Mode = BindingMode.OneWay });

        badge.Child = status;
        return badge;
    }

    private Control BuildDeleteExpenseCell()
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Right
        };
        button.Classes.Add("tableIconButton");
        // Cells take the row item as DataContext, so the command is read from the view's own
        // DataContext via "Root", falling back to the view itself when no control of that name is
        // found.
        button.Bind(Button.CommandProperty, new Binding("DataContext.DeleteExpenseCommand")
        {
            Source = this.FindControl<Control>("Root") ?? this,
            Mode = BindingMode.OneWay
        });
        // An empty Binding passes the row item itself, so DeleteExpenseCommand receives the whole
        // expense object rather than an id.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "Delete expense");

        var icon = new LucideIcon
        {
            IconName = "trash-2",
            Width = 16,
            Height = 16
        };
        // The icon reads the same danger resource as expense amounts, keeping delete and amounts
        // in one colour.
        icon.Bind(LucideIcon.IconBrushProperty, icon.GetResourceObservable("ShellDangerBrush"));

        button.Content = icon;
        return button;
    }

    private static Control BuildExpenseLabelCell()
    {
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label") { Mode = BindingMode.OneWay });
        return label;
    }

    private static Control BuildTransactionAmountCell()
    {
        var amount = new TextBlock
        {
            FontWeight = FontWeight.Bold
        };
        amount.Bind(TextBlock.TextProperty, new Binding("AmountDisplay") { Mode = BindingMode.OneWay });
        // Colour comes from the row, letting incoming and outgoing transactions differ; the view
        // model must expose DirectionForegroundBrush.
        amount.Bind(TextBlock.ForegroundProperty, new Binding("DirectionForegroundBrush") { Mode = BindingMode.OneWay });
        return amount;
    }

    private static Control BuildTransactionStatusCell()
    {
        var badge = new Border
        {
            Padding = new Avalonia.Thickness(8, 1),
            CornerRadius = new Avalonia.CornerRadius(999),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush") { Mode = BindingMode.OneWay });

        var status = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusText") { Mode = BindingMode.OneWay });
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush") { Mode = BindingMode.OneWay });

        badge.Child = status;
        return badge;
    }

    private static Control BuildTransactionLabelCell()
    {
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label") { Mode = BindingMode.OneWay });
        return label;
    }

    private static Control BuildLabelItem()
    {
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label") { Mode = BindingMode.OneWay });
        return label;
    }
}
