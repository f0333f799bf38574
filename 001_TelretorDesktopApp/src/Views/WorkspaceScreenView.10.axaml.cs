using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views
{
    public partial class WorkspaceScreenView : UserControl
    {
        /// <summary>
        /// Text and colour both come from the row item, so the item decides how each stock level
        /// looks.
        /// </summary>
        private static Control BuildStockLabelCell()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("StockLabel"));
            text.FontWeight = FontWeight.SemiBold;
            text.Bind(TextBlock.ForegroundProperty, new Binding("StockBrush"));
            return text;
        }

        private static Control BuildStatusBadgeCell()
        {
            var badge = new Border
            {
                Padding = new Thickness(8, 1, 8, 1),
                CornerRadius = new CornerRadius(999)
            };
            badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush"));
            // Left and centre alignment stop the badge stretching to fill the cell, so it wraps
            // only its text.
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.VerticalAlignment = VerticalAlignment.Center;

            var text = new TextBlock();
            badge.Child = text;
            text.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            text.FontSize = 11;
            text.FontWeight = FontWeight.SemiBold;
            text.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush"));
            return badge;
        }

        private static Control BuildCatalogProductActionsCell()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };

            // Command paths start with #Root, a named element, because each cell's DataContext is
            // the row item, not the screen view model that owns the commands.
            panel.Children.Add(CreateCatalogProductActionButton(
                "#Root.DataContext.ViewCatalogProductCommand",
                null,
                "View product",
                "eye",
                "ShellInfoBrush"));

            panel.Children.Add(CreateCatalogProductActionButton(
                "#Root.DataContext.EditCatalogProductCommand",
                "#Root.DataContext.CanEditProducts",
                "Edit product",
                "pencil",
                "ShellTextBrush"));

            panel.Children.Add(CreateCatalogProductActionButton(
                "#Root.DataContext.DeleteCatalogProductCommand",
                null,
                "Delete product",
                "trash-2",
                "ShellDangerBrush"));

            return panel;
        }

        private static Button CreateCatalogProductActionButton(
            string commandPath,
            string? isEnabledPath,
            string tip,
            string iconName,
            string iconBrushKey)
        {
            var button = new Button();
            button.Classes.Add("tableIconButton");
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            // An empty Binding passes the row's own DataContext, so the command receives the
            // product of this row.
            button.Bind(Button.CommandParameterProperty, new Binding());
            // Only the edit button passes a path; view and delete stay enabled unless their
            // commands report otherwise.
            if (isEnabledPath != null)
            {
                button.Bind(Button.IsEnabledProperty, new Binding(isEnabledPath));
            }
            ToolTip.SetTip(button, tip);

            var icon = new LucideIcon();
            button.Content = icon;
            icon.IconName = iconName;
            icon.Width = 16;
            icon.Height = 16;
            // Dynamic resource so the icon colour follows theme changes at runtime instead of
            // being fixed when the cell is built.
            icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension(iconBrushKey));
            return button;
        }

        private static Control BuildLabelCell()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Label"));
            return text;
        }
    }
}
