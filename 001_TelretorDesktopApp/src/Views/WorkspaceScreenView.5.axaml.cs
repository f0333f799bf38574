using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Loads the XAML, which holds only templates keyed for card and chip lists.
    /// </summary>
    public WorkspaceScreenView() => InitializeComponent();
}
