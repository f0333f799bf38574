using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using Telretor.Desktop.Infrastructure.Daemon;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Builds one report body row in code; bindings resolve against the row item's DataContext,
    /// except the two visibility flags, which come from the root view's DataContext.
    /// </summary>
    private Control BuildReportPrimaryRow()
    {
        var rowBorder = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        // Dynamic resource so the row divider follows theme switches without rebuilding rows.
        rowBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ShellBorderBrush"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.6*,1.15*,*,*,*,0.95*"),
            MinHeight = 62
        };
        rowBorder.Child = grid;

        var primaryText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        primaryText.Bind(TextBlock.TextProperty, new Binding("Primary"));
        primaryText.Classes.Add("dataTableBodyCell");
        grid.Children.Add(primaryText);

        var secondaryText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(secondaryText, 1);
        secondaryText.Bind(TextBlock.TextProperty, new Binding("Secondary"));
        secondaryText.Classes.Add("dataTableBodyCell");
        grid.Children.Add(secondaryText);

        grid.Children.Add(CreateMetricCell("MetricOne", 2));
        grid.Children.Add(CreateMetricCell("MetricTwo", 3));
        grid.Children.Add(CreateMetricCell("MetricThree", 4));

        var statusPanel = new StackPanel
        {
            Margin = new Thickness(14, 12, 14, 12),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(statusPanel, 5);
        grid.Children.Add(statusPanel);

        var statusBadge = new Border
        {
            Padding = new Thickness(10, 5, 10, 5),
            CornerRadius = new CornerRadius(999)
        };
        statusBadge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush"));
        // Badge and plain text are separate flags, so both, either or neither may show.
        statusBadge.Bind(Visual.IsVisibleProperty, CreateRootBinding("DataContext.ShowReportPrimaryStatusBadge"));
        statusPanel.Children.Add(statusBadge);

        var statusBadgeText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold
        };
        statusBadgeText.Bind(TextBlock.TextProperty, new Binding("Status"));
        statusBadgeText.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush"));
        statusBadge.Child = statusBadgeText;

        var statusPlainText = new TextBlock();
        statusPlainText.Bind(TextBlock.TextProperty, new Binding("Status"));
        statusPlainText.Bind(Visual.IsVisibleProperty, CreateRootBinding("DataContext.ShowReportPrimaryPlainSixthColumn"));
        // Plain status uses the theme text brush, while the badge text takes its per-row brush.
        statusPlainText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));
        statusPanel.Children.Add(statusPlainText);

        return rowBorder;
    }

    private static TextBlock CreateMetricCell(string path, int column)
    {
        var cell = new TextBlock
        {
            TextAlignment = TextAlignment.Right
        };
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        cell.Classes.Add("dataTableBodyCell");
        return cell;
    }

    /// <summary>
    /// Binds to the element named "Root" so row templates can reach view-level settings instead of
    /// the row item.
    /// </summary>
    private Binding CreateRootBinding(string path)
    {
        var binding = new Binding(path)
        {
            ElementName = "Root"
        };

        // Rows built outside the view's name scope would not find "Root" by name alone, so the
        // scope is attached explicitly when one exists.
        var scope = NameScope.GetNameScope(this);
        if (scope != null)
        {
            // Held weakly so the binding does not keep the view's name scope alive.
            binding.NameScope = new WeakReference<INameScope?>(scope);
        }

        return binding;
    }
}
