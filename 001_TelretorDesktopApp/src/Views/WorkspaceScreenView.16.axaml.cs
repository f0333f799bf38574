using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using AvaloniaBuilder = Avalonia.Markup.Xaml.AvaloniaXamlLoader;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    public WorkspaceScreenView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaBuilder.Load(this);
    }

    /// <summary>
    /// All cell builders bind by path against the row's data context. A renamed row property fails
    /// silently at runtime rather than at compile time.
    /// </summary>
    private static Control BuildAmountsCell()
    {
        var panel = new StackPanel
        {
            Spacing = 2,
            HorizontalAlignment = HorizontalAlignment.Right
        };

        panel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("TotalDisplay"),
            FontWeight = FontWeight.Bold,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellPrimaryBrush")
        });

        panel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("PaidDisplay") { StringFormat = "PAID: {0}" },
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellMutedBrush")
        });

        panel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("DueDisplay"),
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellDangerBrush"),
            [!Visual.IsVisibleProperty] = new Binding("HasBalanceDue")
        });

        return panel;
    }

    private static Control BuildProfitCell()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("ProfitDisplay"),
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellSuccessBrush"),
            HorizontalAlignment = HorizontalAlignment.Right
        };
    }

    private static Control BuildStatusCell()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Record status comes first and payment status second, side by side.
        panel.Children.Add(BuildBadge("StatusBackgroundBrush", "StatusText", "StatusForegroundBrush"));
        panel.Children.Add(BuildBadge("PaymentStatusBackgroundBrush", "PaymentStatusText", "PaymentStatusForegroundBrush"));

        return panel;
    }

    /// <summary>
    /// Renders a rounded pill badge. All three arguments are binding paths on the row's data
    /// context, so the colours come from the row rather than from theme resources.
    /// </summary>
    private static Border BuildBadge(string backgroundPath, string textPath, string foregroundPath)
    {
        return new Border
        {
            Padding = new Thickness(8, 1, 8, 1),
            CornerRadius = new CornerRadius(999),
            [!Border.BackgroundProperty] = new Binding(backgroundPath),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding(textPath),
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.ForegroundProperty] = new Binding(foregroundPath)
            }
        };
    }
}
