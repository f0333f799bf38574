/*
 * Builds the workspace screen's item templates, control templates and DataGrid columns in code,
 * and attaches them to named controls once the markup has loaded. When the workspace view model
 * arrives as DataContext, its Shell-prefixed brush properties are copied into this view's
 * resources. The built controls then read those brushes by key through dynamic resource bindings
 * or resource observables, so the colours follow the view model. Text and per-row brushes bind to
 * each control's own item. Buttons reach commands on the root element's DataContext through the
 * view's name scope and pass the row item as the command parameter. Lists, grids and pickers call
 * these builders each time they realize an item, so every call returns a new control tree.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

/// <summary>Report rows, name labels and wrapping item panels of the workspace screen.</summary>
public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// The markup reads the workspace theme as Shell*Brush resources; the view model builds them
    /// from the workspace's theme, so they are handed on to this view's resources.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Only the workspace view model type triggers the copy. Any other value, null included,
        // leaves the resources as they were, so brushes from an earlier view model stay in place.
        if (DataContext is ViewModels.WorkspaceScreenViewModel viewModel)
        {
            // GetProperties with no binding flags returns the public instance and static
            // properties. Each one is tested by name and by declared type.
            foreach (var property in typeof(ViewModels.WorkspaceScreenViewModel).GetProperties())
            {
                // The type test is an exact match on IBrush, so a property declared as a concrete
                // brush type, such as SolidColorBrush, is skipped even if it has the Shell prefix.
                // The ordinal comparison is case-sensitive, so a property named "shellText" is not
                // copied.
                if (property.Name.StartsWith("Shell", StringComparison.Ordinal) && property.PropertyType == typeof(IBrush))
                {
                    // The property name becomes the resource key: ShellTextBrush lands under
                    // "ShellTextBrush", the key the builders below look up. The value is read once
                    // here. A later change to the property on the same view model is not copied
                    // until DataContext is set again. Replacing an existing key updates the
                    // dynamic lookups already bound to it.
                    Resources[property.Name] = property.GetValue(viewModel);
                }
            }
        }
    }

    /// <summary>
    /// Takes the DataContext the window hands it (the workspace view model). After the markup is
    /// loaded, the item templates and DataGrid columns that are built in code are attached to the
    /// named lists and grids of the markup.
    /// </summary>
    public WorkspaceScreenView()
    {
        // Must run first: it builds the markup's controls, the keyed templates and the named root
        // that the #Root row command bindings need.
        InitializeComponent();

        // Each section gets a panel from BuildSidebarSection, which nests its own list of nav
        // buttons, one per entry in the section's Items.
        this.FindControl<ItemsControl>("NavigationSectionsList")!.ItemTemplate =
            new FuncDataTemplate<object>((section, scope) => BuildSidebarSection(section, scope));

        // Dashboard
        this.FindControl<ItemsControl>("DashboardRecentSalesList")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildInvoiceItem());
        // Dashboard warnings use the borderless BuildWarningTemplate, while the sync monitor list
        // below uses BuildWarningItem, which adds a warning-coloured border.
        this.FindControl<ItemsControl>("DashboardWarningsList")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildWarningTemplate());

        // POS
        this.FindControl<ItemsControl>("PosCategoryFilterList")!.ItemsPanel = WrapItemsPanelTemplate;
        // A cart card needs this view's name scope to reach the root commands, which is why its
        // builder is an instance method rather than a static one.
        this.FindControl<ItemsControl>("PosCartList")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildCartLineItem());
        // Swaps the toggle's theme look for the track-and-thumb switch. AutoPrintToggle, further
        // down, uses the same builder.
        this.FindControl<ToggleButton>("TaxToggle")!.Template = new FuncControlTemplate<ToggleButton>((owner, scope) => BuildSwitchTemplate(owner, scope));

        // Sync monitor
        this.FindControl<ItemsControl>("SyncWarningsList")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildWarningItem());

        // Customers
        this.FindControl<DataGrid>("CustomersGrid")!.Columns.Add(CreateTemplateColumn("Actions", BuildCustomerActionsCell, 1));

        // Products
        var productsGrid = this.FindControl<DataGrid>("ProductsGrid")!;
        // Inserting at 0 puts Product before every markup column. The three Add calls then append
        // Stock, Status and Actions, in that order, at the end. With star widths, Product at 2
        // gets twice the share of each column set to 1.
        productsGrid.Columns.Insert(0, CreateTemplateColumn("Product", BuildProductNameCell, 2));
        productsGrid.Columns.Add(CreateTemplateColumn("Stock", BuildStockLabelCell, 1));
        productsGrid.Columns.Add(CreateTemplateColumn("Status", BuildStatusBadgeCell, 1));
        productsGrid.Columns.Add(CreateTemplateColumn("Actions", BuildCatalogProductActionsCell, 1));
        // The page size picker shows each option through its Label property.
        this.FindControl<ComboBox>("CatalogPageSizePicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildLabelCell());
        // This is a ContentTemplate, not an ItemTemplate: the host shows a single product detail
        // object, laid out by BuildProductDetailContent.
        this.FindControl<ContentControl>("ProductDetailHost")!.ContentTemplate = new FuncDataTemplate<object>((_, _) => BuildProductDetailContent());

        // Inventory lookup
        var inventoryGrid = this.FindControl<DataGrid>("InventoryGrid")!;
        // After this insert, the markup's first column moves to index 1.
        inventoryGrid.Columns.Insert(0, CreateTemplateColumn("Product", BuildProductNameCell, 2));
        // Because of the insert just before it, index 2 now falls right after the markup's first
        // column. The order becomes Product, first markup column, Stock, then the remaining markup
        // columns.
        inventoryGrid.Columns.Insert(2, CreateTemplateColumn("Stock", BuildStockLabelCell, 1));

        // Sales history
        var salesGrid = this.FindControl<DataGrid>("SalesHistoryGrid")!;
        // Among themselves, these four columns take shares in the ratio 1 : 0.8 : 1.4 : 1.2. Out
        // of 440 px of star space, that gives 100, 80, 140 and 120 px.
        salesGrid.Columns.Add(CreateTemplateColumn("Amount", BuildAmountsCell, 1));
        salesGrid.Columns.Add(CreateTemplateColumn("Profit", BuildProfitCell, 0.8));
        salesGrid.Columns.Add(CreateTemplateColumn("Status", BuildStatusCell, 1.4));
        // The name scope is looked up each time a cell is built rather than once here. It is
        // wrapped in a weak reference, so the cell bindings do not keep it alive. Build returns
        // object, hence the cast to Control.
        salesGrid.Columns.Add(CreateTemplateColumn("Actions", () => (Control)SaleHistoryActionsTemplate.Build(new WeakReference<INameScope?>(NameScope.GetNameScope(this))), 1.2));
        this.FindControl<ComboBox>("SalesStatusPicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildLabelText());
        this.FindControl<ComboBox>("SalesPageSizePicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTertiaryLabelText());
        // Each sale detail line shows its product name above its unit name.
        this.FindControl<DataGrid>("SaleDetailItemsGrid")!.Columns.Insert(0, CreateTemplateColumn("Product", () => (Control)ProductCellTemplate.Build(null!), 2));
        this.FindControl<ItemsControl>("SaleDetailPaymentsList")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPaymentRowTemplate());

        // Purchases
        this.FindControl<ComboBox>("PurchaseStatusPicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildSecondaryLabelText());
        this.FindControl<ComboBox>("PurchasePaymentMethodPicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPurchaseLabelText());
        this.FindControl<ComboBox>("PurchaseProductPicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildDisplayLabelText());
        var purchaseItemsGrid = this.FindControl<DataGrid>("PurchaseItemsGrid")!;
        // Purchase item cells are text boxes bound to each row, so quantities and costs are typed
        // straight into the grid.
        purchaseItemsGrid.Columns.Add(CreateTemplateColumn("Batch", BuildBatchNumberCell, 1));
        purchaseItemsGrid.Columns.Add(CreateTemplateColumn("Expiry", BuildExpiryDateCell, 1));
        purchaseItemsGrid.Columns.Add(CreateTemplateColumn("Unit cost", BuildUnitCostCell, 1));
        purchaseItemsGrid.Columns.Add(CreateTemplateColumn("Quantity", BuildQuantityCell, 1));
        // The remove button's column has an empty header and half the star share of the input
        // columns.
        purchaseItemsGrid.Columns.Add(CreateTemplateColumn(string.Empty, BuildRemovePurchaseItemButton, 0.5));

        // Suppliers
        this.FindControl<DataGrid>("SuppliersGrid")!.Columns.Insert(0, CreateTemplateColumn("Supplier", BuildNameAddressItem, 2));

        // Expenses
        var expensesGrid = this.FindControl<DataGrid>("ExpensesGrid")!;
        // Expense amounts are always drawn in the danger brush. The status badge colours come from
        // each row.
        expensesGrid.Columns.Add(CreateTemplateColumn("Amount", BuildExpenseAmountCell, 1));
        expensesGrid.Columns.Add(CreateTemplateColumn("Status", BuildExpenseStatusCell, 1));
        // The delete column has an empty header and half the star share of the columns before it.
        expensesGrid.Columns.Add(CreateTemplateColumn(string.Empty, BuildDeleteExpenseCell, 0.5));
        this.FindControl<ComboBox>("ExpensePageSizePicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildExpenseLabelCell());

        // Payments
        var paymentsGrid = this.FindControl<DataGrid>("PaymentsGrid")!;
        // Unlike expenses, a payment amount takes its colour from the row's
        // DirectionForegroundBrush.
        paymentsGrid.Columns.Add(CreateTemplateColumn("Amount", BuildTransactionAmountCell, 1));
        paymentsGrid.Columns.Add(CreateTemplateColumn("Status", BuildTransactionStatusCell, 1));
        this.FindControl<ComboBox>("PaymentPageSizePicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTransactionLabelCell());

        // Reports
        this.FindControl<ItemsControl>("ReportPrimaryRowsList")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildReportPrimaryRow());

        // Workstation settings
        this.FindControl<ComboBox>("PrinterPicker")!.ItemTemplate = DisplayNameTemplate;
        this.FindControl<ComboBox>("LanguagePicker")!.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildLabelItem());
        this.FindControl<ToggleButton>("AutoPrintToggle")!.Template = new FuncControlTemplate<ToggleButton>((owner, scope) => BuildSwitchTemplate(owner, scope));
    }

    /// <summary>
    /// Wraps a builder as a star-width template column. The grid calls the builder once for each
    /// cell it creates, and that cell's DataContext is the row item, so a builder only has to set
    /// up bindings. starWidth is relative: a column set to 2 gets twice the width of a column set
    /// to 1 in the same grid.
    /// </summary>
    private static DataGridTemplateColumn CreateTemplateColumn(string header, Func<Control> build, double starWidth)
        => new()
        {
            Header = header,
            Width = new DataGridLength(starWidth, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<object>((_, _) => build())
        };

    /// <summary>
    /// Sidebar entry of a section: the module's nav button, drawn by its own card rather than the
    /// theme's button chrome.
    /// </summary>
    private Control BuildSidebarItem(object? item, INameScope scope)
    {
        // The button arrives with its command, parameter and card content already bound.
        var button = BuildSidebarNavButton();
        // The template holds only a content presenter, so the card is the whole visible button
        // while the Button still handles clicks and runs its Command.
        button.Template = new FuncControlTemplate<Button>((owner, templateScope) => BuildContentPresenterTemplate(owner, templateScope));
        return button;
    }

    /// <summary>
    /// Loads the markup that belongs to this class, creating the named controls the constructor
    /// looks up.
    /// </summary>
    private void InitializeComponent()
        => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// A TemplateBinding ties a template part's property to a property of the control being
    /// templated. Background, padding and similar values set on the toggle therefore flow into the
    /// parts built here.
    /// </summary>
    private static void BindTemplate(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty source)
        => target.Bind(property, (IBinding)new TemplateBinding(source));

    /// <summary>
    /// Resolves the key from the target's place in the tree and updates whenever that entry
    /// changes. This is how the brushes copied in OnDataContextChanged reach these parts.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
        => target.Bind(property, new DynamicResourceExtension(resourceKey));

    // Switch-style toggle: a rounded track with a thumb, followed by the content.
    private static Control BuildSwitchTemplate(ContentControl owner, INameScope scope)
    {
        // The outer border mirrors the toggle's own background, border, corner radius and padding.
        var root = new Border();
        BindTemplate(root, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
        BindTemplate(root, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
        BindTemplate(root, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
        BindTemplate(root, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
        BindTemplate(root, Decorator.PaddingProperty, TemplatedControl.PaddingProperty);

        var layout = new StackPanel();
        root.Child = layout;
        // Values inside the template are set at Template priority rather than as local values, so
        // a local value later set on one of these parts takes precedence.
        layout.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        layout.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
        layout.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

        // A single-cell Grid lets the track and thumb overlap in the same space.
        var switchHost = new Grid();
        layout.Children.Add(switchHost);
        // The host is 46 by 26. The track fills it and the 18 by 18 thumb sits on top.
        switchHost.SetValue(Layoutable.WidthProperty, 46d, BindingPriority.Template);
        switchHost.SetValue(Layoutable.HeightProperty, 26d, BindingPriority.Template);
        switchHost.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

        // The track uses the border brush as its fill, not as an outline.
        var track = new Border();
        switchHost.Children.Add(track);
        track.Name = "SwitchTrack";
        // Both parts are registered in the template's name scope under the same names, so they can
        // be found by name within this template instance.
        scope.Register("SwitchTrack", track);
        // A radius far above half the 26 px height gives fully rounded ends, making the track a
        // pill.
        track.SetValue(Border.CornerRadiusProperty, new CornerRadius(999), BindingPriority.Template);
        BindResource(track, Border.BackgroundProperty, "ShellBorderBrush");

        var thumb = new Border();
        switchHost.Children.Add(thumb);
        thumb.Name = "SwitchThumb";
        scope.Register("SwitchThumb", thumb);
        thumb.SetValue(Layoutable.WidthProperty, 18d, BindingPriority.Template);
        thumb.SetValue(Layoutable.HeightProperty, 18d, BindingPriority.Template);
        thumb.SetValue(Border.CornerRadiusProperty, new CornerRadius(999), BindingPriority.Template);
        BindResource(thumb, Border.BackgroundProperty, "ShellSurfaceBrush");
        // The shadow sits 4 px below the thumb with a 10 px blur, in black at alpha 0x33.
        thumb.SetValue(Border.BoxShadowProperty, BoxShadows.Parse("0 4 10 0 #33000000"), BindingPriority.Template);
        thumb.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
        thumb.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        // Left alignment plus a 4 px left margin puts the thumb at x 4 to 22 of the 46 px host.
        // Centred in the 26 px height, it leaves 4 px above and below. This builder only ever
        // places the thumb at that left position.
        thumb.SetValue(Layoutable.MarginProperty, new Thickness(4, 0, 0, 0), BindingPriority.Template);

        // The toggle's content appears to the right of the switch, 10 px away, as set by the panel
        // spacing.
        var presenter = new ContentPresenter();
        layout.Children.Add(presenter);
        BindTemplate(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
        BindTemplate(presenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
        BindTemplate(presenter, ContentPresenter.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
        BindTemplate(presenter, ContentPresenter.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);

        return root;
    }

    /// <summary>
    /// A bare button template containing only a content presenter, with no background, border or
    /// pointer-over visuals of its own. The button's Padding becomes the presenter's padding.
    /// </summary>
    private static Control BuildContentPresenterTemplate(ContentControl owner, INameScope scope)
    {
        var presenter = new ContentPresenter();
        // Named and registered under the conventional content presenter part name, within the
        // template's scope.
        presenter.Name = "PART_ContentPresenter";
        scope.Register("PART_ContentPresenter", presenter);
        BindTemplate(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
        BindTemplate(presenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
        BindTemplate(presenter, ContentPresenter.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
        BindTemplate(presenter, ContentPresenter.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
        BindTemplate(presenter, ContentPresenter.PaddingProperty, TemplatedControl.PaddingProperty);
        return presenter;
    }

    // Sidebar section: a muted heading above the section's items.
    private Control BuildSidebarSection(object? section, INameScope scope)
    {
        // The 18 px bottom margin separates one section from the next.
        var panel = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 18),
            Spacing = 10
        };

        // The heading shows the section's Label in the muted sidebar brush at 12 pt semibold.
        var heading = new TextBlock();
        panel.Children.Add(heading);
        heading.Bind(TextBlock.TextProperty, new Binding("Label"));
        heading.FontSize = 12;
        heading.FontWeight = FontWeight.SemiBold;
        BindResource(heading, TextBlock.ForegroundProperty, "ShellSidebarMutedBrush");

        // The inner list reads the section's Items and builds one nav button per entry.
        var items = new ItemsControl();
        panel.Children.Add(items);
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        // Each entry gets a new button from BuildSidebarItem.
        items.ItemTemplate = new FuncDataTemplate<object>((item, itemScope) => BuildSidebarItem(item, itemScope));

        return panel;
    }

    /// <summary>
    /// A static shared template is fine here because each build creates a new label.
    /// </summary>
    private static readonly FuncDataTemplate<object> DisplayNameTemplate =
        new((_, _) => BuildDisplayNameLabel());

    /// <summary>
    /// The same applies to this panel template: each build returns a new WrapPanel, so lists never
    /// share one panel instance.
    /// </summary>
    private static readonly FuncTemplate<Panel?> WrapItemsPanelTemplate =
        new(() => new WrapPanel());

    private static Control BuildDisplayNameLabel()
    {
        var label = new TextBlock();
        // The [!Property] indexer binds the property, the same as calling Bind.
        label[!TextBlock.TextProperty] = new Binding("DisplayName");
        label[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellTextBrush");
        return label;
    }

    private Control BuildReportPrimaryRow()
    {
        // Only the top edge has a 1 px border, so adjacent rows are separated by a single line and
        // the first row has a line above it.
        var rowBorder = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        rowBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ShellBorderBrush"));

        // The six star columns add up to 6.7 shares. At 670 px wide they get 160, 115, 100, 100,
        // 100 and 95 px. MinHeight keeps rows at least 62 px tall even when the text is short.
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

        // The three metrics go in columns 2 to 4 and are right-aligned, so their figures line up.
        grid.Children.Add(CreateMetricCell("MetricOne", 2));
        grid.Children.Add(CreateMetricCell("MetricTwo", 3));
        grid.Children.Add(CreateMetricCell("MetricThree", 4));

        // The sixth column centres whichever status forms are visible.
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
        // The badge's visibility comes from a flag on the root view model, not from the row, so it
        // applies to every row at once.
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
        // The plain status text has its own root flag, independent of the badge's flag. The screen
        // can therefore show the badge, the plain text, both or neither.
        statusPlainText.Bind(Visual.IsVisibleProperty, CreateRootBinding("DataContext.ShowReportPrimaryPlainSixthColumn"));
        statusPlainText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));
        statusPanel.Children.Add(statusPlainText);

        return rowBorder;
    }

    /// <summary>
    /// Places a right-aligned text cell bound to the given path in the given grid column.
    /// </summary>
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
    /// Builds a binding that finds the element named Root through this view's name scope and reads
    /// the given path from it.
    /// </summary>
    private Binding CreateRootBinding(string path)
    {
        var binding = new Binding(path)
        {
            ElementName = "Root"
        };

        // This runs when a template builds its row, after InitializeComponent has given the view
        // its name scope.
        var scope = NameScope.GetNameScope(this);
        if (scope != null)
        {
            // If the view has no name scope, NameScope stays unset and the binding resolves the
            // element name without it.
            binding.NameScope = new WeakReference<INameScope?>(scope);
        }

        return binding;
    }

    /// <summary>
    /// Builds one sidebar entry as a button whose card shows an icon, a label and an optional
    /// status badge. All of these are bound to the nav item.
    /// </summary>
    private Button BuildSidebarNavButton()
    {
        var button = new Button
        {
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        button.Classes.Add("sidebarNavButton");
        // The command comes from the root element's DataContext, which is the workspace view
        // model, not from the nav item.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectModuleCommand")
        {
            ElementName = "Root",
            NameScope = new WeakReference<INameScope>(NameScope.GetNameScope(this))
        });
        // A binding with no path passes the nav item itself as the parameter, so
        // SelectModuleCommand receives the module that was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());

        // The card has a fixed size of 252 by 70. Stretch alignment does not widen it beyond that
        // Width.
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

        // The three columns are Auto, star and Auto: the icon tile on the left, the label in the
        // middle filling the remaining space, and the badge on the right.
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

        // The 38 px rounded tile is coloured by the item's IconTileBrush, with an 18 px icon
        // centred inside it.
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
        // The badge sits in the right-hand Auto column.
        Grid.SetColumn(badge, 2);
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBadgeBackgroundBrush"));
        // The badge stays hidden unless the item's ShowStatusBadge is true.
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

    /// <summary>
    /// Builds a warning card for the sync monitor list: soft warning fill, warning-coloured border
    /// and text.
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
        container.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSoftWarningBrush"));
        container.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ShellWarningBrush"));

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        // A binding with no path uses the item itself as the text, so the list's entries are the
        // messages themselves.
        message.Bind(TextBlock.TextProperty, new Binding());
        message.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellWarningBrush"));

        container.Child = message;
        return container;
    }

    /// <summary>
    /// Builds a recent sale card with the invoice number and customer on the left, and the total
    /// and payment method on the right.
    /// </summary>
    private static Control BuildInvoiceItem()
    {
        var container = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(18)
        };
        container.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSoftPrimaryBrush"));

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
        Grid.SetColumn(right, 1);

        var totalAmount = new TextBlock { FontWeight = FontWeight.SemiBold };
        // The N2 format gives two decimals with group separators. In a culture that groups with
        // commas and uses a decimal point, a TotalAmount of 1234.5 shows as "₦1,234.50".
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

    /// <summary>
    /// Builds one cart line card: name and quantity, line total, and a row of decrement, increment
    /// and remove buttons.
    /// </summary>
    private Control BuildCartLineItem()
    {
        // The scope is captured once per card and shared by the card's three buttons.
        var rootScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this));

        var productName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        productName.Bind(TextBlock.TextProperty, new Binding("ProductName"));
        productName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));

        var quantity = new TextBlock();
        // N2 always shows two decimals, so a quantity of 3 reads "Qty / 3.00" and 1.5 reads "Qty /
        // 1.50".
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
        // The action row sits in row 1 and spans both columns, under the name and the total.
        Grid.SetRow(actions, 1);
        Grid.SetColumnSpan(actions, 2);
        // Each button runs a root command and passes the cart line as its parameter.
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

    /// <summary>
    /// Builds an icon-style button whose command path starts at #Root. The weak name scope
    /// reference is what lets that #Root name resolve.
    /// </summary>
    private static Button CreateCartLineButton(string commandPath, Control content, WeakReference<INameScope?> rootScope)
    {
        var button = new Button { Content = content };
        button.Classes.Add("tableIconButton");
        // The path refers to #Root, which is found through the name scope supplied here.
        button.Bind(Button.CommandProperty, new Binding(commandPath) { NameScope = rootScope });
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }

    /// <summary>
    /// Shows the row's StockLabel in semibold.
    /// </summary>
    private static Control BuildStockLabelCell()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("StockLabel"));
        text.FontWeight = FontWeight.SemiBold;
        // The colour comes from the row's StockBrush, so stock levels can be coloured per product.
        text.Bind(TextBlock.ForegroundProperty, new Binding("StockBrush"));
        return text;
    }

    /// <summary>
    /// Builds a pill badge whose fill, text and text colour all come from the row.
    /// </summary>
    private static Control BuildStatusBadgeCell()
    {
        var badge = new Border
        {
            Padding = new Thickness(8, 1, 8, 1),
            CornerRadius = new CornerRadius(999)
        };
        // The fill comes from the row. Left alignment keeps the pill only as wide as its text
        // instead of filling the cell.
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush"));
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

    /// <summary>
    /// Builds the View, Edit and Delete buttons for a catalog product. Each one passes the product
    /// row to its command.
    /// </summary>
    private Control BuildCatalogProductActionsCell()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        panel.Children.Add(CreateCatalogProductActionButton(
            "#Root.DataContext.ViewCatalogProductCommand",
            null,
            "View product",
            "eye",
            "ShellInfoBrush"));

        // Edit is the only button that also binds its enabled state, to CanEditProducts on the
        // root view model.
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

    /// <summary>
    /// Builds an icon button bound to a root command, with an optional enabled-state path, a
    /// tooltip, an icon name and a brush key.
    /// </summary>
    private Button CreateCatalogProductActionButton(
        string commandPath,
        string? isEnabledPath,
        string tip,
        string iconName,
        string iconBrushKey)
    {
        var button = new Button();
        button.Classes.Add("tableIconButton");
        button.Bind(Button.CommandProperty, new Binding(commandPath) { NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this)) });
        button.Bind(Button.CommandParameterProperty, new Binding());
        // When isEnabledPath is null, no IsEnabled binding is made.
        if (isEnabledPath != null)
        {
            button.Bind(Button.IsEnabledProperty, new Binding(isEnabledPath) { NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this)) });
        }
        ToolTip.SetTip(button, tip);

        var icon = new LucideIcon();
        button.Content = icon;
        icon.IconName = iconName;
        icon.Width = 16;
        icon.Height = 16;
        icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension(iconBrushKey));
        return button;
    }

    /// <summary>
    /// Shows an option's Label in the catalog page size picker.
    /// </summary>
    private static Control BuildLabelCell()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }

    /// <summary>
    /// Builds the product cell: a 48 px thumbnail tile next to the semibold product name.
    /// </summary>
    private static Control BuildProductNameCell()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*")
        };

        var thumbnail = new Border
        {
            Width = 48,
            Height = 48,
            CornerRadius = new CornerRadius(12)
        };
        thumbnail.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSurfaceBrush"));
        // ClipToBounds crops the UniformToFill image, which fills the tile and can overflow it on
        // one axis, to the 48 by 48 tile.
        thumbnail.ClipToBounds = true;
        row.Children.Add(thumbnail);

        var thumbnailContent = new Grid();
        thumbnail.Child = thumbnailContent;

        var preview = new Image();
        preview.Bind(Image.SourceProperty, new Binding("ImagePreview"));
        preview.Stretch = Stretch.UniformToFill;
        // The image and the package icon overlap in one cell. Each is shown by its own row flag,
        // HasImagePreview or ShowImagePlaceholder.
        preview.Bind(Visual.IsVisibleProperty, new Binding("HasImagePreview"));
        thumbnailContent.Children.Add(preview);

        var placeholder = new LucideIcon
        {
            IconName = "package",
            Width = 20,
            Height = 20
        };
        placeholder.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension("ShellMutedBrush"));
        placeholder.HorizontalAlignment = HorizontalAlignment.Center;
        placeholder.VerticalAlignment = VerticalAlignment.Center;
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("ShowImagePlaceholder"));
        thumbnailContent.Children.Add(placeholder);

        var name = new TextBlock();
        Grid.SetColumn(name, 1);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.Margin = new Thickness(14, 0, 0, 0);
        name.FontWeight = FontWeight.SemiBold;
        name.VerticalAlignment = VerticalAlignment.Center;
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));
        row.Children.Add(name);

        return row;
    }


    /// <summary>
    /// Builds the statement, edit and delete buttons, right-aligned with 10 px between them.
    /// </summary>
    private Control BuildCustomerActionsCell()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 10.0
        };
        panel.Children.Add(CreateCustomerActionButton("ViewCustomerStatementCommand", "View statement", "file-text", "ShellInfoBrush"));
        panel.Children.Add(CreateCustomerActionButton("EditCustomerCommand", "Edit customer", "pencil", "ShellMutedBrush"));
        panel.Children.Add(CreateCustomerActionButton("DeleteCustomerCommand", "Delete customer", "trash-2", "ShellDangerBrush"));
        return panel;
    }

    /// <summary>
    /// Builds one customer action button whose command is taken from the root view model by name.
    /// </summary>
    private Button CreateCustomerActionButton(string commandName, string tip, string iconName, string brushKey)
    {
        var button = new Button();
        button.Classes.Add("tableIconButton");
        // The command name is prefixed with "DataContext.". For example, "EditCustomerCommand"
        // becomes "DataContext.EditCustomerCommand", read from the element named Root.
        button.Bind(Button.CommandProperty, CreateRootBinding("DataContext." + commandName));
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, tip);

        var icon = new LucideIcon
        {
            IconName = iconName,
            Width = 16.0,
            Height = 16.0
        };
        icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension(brushKey));
        button.Content = icon;
        return button;
    }


    /// <summary>
    /// Builds a right-aligned amounts stack: the total in the primary brush, then smaller paid and
    /// due lines.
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

        // The format wraps the row's text. A PaidDisplay of "500.00" shows as "PAID: 500.00".
        panel.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("PaidDisplay") { StringFormat = "PAID: {0}" },
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ShellMutedBrush")
        });

        // The due line in the danger brush appears only while the row's HasBalanceDue is true.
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

    /// <summary>
    /// Shows the row's ProfitDisplay right-aligned in the success brush.
    /// </summary>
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

    /// <summary>
    /// Puts two badges side by side, 6 px apart: the sale status and the payment status.
    /// </summary>
    private static Control BuildStatusCell()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };

        // The same BuildBadge layout is used twice, differing only in the property paths it reads.
        panel.Children.Add(BuildBadge("StatusBackgroundBrush", "StatusText", "StatusForegroundBrush"));
        panel.Children.Add(BuildBadge("PaymentStatusBackgroundBrush", "PaymentStatusText", "PaymentStatusForegroundBrush"));

        return panel;
    }

    /// <summary>
    /// Builds a pill badge from three property paths on the row: its fill, its text and its text
    /// colour.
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

    /// <summary>
    /// Builds the sale history Actions cell: view, record payment, print and void buttons,
    /// right-aligned.
    /// </summary>
    private static class SaleHistoryActionsTemplate
    {
        public static object Build(System.WeakReference<INameScope?> rootScope)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right
            };

            // Each button runs a root command and passes the sale row as its parameter.
            var viewButton = CreateActionButton("#Root.DataContext.ViewSaleHistoryCommand", "View sale", "eye", "ShellMutedBrush", rootScope);
            panel.Children.Add(viewButton);

            var recordPaymentButton = CreateActionButton("#Root.DataContext.RecordSalePaymentCommand", "Record payment", "banknote", "ShellSuccessBrush", rootScope);
            // Record payment is hidden entirely when the row's CanRecordPayment is false.
            recordPaymentButton.Bind(Visual.IsVisibleProperty, new Binding("CanRecordPayment"));
            panel.Children.Add(recordPaymentButton);

            var printButton = CreateActionButton("#Root.DataContext.PrintSaleHistoryRowCommand", "Print receipt", "printer", "ShellMutedBrush", rootScope);
            panel.Children.Add(printButton);

            var voidButton = CreateActionButton("#Root.DataContext.VoidSaleHistoryCommand", "Void sale", "circle-x", "ShellDangerBrush", rootScope);
            // Void stays visible but is disabled when the row's CanVoid is false.
            voidButton.Bind(InputElement.IsEnabledProperty, new Binding("CanVoid"));
            panel.Children.Add(voidButton);

            return panel;
        }

        /// <summary>
        /// Builds one icon button with a tooltip, bound to a #Root command through the given weak
        /// name scope.
        /// </summary>
        private static Button CreateActionButton(string commandPath, string tip, string iconName, string brushKey, System.WeakReference<INameScope?> rootScope)
        {
            var button = new Button();
            button.Classes.Add("tableIconButton");
            button.Bind(Button.CommandProperty, new Binding(commandPath) { NameScope = rootScope });
            button.Bind(Button.CommandParameterProperty, new Binding());
            ToolTip.SetTip(button, tip);

            var icon = new LucideIcon
            {
                IconName = iconName,
                Width = 16,
                Height = 16
            };
            icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension(brushKey));
            button.Content = icon;

            return button;
        }
    }

    /// <summary>
    /// Builds the sale detail Product cell: the product name in semibold above a smaller unit name
    /// in the muted brush.
    /// </summary>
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

    /// <summary>
    /// Builds a payment row with the method on the left and the amount in an Auto column on the
    /// right.
    /// </summary>
    private static Control BuildPaymentRowTemplate()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 0, 0, 12)
        };

        var methodText = new TextBlock();
        methodText.Bind(TextBlock.TextProperty, new Binding("PaymentMethod"));
        // The resource observable looks the brush up from the control's own place in the tree, so
        // the colour is applied once the control is attached and follows later changes to the
        // resource.
        methodText.Bind(TextBlock.ForegroundProperty, methodText.GetResourceObservable("ShellMutedBrush"));
        grid.Children.Add(methodText);

        var amountText = new TextBlock();
        Grid.SetColumn(amountText, 1);
        amountText.Bind(TextBlock.TextProperty, new Binding("AmountDisplay"));
        amountText.Bind(TextBlock.ForegroundProperty, amountText.GetResourceObservable("ShellTextBrush"));
        grid.Children.Add(amountText);

        return grid;
    }

    /// <summary>
    /// Builds a text block bound to Label.
    /// </summary>
    private static Control BuildLabelTemplate()
    {
        var labelText = new TextBlock();
        labelText.Bind(TextBlock.TextProperty, new Binding("Label"));
        return labelText;
    }

    /// <summary>
    /// Builds a dashboard warning: a rounded soft-warning card with wrapping text in the warning
    /// brush.
    /// </summary>
    private static Control BuildWarningTemplate()
    {
        var border = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(16)
        };
        // The background is resolved from the border's own place in the tree, like the text brush
        // below.
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("ShellSoftWarningBrush"));

        var warningText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        warningText.Bind(TextBlock.TextProperty, new Binding());
        warningText.Bind(TextBlock.ForegroundProperty, warningText.GetResourceObservable("ShellWarningBrush"));
        border.Child = warningText;

        return border;
    }

    /// <summary>
    /// Builds a two-line entry: DisplayName above a smaller, muted Badge line.
    /// </summary>
    private static Control BuildBadgedEntryTemplate()
    {
        var panel = new StackPanel
        {
            Spacing = 2
        };

        var nameText = new TextBlock();
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        panel.Children.Add(nameText);

        var badgeText = new TextBlock
        {
            FontSize = 11
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("Badge"));
        badgeText.Bind(TextBlock.ForegroundProperty, badgeText.GetResourceObservable("ShellMutedBrush"));
        panel.Children.Add(badgeText);

        return panel;
    }

    /// <summary>
    /// This and the other one-line label builders each create a text block bound to Label. The
    /// exception is BuildDisplayLabelText, which binds DisplayLabel.
    /// </summary>
    private static Control BuildLabelText() => CreateBoundTextBlock("Label");

    private static Control BuildDisplayLabelText() => CreateBoundTextBlock("DisplayLabel");

    private static Control BuildPurchaseLabelText() => CreateBoundTextBlock("Label");

    /// <summary>
    /// Batch number input for a purchase item row. A TextBox's Text binding is two-way by default,
    /// so edits are written back to the row.
    /// </summary>
    private static Control BuildBatchNumberCell()
    {
        var textBox = CreateInlineInput("BatchNumber");
        textBox.Watermark = "Batch";
        return textBox;
    }

    private static Control BuildExpiryDateCell()
    {
        var textBox = CreateInlineInput("ExpiryDateText");
        // The watermark shows only while the box is empty. This builder does no date checking.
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

    /// <summary>
    /// Builds the remove button for a purchase item, which runs the root's
    /// RemovePurchaseItemCommand.
    /// </summary>
    private Control BuildRemovePurchaseItemButton()
    {
        var button = new Button();
        button.Classes.Add("tableIconButton");
        button.Bind(Button.CommandProperty, new Binding("#Root.DataContext.RemovePurchaseItemCommand") { NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this)) });
        // The empty binding passes the purchase item row as the parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var icon = new LucideIcon
        {
            IconName = "trash-2",
            Width = 16d,
            Height = 16d
        };
        icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension("ShellDangerBrush"));
        button.Content = icon;

        return button;
    }

    private static Control BuildSecondaryLabelText() => CreateBoundTextBlock("Label");

    private static Control BuildTertiaryLabelText() => CreateBoundTextBlock("Label");

    /// <summary>
    /// Builds the Supplier cell: the name in semibold above a smaller, muted address.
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

    /// <summary>
    /// Creates a text block whose Text follows the given path on its DataContext.
    /// </summary>
    private static TextBlock CreateBoundTextBlock(string path)
    {
        var textBlock = new TextBlock();
        textBlock.Bind(TextBlock.TextProperty, new Binding(path));
        return textBlock;
    }

    /// <summary>
    /// Creates a text box with the tableInlineInput class, so it takes the styles for inputs inside
    /// table cells.
    /// </summary>
    private static TextBox CreateInlineInput(string path)
    {
        var textBox = new TextBox();
        textBox.Classes.Add("tableInlineInput");
        // This binding is two-way by default for TextBox.Text, which is what carries typed values
        // back to the row item.
        textBox.Bind(TextBox.TextProperty, new Binding(path));
        return textBox;
    }

    /// <summary>
    /// Shows the expense amount in semibold, in the danger brush.
    /// </summary>
    private static Control BuildExpenseAmountCell()
    {
        var amount = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        amount.Bind(TextBlock.TextProperty, new Binding("AmountDisplay") { Mode = BindingMode.OneWay });
        amount.Bind(TextBlock.ForegroundProperty, amount.GetResourceObservable("ShellDangerBrush"));
        return amount;
    }

    /// <summary>
    /// Builds a pill status badge for an expense, coloured from the row. Its padding is 8 px on the
    /// sides and 1 px on top and bottom.
    /// </summary>
    private static Control BuildExpenseStatusCell()
    {
        var badge = new Border
        {
            Padding = new Avalonia.Thickness(8, 1),
            CornerRadius = new Avalonia.CornerRadius(999),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush") { Mode = BindingMode.OneWay });

        var status = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusText") { Mode = BindingMode.OneWay });
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush") { Mode = BindingMode.OneWay });

        badge.Child = status;
        return badge;
    }

    /// <summary>
    /// Builds the right-aligned delete button for an expense row.
    /// </summary>
    private Control BuildDeleteExpenseCell()
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Right
        };
        button.Classes.Add("tableIconButton");
        // The source is fixed when the cell is built: the control named Root in this view's scope,
        // or the view itself if no such control is found. The command path is read from that
        // source's DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.DeleteExpenseCommand")
        {
            Source = this.FindControl<Control>("Root") ?? this,
            Mode = BindingMode.OneWay
        });
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "Delete expense");

        var icon = new LucideIcon
        {
            IconName = "trash-2",
            Width = 16,
            Height = 16
        };
        icon.Bind(LucideIcon.IconBrushProperty, icon.GetResourceObservable("ShellDangerBrush"));

        button.Content = icon;
        return button;
    }

    private static Control BuildExpenseLabelCell()
    {
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label") { Mode = BindingMode.OneWay });
        return label;
    }

    /// <summary>
    /// Shows the transaction amount in bold.
    /// </summary>
    private static Control BuildTransactionAmountCell()
    {
        var amount = new TextBlock
        {
            FontWeight = FontWeight.Bold
        };
        amount.Bind(TextBlock.TextProperty, new Binding("AmountDisplay") { Mode = BindingMode.OneWay });
        // The colour comes from the row's direction brush, so each transaction's amount can be
        // coloured by its direction.
        amount.Bind(TextBlock.ForegroundProperty, new Binding("DirectionForegroundBrush") { Mode = BindingMode.OneWay });
        return amount;
    }

    /// <summary>
    /// Builds the payment status badge in the same pill layout as the expense badge.
    /// </summary>
    private static Control BuildTransactionStatusCell()
    {
        var badge = new Border
        {
            Padding = new Avalonia.Thickness(8, 1),
            CornerRadius = new Avalonia.CornerRadius(999),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush") { Mode = BindingMode.OneWay });

        var status = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold
        };
        status.Bind(TextBlock.TextProperty, new Binding("StatusText") { Mode = BindingMode.OneWay });
        status.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush") { Mode = BindingMode.OneWay });

        badge.Child = status;
        return badge;
    }

    /// <summary>
    /// Shows an option's Label in the payment page size picker.
    /// </summary>
    private static Control BuildTransactionLabelCell()
    {
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label") { Mode = BindingMode.OneWay });
        return label;
    }

    /// <summary>
    /// Shows each language option's Label in the language picker.
    /// </summary>
    private static Control BuildLabelItem()
    {
        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label") { Mode = BindingMode.OneWay });
        return label;
    }

    /// <summary>
    /// Lays out the product detail with the summary (image and key fields) on top and the profile
    /// cards below, 18 px apart.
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
        // The first column is fixed at 280 px for the image card. With the card's 16 px right
        // margin, the card itself is 264 px wide. The details take the rest of the width.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("280,*") };
        grid.Children.Add(BuildImageCard());

        var details = new StackPanel { Spacing = 14 };
        Grid.SetColumn(details, 1);

        var chips = new WrapPanel();
        // The category, item type and status chips each pair a soft fill with a matching stronger
        // text brush.
        chips.Children.Add(CreateChip("CategoryLabel", "ShellSoftPrimaryBrush", "ShellPrimaryBrush"));
        chips.Children.Add(CreateChip("ItemTypeLabel", "ShellSoftInfoBrush", "ShellInfoBrush"));
        chips.Children.Add(CreateChip("StatusLabel", "ShellSoftSuccessBrush", "ShellSuccessBrush"));
        details.Children.Add(chips);

        var fields = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
        };
        // The arguments after the brush are row, column and margin. Left cells take a 10 px right
        // margin and right cells a 10 px left margin, leaving a 20 px gap. Rows 0 to 2 also keep
        // 14 px below them. SKU and Barcode are the only fields set to wrap.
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

    /// <summary>
    /// Builds the image card, which shows either the product image with its status or a placeholder
    /// icon with text.
    /// </summary>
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
        // The preview and the placeholder overlap in one cell. Each is shown by its own flag from
        // the product.
        preview.Bind(Visual.IsVisibleProperty, new Binding("HasImagePreview"));
        var image = new Image { Height = 220, Stretch = Stretch.UniformToFill };
        image.Bind(Image.SourceProperty, new Binding("ImagePreview"));
        preview.Children.Add(image);
        preview.Children.Add(CreateBoundText("StatusLabel", "ShellMutedBrush"));
        content.Children.Add(preview);

        var placeholder = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 10
        };
        // The placeholder is shown by ShowImagePlaceholder, independently of HasImagePreview.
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

    /// <summary>
    /// Places the operational profile and controls cards side by side in two equal columns.
    /// </summary>
    private static Grid BuildProductProfile()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };

        // A 10 px right margin here and a 10 px left margin on the controls card give a 20 px gap
        // between the cards.
        var profile = CreateSectionCard("Operational Profile", new Thickness(0, 0, 10, 0), out var profileItems);
        profileItems.Children.Add(CreateBoundText("GenericNameDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("DosageFormDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("FundingSourceDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("DepartmentNameDisplay", "ShellMutedBrush"));
        profileItems.Children.Add(CreateBoundText("ProgramNameDisplay", "ShellMutedBrush"));
        grid.Children.Add(profile);

        var controls = CreateSectionCard("Controls", new Thickness(10, 0, 0, 0), out var controlItems);
        Grid.SetColumn(controls, 1);
        controlItems.Children.Add(CreateBoundText("TrackInventoryDisplay", "ShellMutedBrush"));
        controlItems.Children.Add(CreateBoundText("RequiresBatchDisplay", "ShellMutedBrush"));
        controlItems.Children.Add(CreateBoundText("AllowDecimalQtyDisplay", "ShellMutedBrush"));
        controlItems.Children.Add(CreateBoundText("IsControlledDisplay", "ShellMutedBrush"));
        // Description is the only entry in these cards that wraps and uses the main text brush.
        controlItems.Children.Add(CreateBoundText("Description", "ShellTextBrush", true));
        grid.Children.Add(controls);

        return grid;
    }

    /// <summary>
    /// Builds a section card whose stack starts with an 18 pt heading. The stack is handed back
    /// through items so the caller can add rows below the heading.
    /// </summary>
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
        // The 8 px right and bottom margins keep chips apart both along a line and between wrapped
        // lines of the WrapPanel.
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
    /// Builds one detail field, a fixed label above a bound value, and places it at the given row
    /// and column of the parent grid.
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

    /// <summary>
    /// Creates fixed semibold text in the main text brush, used for field labels, headings and the
    /// placeholder caption.
    /// </summary>
    private static TextBlock CreateLabel(string text)
    {
        var label = new TextBlock { Text = text, FontWeight = FontWeight.SemiBold };
        SetResource(label, TextBlock.ForegroundProperty, "ShellTextBrush");
        return label;
    }

    /// <summary>
    /// Creates text bound to a property path and coloured by a resource key. It wraps only when
    /// wrap is true.
    /// </summary>
    private static TextBlock CreateBoundText(string path, string brushKey, bool wrap = false)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path));
        SetResource(text, TextBlock.ForegroundProperty, brushKey);
        if (wrap)
        {
            text.TextWrapping = TextWrapping.Wrap;
        }

        return text;
    }

    /// <summary>
    /// Binds the property to the control's resource observable for the key, so the value follows
    /// that resource as it is resolved from the control's place in the tree.
    /// </summary>
    private static void SetResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
}
