using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.App.Services;
using Avalonia.Threading;
using System.Runtime.CompilerServices;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using Avalonia.Data;

namespace Telretor.Desktop.App.Views;

public partial class WorkspaceScreenView : UserControl
{
    public WorkspaceScreenView()
    {
        // Loads the paired markup, which builds the row buttons, text blocks and badge; nothing
        // declared there exists until this runs.
        InitializeComponent();
    }
}
