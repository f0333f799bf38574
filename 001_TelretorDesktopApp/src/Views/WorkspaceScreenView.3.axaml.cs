using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Builds one warning box; the message wraps instead of widening the list.
    /// </summary>
    private static Control BuildWarningItem()
    {
        var container = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(16),
            CornerRadius = new CornerRadius(18),
            BorderThickness = new Thickness(1)
        };
        // Dynamic resources re-resolve when the theme changes, so the warning colours follow a
        // theme switch without rebuilding the item.
        container.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSoftWarningBrush"));
        container.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ShellWarningBrush"));

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        // An empty Binding takes the whole DataContext, so each warning item must be the message
        // itself, such as a string.
        message.Bind(TextBlock.TextProperty, new Binding());
        message.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellWarningBrush"));

        container.Child = message;
        return container;
    }

    private static Control BuildInvoiceItem()
    {
        var container = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(18)
        };
        container.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSoftPrimaryBrush"));

        // The star column takes the remaining width for invoice number and customer, while the
        // Auto column keeps the total and payment method at their natural width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var left = new StackPanel { Spacing = 3 };

        var invoiceNumber = new TextBlock { FontWeight = FontWeight.SemiBold };
        invoiceNumber.Bind(TextBlock.TextProperty, new Binding("InvoiceNumber"));
        invoiceNumber.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));

        var customerName = new TextBlock();
        customerName.Bind(TextBlock.TextProperty, new Binding("CustomerName"));
        customerName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellMutedBrush"));

        left.Children.Add(invoiceNumber);
        left.Children.Add(customerName);

        var right = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 3
        };
        // Without this the right stack would sit in column 0 over the left one.
        Grid.SetColumn(right, 1);

        var totalAmount = new TextBlock { FontWeight = FontWeight.SemiBold };
        // StringFormat applies only when TotalAmount is numeric; N2 gives two decimals with group
        // separators, so 1234.5 shows as ₦1,234.50 under the current culture.
        totalAmount.Bind(TextBlock.TextProperty, new Binding("TotalAmount") { StringFormat = "₦{0:N2}" });
        totalAmount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellPrimaryBrush"));

        var paymentMethod = new TextBlock();
        paymentMethod.Bind(TextBlock.TextProperty, new Binding("PaymentMethod"));
        paymentMethod.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellMutedBrush"));

        right.Children.Add(totalAmount);
        right.Children.Add(paymentMethod);

        grid.Children.Add(left);
        grid.Children.Add(right);

        container.Child = grid;
        return container;
    }
}
