using Avalonia.Controls;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Markup-defined view; item templates live in the XAML resources.
    /// </summary>
    public WorkspaceScreenView()
    {
        // Loads the XAML; the keyed templates exist only after this.
        InitializeComponent();
    }
}
