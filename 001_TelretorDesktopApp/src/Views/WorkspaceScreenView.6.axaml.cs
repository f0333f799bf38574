using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Card layout is in the XAML; bindings resolve against the inherited DataContext.
    /// </summary>
    public WorkspaceScreenView()
    {
        // Loads the XAML at runtime, since no InitializeComponent call is made.
        AvaloniaXamlLoader.Load(this);
    }
}
