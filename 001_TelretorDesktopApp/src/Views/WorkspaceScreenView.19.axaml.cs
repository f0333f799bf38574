using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Bindings resolve from the DataContext set by the host; the view has no logic.
    /// </summary>
    public WorkspaceScreenView()
    {
        // Must run first; the #Root row command bindings need the named root loaded.
        InitializeComponent();
    }
}
