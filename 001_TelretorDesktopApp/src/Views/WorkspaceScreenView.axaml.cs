using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.Templates;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    private void InitializeComponent()
        => AvaloniaXamlLoader.Load(this);

    private static void BindTemplate(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty source)
        => target.Bind(property, (IBinding)new TemplateBinding(source));

    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
        => target.Bind(property, new DynamicResourceExtension(resourceKey));

    // Switch-style toggle: a rounded track with a thumb, followed by the content.
    private static Control BuildSwitchTemplate(ContentControl owner, INameScope scope)
    {
        var root = new Border();
        // These template bindings make the owning control's Background, border, corner radius and
        // padding show on the outer border.
        BindTemplate(root, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
        BindTemplate(root, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
        BindTemplate(root, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
        BindTemplate(root, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
        BindTemplate(root, Decorator.PaddingProperty, TemplatedControl.PaddingProperty);

        var layout = new StackPanel();
        root.Child = layout;
        // Template priority lets local values and selector-triggered style setters override these,
        // while plain style setters do not.
        layout.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        layout.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
        layout.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

        var switchHost = new Grid();
        layout.Children.Add(switchHost);
        switchHost.SetValue(Layoutable.WidthProperty, 46d, BindingPriority.Template);
        switchHost.SetValue(Layoutable.HeightProperty, 26d, BindingPriority.Template);
        switchHost.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

        var track = new Border();
        switchHost.Children.Add(track);
        track.Name = "SwitchTrack";
        // Registering in the template's name scope lets the track and thumb be found by name once
        // the template is applied.
        scope.Register("SwitchTrack", track);
        // A radius far above half the height clamps to a full pill, so the 26-high track and the
        // 18-square thumb stay rounded if their sizes change.
        track.SetValue(Border.CornerRadiusProperty, new CornerRadius(999), BindingPriority.Template);
        // A dynamic resource re-resolves when the theme's brushes change, so the track recolours
        // without rebuilding the template.
        BindResource(track, Border.BackgroundProperty, "ShellBorderBrush");

        var thumb = new Border();
        switchHost.Children.Add(thumb);
        thumb.Name = "SwitchThumb";
        scope.Register("SwitchThumb", thumb);
        thumb.SetValue(Layoutable.WidthProperty, 18d, BindingPriority.Template);
        thumb.SetValue(Layoutable.HeightProperty, 18d, BindingPriority.Template);
        thumb.SetValue(Border.CornerRadiusProperty, new CornerRadius(999), BindingPriority.Template);
        BindResource(thumb, Border.BackgroundProperty, "ShellSurfaceBrush");
        thumb.SetValue(Border.BoxShadowProperty, BoxShadows.Parse("0 4 10 0 #33000000"), BindingPriority.Template);
        thumb.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
        thumb.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        // The 4 left inset matches the vertical gap, (26 - 18) / 2 = 4, so the thumb sits evenly
        // inside the left end of the track.
        thumb.SetValue(Layoutable.MarginProperty, new Thickness(4, 0, 0, 0), BindingPriority.Template);

        var presenter = new ContentPresenter();
        layout.Children.Add(presenter);
        BindTemplate(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
        BindTemplate(presenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
        BindTemplate(presenter, ContentPresenter.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
        BindTemplate(presenter, ContentPresenter.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);

        return root;
    }

    private static Control BuildContentPresenterTemplate(ContentControl owner, INameScope scope)
    {
        var presenter = new ContentPresenter();
        // The owning ContentControl registers its presenter by this exact name, so renaming it
        // detaches Content from this template.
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
    private static Control BuildSidebarSection(object? section, INameScope scope)
    {
        // The bottom margin separates consecutive sections in the sidebar.
        var panel = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 18),
            Spacing = 10
        };

        var heading = new TextBlock();
        panel.Children.Add(heading);
        // These bindings resolve by name against the data context at runtime, so section objects
        // need Label and Items properties.
        heading.Bind(TextBlock.TextProperty, new Binding("Label"));
        heading.FontSize = 12;
        heading.FontWeight = FontWeight.SemiBold;
        BindResource(heading, TextBlock.ForegroundProperty, "ShellSidebarMutedBrush");

        var items = new ItemsControl();
        panel.Children.Add(items);
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        items.ItemTemplate = new FuncDataTemplate<object>((item, itemScope) => BuildSidebarItem(item, itemScope));

        return panel;
    }
}
