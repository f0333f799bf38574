/*
 * Hosts the main application window, loading its layout from the matching XAML when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Telretor.Desktop.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
}
