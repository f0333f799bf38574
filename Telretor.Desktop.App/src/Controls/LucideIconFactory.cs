// Stand-in for the icon art, which does not ship with the project: icons draw as blank placeholders.
using Avalonia.Controls;
using Avalonia.Media;

namespace Telretor.Desktop.App.Controls;

/// <summary>
/// Builds the view a LucideIcon shows. The Lucide artwork does not ship with this program, so the
/// view is a blank 24 by 24 canvas (the Lucide grid) inside a Viewbox: it takes the size the icon
/// is given and draws nothing.
/// </summary>
public static class LucideIconFactory
{
    private const double LucideGridSize = 24;

    public static Viewbox CreateView(string iconName, IBrush brush, double strokeThickness)
    {
        return new Viewbox
        {
            Stretch = Stretch.Uniform,
            Child = new Canvas
            {
                Width = LucideGridSize,
                Height = LucideGridSize,
                Background = Brushes.Transparent
            }
        };
    }
}
