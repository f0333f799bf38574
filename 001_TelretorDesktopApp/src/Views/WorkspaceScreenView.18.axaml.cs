using Avalonia;
using Telretor.Desktop.Infrastructure.Items;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Telretor.Desktop.App.ViewModels;
using LiveChartsCore.SkiaSharpView;
using SkiaSharp;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Builds one payment row: method on the left, amount on the right, both bound by name to the
    /// row's data item.
    /// </summary>
    private static Control BuildPaymentRowTemplate()
    {
        // The star column takes the remaining width and the Auto column sizes to the amount,
        // keeping amounts right-aligned across rows.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 0, 0, 12)
        };

        var methodText = new TextBlock();
        methodText.Bind(TextBlock.TextProperty, new Binding("PaymentMethod"));
        // Brushes come from GetResourceObservable rather than a one-time lookup, so the colour
        // updates when the theme changes.
        methodText.Bind(TextBlock.ForegroundProperty, methodText.GetResourceObservable("ShellMutedBrush"));
        grid.Children.Add(methodText);

        var amountText = new TextBlock();
        Grid.SetColumn(amountText, 1);
        amountText.Bind(TextBlock.TextProperty, new Binding("AmountDisplay"));
        amountText.Bind(TextBlock.ForegroundProperty, amountText.GetResourceObservable("ShellTextBrush"));
        grid.Children.Add(amountText);

        return grid;
    }

    private static Control BuildLabelTemplate()
    {
        // No foreground is set, so the label inherits the surrounding text colour.
        var labelText = new TextBlock();
        labelText.Bind(TextBlock.TextProperty, new Binding("Label"));
        return labelText;
    }

    private static Control BuildWarningTemplate()
    {
        var border = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(16)
        };
        // The background tint is bound the same way, so the card follows the active theme.
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("ShellSoftWarningBrush"));

        var warningText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        // An empty Binding takes the whole DataContext as the text, so each warning item is itself
        // the message string.
        warningText.Bind(TextBlock.TextProperty, new Binding());
        warningText.Bind(TextBlock.ForegroundProperty, warningText.GetResourceObservable("ShellWarningBrush"));
        border.Child = warningText;

        return border;
    }

    private static Control BuildBadgedEntryTemplate()
    {
        var panel = new StackPanel
        {
            Spacing = 2
        };

        var nameText = new TextBlock();
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        panel.Children.Add(nameText);

        var badgeText = new TextBlock
        {
            FontSize = 11
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("Badge"));
        badgeText.Bind(TextBlock.ForegroundProperty, badgeText.GetResourceObservable("ShellMutedBrush"));
        panel.Children.Add(badgeText);

        return panel;
    }
}
