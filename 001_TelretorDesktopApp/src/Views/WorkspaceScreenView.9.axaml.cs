using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    public WorkspaceScreenView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Builds one cart card in code; bindings resolve against the cart line set as DataContext.
    /// </summary>
    private Control BuildCartLineItem()
    {
        // The card's own DataContext is the cart line, so the buttons reach the screen's view
        // model through the #Root element; the scope is captured once and held weakly so cards
        // don't keep the name scope alive.
        var rootScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this));

        var productName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        productName.Bind(TextBlock.TextProperty, new Binding("ProductName"));
        // Brushes are bound as dynamic resources so the card follows theme changes after it is
        // built.
        productName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));

        var quantity = new TextBlock();
        // Quantity is shown with two decimals, so 3 renders as "Qty / 3.00" and fractional
        // quantities are not rounded to whole units.
        quantity.Bind(TextBlock.TextProperty, new Binding("Quantity") { StringFormat = "Qty / {0:N2}" });
        quantity.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellMutedBrush"));

        var details = new StackPanel { Spacing = 4d };
        details.Children.Add(productName);
        details.Children.Add(quantity);

        var lineTotal = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Top
        };
        // Column 1 is the Auto column, keeping the total at its natural width to the right while
        // the name wraps in the star column.
        Grid.SetColumn(lineTotal, 1);
        lineTotal.Bind(TextBlock.TextProperty, new Binding("LineTotalDisplay"));
        lineTotal.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellPrimaryBrush"));

        var decrementText = new TextBlock { Text = "-" };
        decrementText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));

        var incrementText = new TextBlock { Text = "+" };
        incrementText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));

        var removeIcon = new LucideIcon
        {
            IconName = "trash-2",
            Width = 14d,
            Height = 14d
        };
        removeIcon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension("ShellDangerBrush"));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8d,
            Margin = new Thickness(0d, 12d, 0d, 0d)
        };
        // The action row spans both columns under the details and total.
        Grid.SetRow(actions, 1);
        Grid.SetColumnSpan(actions, 2);
        // Decrement, increment and remove share one view-model command each; only the parameter
        // differs between cards.
        actions.Children.Add(CreateCartLineButton("#Root.DataContext.DecrementCartLineCommand", decrementText, rootScope));
        actions.Children.Add(CreateCartLineButton("#Root.DataContext.IncrementCartLineCommand", incrementText, rootScope));
        actions.Children.Add(CreateCartLineButton("#Root.DataContext.RemoveCartLineCommand", removeIcon, rootScope));

        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        layout.Children.Add(details);
        layout.Children.Add(lineTotal);
        layout.Children.Add(actions);

        var card = new Border
        {
            Margin = new Thickness(0d, 0d, 0d, 10d),
            Padding = new Thickness(14d),
            CornerRadius = new CornerRadius(18d),
            BorderThickness = new Thickness(1d),
            Child = layout
        };
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSurfaceBrush"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ShellBorderBrush"));

        return card;
    }

    private static Button CreateCartLineButton(string commandPath, Control content, WeakReference<INameScope?> rootScope)
    {
        var button = new Button { Content = content };
        button.Classes.Add("tableIconButton");
        button.Bind(Button.CommandProperty, new Binding(commandPath) { NameScope = rootScope });
        // An empty binding passes the card's DataContext, the cart line itself, so the shared
        // screen commands know which line to change.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }
}
