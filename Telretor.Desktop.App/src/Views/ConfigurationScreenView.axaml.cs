using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Telretor.Desktop.App.ViewModels;

namespace Telretor.Desktop.App.Views;

public partial class ConfigurationScreenView : UserControl
{
    public ConfigurationScreenView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => ShowLogo();
    }

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// The logo is optional: a blank source or an asset missing from the build leaves the image
    /// hidden instead of failing the screen.
    /// </summary>
    private void ShowLogo()
    {
        var image = this.FindControl<Image>("LogoImage");
        if (image is null)
        {
            return;
        }

        if (DataContext is ConfigurationScreenViewModel { LogoSource: { Length: > 0 } source }
            && Uri.TryCreate(source, UriKind.Absolute, out var uri)
            && uri.Scheme == "avares"
            && AssetLoader.Exists(uri))
        {
            image.Source = new Bitmap(AssetLoader.Open(uri));
            image.IsVisible = true;
            return;
        }

        image.Source = null;
        image.IsVisible = false;
    }
}
