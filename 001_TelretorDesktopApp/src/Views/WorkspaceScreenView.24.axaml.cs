using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    public WorkspaceScreenView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Every builder here is static and creates bindings with no source. Values therefore resolve
    /// against the DataContext inherited from whatever hosts the returned control.
    /// </summary>
    private static Control BuildProductDetailContent()
    {
        var root = new StackPanel { Spacing = 18 };
        root.Children.Add(BuildProductSummary());
        root.Children.Add(BuildProductProfile());
        return root;
    }

    private static Grid BuildProductSummary()
    {
        // The fixed 280 column holds the image card, and the detail fields take the remaining
        // width.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("280,*") };
        grid.Children.Add(BuildImageCard());

        var details = new StackPanel { Spacing = 14 };
        Grid.SetColumn(details, 1);

        var chips = new WrapPanel();
        chips.Children.Add(CreateChip("CategoryLabel", "ShellSoftPrimaryBrush", "ShellPrimaryBrush"));
        chips.Children.Add(CreateChip("ItemTypeLabel", "ShellSoftInfoBrush", "ShellInfoBrush"));
        chips.Children.Add(CreateChip("StatusLabel", "ShellSoftSuccessBrush", "ShellSuccessBrush"));
        details.Children.Add(chips);

        var fields = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
        };
        // Fields sit in a 4x2 grid. The left column has a right margin of 10 and the right column
        // a left margin of 10, which gives a 20 gap between columns. The last row drops the bottom
        // margin of 14 so the card ends flush.
        fields.Children.Add(CreateField("SKU", "Sku", "ShellMutedBrush", 0, 0, new Thickness(0, 0, 10, 14), true));
        fields.Children.Add(CreateField("Barcode", "Barcode", "ShellMutedBrush", 0, 1, new Thickness(10, 0, 0, 14), true));
        fields.Children.Add(CreateField("Selling Price", "PriceLabel", "ShellTextBrush", 1, 0, new Thickness(0, 0, 10, 14)));
        fields.Children.Add(CreateField("Cost Price", "CostPriceLabel", "ShellMutedBrush", 1, 1, new Thickness(10, 0, 0, 14)));
        fields.Children.Add(CreateField("Stock", "StockLabel", "ShellTextBrush", 2, 0, new Thickness(0, 0, 10, 14)));
        fields.Children.Add(CreateField("Low Stock Alert", "MinimumStockLabel", "ShellMutedBrush", 2, 1, new Thickness(10, 0, 0, 14)));
        fields.Children.Add(CreateField("Base Unit", "BaseUnitLabel", "ShellMutedBrush", 3, 0, new Thickness(0, 0, 10, 0)));
        fields.Children.Add(CreateField("Serial Tracking", "SerialTrackingLabel", "ShellMutedBrush", 3, 1, new Thickness(10, 0, 0, 0)));

        var fieldsCard = new Border { Child = fields };
        fieldsCard.Classes.Add("formSectionCard");
        details.Children.Add(fieldsCard);

        grid.Children.Add(details);
        return grid;
    }

    private static Border BuildImageCard()
    {
        var card = new Border
        {
            Padding = new Thickness(18),
            CornerRadius = new CornerRadius(22),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 16, 0)
        };
        SetResource(card, Border.BackgroundProperty, "ShellSurfaceBrush");
        SetResource(card, Border.BorderBrushProperty, "ShellBorderBrush");

        var content = new Grid();

        var preview = new StackPanel { Spacing = 10 };
        // The preview and the placeholder share one grid cell, so the view model's HasImagePreview
        // and ShowImagePlaceholder must not both be true, or the two draw over each other.
        preview.Bind(Visual.IsVisibleProperty, new Binding("HasImagePreview"));
        // The fixed height with UniformToFill crops the image to fill the card width instead of
        // letterboxing it.
        var image = new Image { Height = 220, Stretch = Stretch.UniformToFill };
        image.Bind(Image.SourceProperty, new Binding("ImagePreview"));
        preview.Children.Add(image);
        // StatusLabel is bound here and again in the status chip, so the status shows twice
        // whenever a picture is present.
        preview.Children.Add(CreateBoundText("StatusLabel", "ShellMutedBrush"));
        content.Children.Add(preview);

        var placeholder = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 10
        };
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("ShowImagePlaceholder"));

        var iconBadge = new Border
        {
            Width = 72,
            Height = 72,
            CornerRadius = new CornerRadius(24)
        };
        SetResource(iconBadge, Border.BackgroundProperty, "ShellSoftPrimaryBrush");
        var icon = new LucideIcon
        {
            IconName = "image",
            Width = 28,
            Height = 28,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetResource(icon, LucideIcon.IconBrushProperty, "ShellPrimaryBrush");
        iconBadge.Child = icon;
        placeholder.Children.Add(iconBadge);

        var placeholderText = CreateLabel("No product image");
        placeholderText.HorizontalAlignment = HorizontalAlignment.Center;
        placeholder.Children.Add(placeholderText);
        content.Children.Add(placeholder);

        card.Child = content;
        return card;
    }

    private static Grid BuildProductProfile()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };

        // CreateSectionCard hands back its inner panel through the out parameter. Items added to
        // that panel land below the heading, which is always the first child.
        var profile = CreateSectionCard("Operational Profile", new Thickness(0, 0, 10, 0), out var profileItems);
        profileItems.Children.Add(CreateBoundText("GenericNameDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("DosageFormDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("FundingSourceDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("DepartmentNameDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("ProgramNameDisplay", "ShellMutedBrush"));
        grid.Children.Add(profile);

        var controls = CreateSectionCard("Controls", new Thickness(10, 0, 0, 0), out var controlItems);
        // Only the second card needs a column set, because a Grid child defaults to column 0.
        Grid.SetColumn(controls, 1);
        controlItems.Children.Add(CreateBoundText("TrackInventoryDisplay", "ShellMutedBrush"));
        controlItems.Children.Add(CreateBoundText("RequiresBatchDisplay", "ShellMutedBrush"));
        controlItems.Children.Add(CreateBoundText("AllowDecimalQtyDisplay", "ShellMutedBrush"));
        controlItems.Children.Add(CreateBoundText("IsControlledDisplay", "ShellMutedBrush"));
        // Description is the only bound text in the profile that wraps, since it can run to free
        // text. The other lines stay on a single line.
        controlItems.Children.Add(CreateBoundText("Description", "ShellTextBrush", true));
        grid.Children.Add(controls);

        return grid;
    }

    private static Border CreateSectionCard(string title, Thickness margin, out StackPanel items)
    {
        items = new StackPanel { Spacing = 10 };
        var heading = CreateLabel(title);
        heading.FontSize = 18;
        items.Children.Add(heading);

        var card = new Border { Margin = margin, Child = items };
        card.Classes.Add("formSectionCard");
        return card;
    }

    private static Border CreateChip(string path, string backgroundKey, string foregroundKey)
    {
        var chip = new Border
        {
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(999),
            Margin = new Thickness(0, 0, 8, 8)
        };
        SetResource(chip, Border.BackgroundProperty, backgroundKey);

        var text = CreateBoundText(path, foregroundKey);
        text.FontWeight = FontWeight.SemiBold;
        chip.Child = text;
        return chip;
    }

    /// <summary>
    /// The row and column must fall inside the caller's grid definitions. Grid clamps an index that
    /// is too large to the last row or column, so fields would overlap instead of raising an error.
    /// </summary>
    private static StackPanel CreateField(string label, string path, string valueBrushKey, int row, int column, Thickness margin, bool wrap = false)
    {
        var field = new StackPanel { Spacing = 6, Margin = margin };
        Grid.SetRow(field, row);
        Grid.SetColumn(field, column);
        field.Children.Add(CreateLabel(label));
        field.Children.Add(CreateBoundText(path, valueBrushKey, wrap));
        return field;
    }

    private static TextBlock CreateLabel(string text)
    {
        var label = new TextBlock { Text = text, FontWeight = FontWeight.SemiBold };
        SetResource(label, TextBlock.ForegroundProperty, "ShellTextBrush");
        return label;
    }

    private static TextBlock CreateBoundText(string path, string brushKey, bool wrap = false)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path));
        SetResource(text, TextBlock.ForegroundProperty, brushKey);
        // Without wrap the text stays on one line and is clipped when it runs past its column.
        if (wrap)
        {
            text.TextWrapping = TextWrapping.Wrap;
        }

        return text;
    }

    private static void SetResource(Control control, AvaloniaProperty property, string key)
    {
        // Binding to the resource observable, not a one-time lookup, makes the control pick up
        // theme changes. The lookup resolves from the control's place in the logical tree, so a
        // brush is found only once the control is attached under a tree holding the key.
        control.Bind(property, control.GetResourceObservable(key));
    }
}
