using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Telretor.Desktop.App.ViewModels;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    public WorkspaceScreenView()
    {
        // Loads the status, category and action cell templates from XAML.
        InitializeComponent();
    }

}
