using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// Each row builds its own four-button panel; the row item must expose CanRecordPayment and
    /// CanVoid.
    /// </summary>
    private static class SaleHistoryActionsTemplate
    {
        public static object Build(System.IServiceProvider serviceProvider)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right
            };

            var viewButton = CreateActionButton("#Root.DataContext.ViewSaleHistoryCommand", "View sale", "eye", "ShellMutedBrush");
            panel.Children.Add(viewButton);

            var recordPaymentButton = CreateActionButton("#Root.DataContext.RecordSalePaymentCommand", "Record payment", "banknote", "ShellSuccessBrush");
            // Shown only when the row's CanRecordPayment is true; hidden rather than disabled, so
            // the other buttons close up to the right.
            recordPaymentButton.Bind(Visual.IsVisibleProperty, new Binding("CanRecordPayment"));
            panel.Children.Add(recordPaymentButton);

            var printButton = CreateActionButton("#Root.DataContext.PrintSaleHistoryRowCommand", "Print receipt", "printer", "ShellMutedBrush");
            panel.Children.Add(printButton);

            // Void stays visible and is only disabled when CanVoid is false, so its position in
            // the row never shifts.
            var voidButton = CreateActionButton("#Root.DataContext.VoidSaleHistoryCommand", "Void sale", "circle-x", "ShellDangerBrush");
            voidButton.Bind(InputElement.IsEnabledProperty, new Binding("CanVoid"));
            panel.Children.Add(voidButton);

            return panel;
        }

        private static Button CreateActionButton(string commandPath, string tip, string iconName, string brushKey)
        {
            var button = new Button();
            button.Classes.Add("tableIconButton");
            // The command path starts with #Root, so it resolves against the element named Root
            // and its DataContext, not the row; the screen's view model must expose each named
            // command.
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            // An empty binding passes the row's own data item, so the shared command knows which
            // sale the click targets.
            button.Bind(Button.CommandParameterProperty, new Binding());
            ToolTip.SetTip(button, tip);

            var icon = new LucideIcon
            {
                IconName = iconName,
                Width = 16,
                Height = 16
            };
            // DynamicResource keeps the icon colour following theme changes at runtime instead of
            // freezing the brush at build time.
            icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension(brushKey));
            button.Content = icon;

            return button;
        }
    }

    private static class ProductCellTemplate
    {
        public static object Build(System.IServiceProvider serviceProvider)
        {
            var panel = new StackPanel
            {
                Spacing = 3
            };

            var productNameText = new TextBlock
            {
                FontWeight = Avalonia.Media.FontWeight.SemiBold
            };
            productNameText.Bind(TextBlock.TextProperty, new Binding("ProductName"));
            // Bound dynamically so name and unit colours switch with the theme.
            productNameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));
            panel.Children.Add(productNameText);

            var unitNameText = new TextBlock
            {
                FontSize = 12
            };
            unitNameText.Bind(TextBlock.TextProperty, new Binding("UnitName"));
            unitNameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellMutedBrush"));
            panel.Children.Add(unitNameText);

            return panel;
        }
    }
}
