using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;
using Telretor.Desktop.App.ViewModels;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Builds one sidebar entry whose bindings resolve against the module item set as its
    /// DataContext; the button carries no data of its own.
    /// </summary>
    private Button BuildSidebarNavButton()
    {
        var button = new Button
        {
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        button.Classes.Add("sidebarNavButton");
        // The item's DataContext is the module, so the command is reached through the element
        // named "Root" in this view's name scope; the name scope is held weakly.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectModuleCommand")
        {
            ElementName = "Root",
            NameScope = new WeakReference<INameScope>(NameScope.GetNameScope(this))
        });
        // An empty binding passes the whole module item as the parameter, so SelectModuleCommand
        // receives the module to select.
        button.Bind(Button.CommandParameterProperty, new Binding());

        // Fixed 252 by 70 keeps every entry the same size whatever the label length.
        var card = new Border
        {
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(18),
            BorderThickness = new Thickness(1),
            Width = 252,
            Height = 70,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        card.Bind(Border.BackgroundProperty, new Binding("BackgroundBrush"));
        card.Bind(Border.BorderBrushProperty, new Binding("BorderBrush"));
        button.Content = card;

        // Columns are icon tile (auto), label (takes the remaining width) and badge (auto), so a
        // long label shrinks before the badge does.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        card.Child = grid;

        var iconTile = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(12)
        };
        iconTile.Bind(Border.BackgroundProperty, new Binding("IconTileBrush"));
        grid.Children.Add(iconTile);

        var icon = new LucideIcon
        {
            Width = 18,
            Height = 18,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        icon.Bind(LucideIcon.IconNameProperty, new Binding("Icon"));
        icon.Bind(LucideIcon.IconBrushProperty, new Binding("IconBrush"));
        iconTile.Child = icon;

        var labelPanel = new StackPanel
        {
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The label sits in the star column between the tile and the badge.
        Grid.SetColumn(labelPanel, 1);
        grid.Children.Add(labelPanel);

        var label = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Bind(TextBlock.ForegroundProperty, new Binding("LabelBrush"));
        labelPanel.Children.Add(label);

        var badge = new Border
        {
            Padding = new Thickness(10, 4, 10, 4),
            CornerRadius = new CornerRadius(999),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(badge, 2);
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBadgeBackgroundBrush"));
        // Visibility is bound, so a hidden badge takes no space and the label column widens.
        badge.Bind(Visual.IsVisibleProperty, new Binding("ShowStatusBadge"));
        grid.Children.Add(badge);

        var badgeText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("StatusBadgeText"));
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding("StatusBadgeForegroundBrush"));
        badge.Child = badgeText;

        return button;
    }
}
