/*
 * Builds a fixed-size confirmation window, entirely in code, nested inside the login screen view,
 * asking whether to exit the desktop app. A white bordered card holds a title, an explanation and
 * a right-aligned row of two buttons. Each button closes the window with a boolean result: false
 * to keep working, true to exit. Each button label comes from one shared helper that pairs an icon
 * with text in a single brush. The view's own markup is loaded separately through the XAML loader.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Layout;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views;

public partial class LoginScreenView : UserControl
{
    /// <summary>
    /// Loads the markup paired with this partial view into this instance.
    /// </summary>
    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    private sealed class ExitConfirmationWindow : Window
    {
        public ExitConfirmationWindow()
        {
            Title = "Exit Telretor Desktop";
            // Width and height appear three times as size, minimum and maximum, which pins the
            // window at 430 by 220 together with CanResize being false.
            Width = 430;
            Height = 220;
            MinWidth = 430;
            MinHeight = 220;
            MaxWidth = 430;
            MaxHeight = 220;
            CanResize = false;
            ShowInTaskbar = false;
            // Centers the window over the owner window passed when it is shown.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = new SolidColorBrush(Color.Parse("#f5f8f4"));

            var keepButton = new Button
            {
                Content = BuildButtonLabel("arrow-left", "Keep working", new SolidColorBrush(Color.Parse("#166534"))),
                Background = new SolidColorBrush(Color.Parse("#f0fdf4")),
                BorderBrush = new SolidColorBrush(Color.Parse("#86efac")),
                BorderThickness = new Avalonia.Thickness(1),
                CornerRadius = new Avalonia.CornerRadius(16),
                Padding = new Avalonia.Thickness(16, 12),
                MinWidth = 150,
            };
            // Passes false as the dialog result, which a caller awaiting ShowDialog<bool> receives
            // as the choice to stay.
            keepButton.Click += (_, _) => Close(false);

            var exitButton = new Button
            {
                Content = BuildButtonLabel("x", "Exit app", Brushes.White),
                Background = new SolidColorBrush(Color.Parse("#16a34a")),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.Parse("#16a34a")),
                BorderThickness = new Avalonia.Thickness(1),
                CornerRadius = new Avalonia.CornerRadius(16),
                Padding = new Avalonia.Thickness(16, 12),
                MinWidth = 150,
            };
            // Passes true as the dialog result, marking the choice to exit.
            exitButton.Click += (_, _) => Close(true);

            var border = new Border
            {
                Margin = new Avalonia.Thickness(18),
                Padding = new Avalonia.Thickness(24),
                CornerRadius = new Avalonia.CornerRadius(24),
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.Parse("#dce7dd")),
                BorderThickness = new Avalonia.Thickness(1),
                Child = new StackPanel
                {
                    Spacing = 18,
                    Children =
                    {
                        new StackPanel
                        {
                            Spacing = 8,
                            Children =
                            {
                                new TextBlock { Text = "Exit Telretor Desktop?", FontSize = 26, FontWeight = Avalonia.Media.FontWeight.Bold, Foreground = new SolidColorBrush(Color.Parse("#0f172a")), TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                                new TextBlock { Text = "This will close the desktop app and end the current sign-in flow for this workstation.", Foreground = new SolidColorBrush(Color.Parse("#64748b")), TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                            },
                        },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Spacing = 12,
                            Children = { keepButton, exitButton },
                        },
                    },
                },
            };

            // The card sits 18 units in from every window edge, with 24 units of inner padding.
            Content = border;
        }

        /// <summary>
        /// Returns a horizontal row of a 16 by 16 icon and the text, both painted with the same
        /// brush, so the icon color always matches the label, for example white on the green exit
        /// button.
        /// </summary>
        private static StackPanel BuildButtonLabel(string iconName, string text, IBrush foreground)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            panel.Children.Add(new LucideIcon { IconName = iconName, Width = 16, Height = 16, IconBrush = foreground });
            panel.Children.Add(new TextBlock { Text = text, Foreground = foreground });
            return panel;
        }

        /// <summary>
        /// Routed-event handler with the same effect as the keep button's lambda: the dialog result
        /// is false.
        /// </summary>
        private void OnKeepWorkingClicked(object? sender, RoutedEventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Routed-event handler with the same effect as the exit button's lambda: the dialog result
        /// is true.
        /// </summary>
        private void OnExitClicked(object? sender, RoutedEventArgs e)
        {
            Close(true);
        }
    }
}
