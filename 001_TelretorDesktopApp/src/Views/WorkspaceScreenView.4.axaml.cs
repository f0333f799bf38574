using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Telretor.Desktop.App.ViewModels;
using SkiaSharp;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    /// <summary>
    /// Data context is the view model declared in the markup; this constructor only loads it.
    /// </summary>
    public WorkspaceScreenView()
    {
        // Must run first: it builds the markup's controls, bindings and view model.
        InitializeComponent();
    }
}
