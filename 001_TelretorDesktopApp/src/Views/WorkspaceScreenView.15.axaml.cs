using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Buttons are added in the order view, edit, delete, right-aligned 10 apart.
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

    private Button CreateCustomerActionButton(string commandName, string tip, string iconName, string brushKey)
    {
        var button = new Button();
        button.Classes.Add("tableIconButton");
        // The row's DataContext is the customer item, so the command is looked up on the view's
        // root element named Root through this name scope rather than on the row.
        button.Bind(Button.CommandProperty, CreateRootBinding("#Root.DataContext." + commandName));
        // An empty binding passes the row's own data item, so each command receives the customer
        // that was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, tip);

        var icon = new LucideIcon
        {
            IconName = iconName,
            Width = 16.0,
            Height = 16.0
        };
        // A dynamic resource lets the icon colour follow theme changes; the key must exist in the
        // app resources.
        icon.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension(brushKey));
        button.Content = icon;
        return button;
    }

    private Binding CreateRootBinding(string path)
    {
        // The name scope is held weakly so the binding does not keep the view alive.
        return new Binding(path)
        {
            NameScope = new WeakReference<INameScope>(NameScope.GetNameScope(this)!)
        };
    }

    private static Control BuildLabelText()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }
}
