/*
 * Builds the workspace chooser's item visuals in code for the login screen. The data template
 * creates one card per WorkspaceMembershipOptionViewModel, and the container template reduces each
 * ListBoxItem to a single content presenter. Every card element binds by property name to the item
 * the template is applied to, so the card's colours, border, texts and badges come from that view
 * model, and only fonts, spacing and the three text colours are fixed here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Telretor.Desktop.App.ViewModels;

namespace Telretor.Desktop.App.Views;

public partial class LoginScreenView : UserControl
{
    /// <summary>
    /// Each workspace item is drawn by BuildWorkspaceCard, bound to the membership it shows.
    /// </summary>
    private static IDataTemplate CreateWorkspaceMembershipTemplate()
        => new FuncDataTemplate<WorkspaceMembershipOptionViewModel>((_, _) => BuildWorkspaceCard());

    /// <summary>
    /// A bare container for the workspace chooser: only the named content presenter, so the card
    /// draws its own highlight and the chooser styles can clear the presenter's background.
    /// </summary>
    private static IControlTemplate CreateWorkspaceItemContainerTemplate()
        => new FuncControlTemplate<ListBoxItem>((_, scope) => new ContentPresenter
        {
            Name = "PART_ContentPresenter",
            [!ContentPresenter.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
            [!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
            [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
            [!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty),
            [!ContentPresenter.VerticalContentAlignmentProperty] = new TemplateBinding(ContentControl.VerticalContentAlignmentProperty)
        }.RegisterInNameScope(scope));

    /// <summary>
    /// Creates a new control tree on each call. None of its bindings name a source, so they resolve
    /// against the membership item set as the card's DataContext. A renamed view model property
    /// leaves its element blank without failing the build.
    /// </summary>
    private static Control BuildWorkspaceCard()
    {
        // The bottom margin of 12 keeps a gap between cards stacked in the list.
        var card = new Border
        {
            Margin = new Thickness(0, 0, 0, 12),
            Padding = new Thickness(16),
            CornerRadius = new CornerRadius(20)
        };
        card.Bind(Border.BackgroundProperty, new Binding("CardBackground"));
        card.Bind(Border.BorderBrushProperty, new Binding("CardBorderBrush"));
        // The view model supplies the thickness as a string. Thickness.Parse turns "2" into 2 on
        // every side and "1,2" into 1 left and right and 2 top and bottom. A null value becomes
        // "0", which gives no border.
        card.Bind(Border.BorderThicknessProperty, new Binding("CardBorderThickness") { Converter = new FuncValueConverter<string, Thickness>(value => Thickness.Parse(value ?? "0")) });

        // The star column takes the width left over for the text details, and the Auto column
        // sizes to the action badge at the right edge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        card.Child = grid;

        var details = new StackPanel
        {
            Spacing = 6
        };
        grid.Children.Add(details);

        // The text colours are fixed opaque ARGB values, so they stay the same whatever the item's
        // state.
        var workspaceName = new TextBlock
        {
            FontSize = 22,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(0xFF0F172A)
        };
        workspaceName.Bind(TextBlock.TextProperty, new Binding("WorkspaceName"));
        details.Children.Add(workspaceName);

        var summary = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFF166534)
        };
        summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
        details.Children.Add(summary);

        var detail = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFF64748B),
            TextWrapping = TextWrapping.Wrap
        };
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        details.Children.Add(detail);

        // A radius of 999 is larger than half of any badge height, so the ends are always fully
        // rounded. Left alignment keeps the badge as wide as its text instead of the stack panel's
        // width.
        var stateBadge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(10, 4, 10, 4),
            CornerRadius = new CornerRadius(999)
        };
        stateBadge.Bind(Border.BackgroundProperty, new Binding("StateBadgeBackground"));
        details.Children.Add(stateBadge);

        var stateText = new TextBlock();
        stateText.Bind(TextBlock.TextProperty, new Binding("AccessState"));
        stateText.Bind(TextBlock.ForegroundProperty, new Binding("StateBadgeForeground"));
        stateBadge.Child = stateText;

        // Top alignment keeps the action badge beside the workspace name rather than stretched
        // down the card's height.
        var actionBadge = new Border
        {
            Padding = new Thickness(12, 6, 12, 6),
            CornerRadius = new CornerRadius(999),
            VerticalAlignment = VerticalAlignment.Top
        };
        // Column 1 is the Auto column. The details panel stays in column 0 by default.
        Grid.SetColumn(actionBadge, 1);
        actionBadge.Bind(Border.BackgroundProperty, new Binding("ActionBadgeBackground"));
        grid.Children.Add(actionBadge);

        var actionText = new TextBlock();
        actionText.Bind(TextBlock.TextProperty, new Binding("ActionBadgeText"));
        actionText.Bind(TextBlock.ForegroundProperty, new Binding("ActionBadgeForeground"));
        actionBadge.Child = actionText;

        // The card is the template's root, so it receives the item's DataContext.
        return card;
    }
}
