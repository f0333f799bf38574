using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Telretor.Desktop.App.Views;

/// <summary>Report rows, name labels and wrapping item panels of the workspace screen.</summary>
public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Builds each report row in code, with the same six columns and bindings as the markup row; a
    /// change to one needs the same change in the other.
    /// </summary>
    private static readonly FuncDataTemplate<object> ReportTertiaryRowTemplate =
        new((_, _) => BuildReportTertiaryRow());

    private static readonly FuncDataTemplate<object> DisplayNameTemplate =
        new((_, _) => BuildDisplayNameLabel());

    /// <summary>
    /// Wraps list items onto new lines instead of letting them scroll sideways.
    /// </summary>
    private static readonly FuncTemplate<Panel?> WrapItemsPanelTemplate =
        new(() => new WrapPanel());

    private static Control BuildReportTertiaryRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        // A dynamic resource is used so the border colour follows a theme change at run time.
        row[!Border.BorderBrushProperty] = new DynamicResourceExtension("ShellBorderBrush");

        // The star widths must match the markup row, e.g. 1.6 of a total 6.7 parts for the name
        // column.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.6*,1.15*,*,*,*,0.95*"),
            MinHeight = 62
        };
        row.Child = grid;

        var primary = CreateBodyCell("Primary", 0);
        primary.FontWeight = FontWeight.SemiBold;
        primary.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(primary);

        var secondary = CreateBodyCell("Secondary", 1);
        secondary.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(secondary);

        var metricOne = CreateBodyCell("MetricOne", 2);
        metricOne.TextAlignment = TextAlignment.Right;
        grid.Children.Add(metricOne);

        var metricTwo = CreateBodyCell("MetricTwo", 3);
        metricTwo.TextAlignment = TextAlignment.Right;
        grid.Children.Add(metricTwo);

        var metricThree = CreateBodyCell("MetricThree", 4);
        metricThree.TextAlignment = TextAlignment.Right;
        grid.Children.Add(metricThree);

        var statusPanel = new StackPanel
        {
            Margin = new Thickness(14, 12),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(statusPanel, 5);
        grid.Children.Add(statusPanel);

        var badgeText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold
        };
        badgeText[!TextBlock.TextProperty] = new Binding("Status");
        badgeText[!TextBlock.ForegroundProperty] = new Binding("StatusForegroundBrush");

        var badge = new Border
        {
            Padding = new Thickness(10, 5),
            CornerRadius = new CornerRadius(999),
            Child = badgeText
        };
        badge[!Border.BackgroundProperty] = new Binding("StatusBackgroundBrush");
        // Both status elements bind through the element named "Root" to the screen's data context,
        // because the row's own data context is the report item. If no element in scope is named
        // Root, the binding fails and visibility is not set.
        badge[!Visual.IsVisibleProperty] = new Binding("DataContext.ShowReportTertiaryStatusBadge") { ElementName = "Root" };
        statusPanel.Children.Add(badge);

        var plainStatus = new TextBlock();
        plainStatus[!TextBlock.TextProperty] = new Binding("Status");
        // The badge and the plain text each follow their own flag, so both, one or neither can
        // show; nothing here keeps them exclusive.
        plainStatus[!Visual.IsVisibleProperty] = new Binding("DataContext.ShowReportTertiaryPlainSixthColumn") { ElementName = "Root" };
        plainStatus[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellTextBrush");
        statusPanel.Children.Add(plainStatus);

        return row;
    }

    private static TextBlock CreateBodyCell(string bindingPath, int column)
    {
        var cell = new TextBlock();
        cell[!TextBlock.TextProperty] = new Binding(bindingPath);
        cell.Classes.Add("dataTableBodyCell");
        Grid.SetColumn(cell, column);
        return cell;
    }

    private static Control BuildDisplayNameLabel()
    {
        var label = new TextBlock();
        label[!TextBlock.TextProperty] = new Binding("DisplayName");
        label[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellTextBrush");
        return label;
    }
}
