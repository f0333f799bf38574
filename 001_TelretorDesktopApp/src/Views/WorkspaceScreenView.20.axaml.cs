using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    private static Control BuildLabelText() => CreateBoundTextBlock("Label");

    private static Control BuildDisplayLabelText() => CreateBoundTextBlock("DisplayLabel");

    private static Control BuildPurchaseLabelText() => CreateBoundTextBlock("Label");

    private static Control BuildBatchNumberCell()
    {
        var textBox = CreateInlineInput("BatchNumber");
        textBox.Watermark = "Batch";
        return textBox;
    }

    private static Control BuildExpiryDateCell()
    {
        // Typed as text so partial or malformed dates can sit in the cell while being edited; the
        // watermark shows the expected format.
        var textBox = CreateInlineInput("ExpiryDateText");
        textBox.Watermark = "YYYY-MM-DD";
        return textBox;
    }

    private static Control BuildUnitCostCell()
    {
        var textBox = CreateInlineInput("UnitCostText");
        textBox.HorizontalContentAlignment = HorizontalAlignment.Right;
        return textBox;
    }

    private static Control BuildQuantityCell()
    {
        var textBox = CreateInlineInput("QuantityText");
        textBox.HorizontalContentAlignment = HorizontalAlignment.Right;
        return textBox;
    }

    private static Control BuildRemovePurchaseItemButton()
    {
        var button = new Button();
        button.Classes.Add("tableIconButton");
        // The binding path starts at the element named Root, so the command resolves on the
        // screen's view model rather than the row item the cell's DataContext points to.
        button.Bind(Button.CommandProperty, new Binding("#Root.DataContext.RemovePurchaseItemCommand"));
        // An empty binding passes the row's own item as the parameter, telling the command which
        // purchase line to remove.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var icon = new LucideIcon
        {
            IconName = "trash-2",
            Width = 16d,
            Height = 16d
        };
        // A dynamic resource lets the danger colour follow theme changes without rebuilding the
        // cell.
        icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension("ShellDangerBrush"));
        button.Content = icon;

        return button;
    }

    private static Control BuildSecondaryLabelText() => CreateBoundTextBlock("Label");

    private static Control BuildTertiaryLabelText() => CreateBoundTextBlock("Label");

    /// <summary>
    /// Picker item template: bold name above a smaller, muted address, both themed through dynamic
    /// resources.
    /// </summary>
    private static Control BuildNameAddressItem()
    {
        var panel = new StackPanel { Spacing = 3d };

        var nameText = new TextBlock { FontWeight = FontWeight.SemiBold };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));
        panel.Children.Add(nameText);

        var addressText = new TextBlock { FontSize = 12d };
        addressText.Bind(TextBlock.TextProperty, new Binding("Address"));
        addressText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellMutedBrush"));
        panel.Children.Add(addressText);

        return panel;
    }

    private static TextBlock CreateBoundTextBlock(string path)
    {
        var textBlock = new TextBlock();
        textBlock.Bind(TextBlock.TextProperty, new Binding(path));
        return textBlock;
    }

    /// <summary>
    /// Builds the editable cell used for every purchase-line field; the shared class styles all
    /// inline inputs alike.
    /// </summary>
    private static TextBox CreateInlineInput(string path)
    {
        var textBox = new TextBox();
        textBox.Classes.Add("tableInlineInput");
        textBox.Bind(TextBox.TextProperty, new Binding(path));
        return textBox;
    }
}
