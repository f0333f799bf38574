/*
 * Shows a named icon as an Avalonia control and can rotate it in place. Changes to the name, brush
 * or stroke thickness go through class handlers to Rebuild, which gets a new Viewbox from
 * LucideIconFactory, makes it the Content and then reapplies the spin state to that new view.
 * Spinning shares one RotateTransform across rebuilds, and a DispatcherTimer advances it every 60
 * ms.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace Telretor.Desktop.App.Controls;

public sealed class LucideIcon : UserControl
{
    public static readonly StyledProperty<string> IconNameProperty =
        AvaloniaProperty.Register<LucideIcon, string>(nameof(IconName), "circle");

    public static readonly StyledProperty<IBrush> IconBrushProperty =
        AvaloniaProperty.Register<LucideIcon, IBrush>(nameof(IconBrush), Brushes.Black);

    public static readonly StyledProperty<double> IconStrokeThicknessProperty =
        AvaloniaProperty.Register<LucideIcon, double>(nameof(IconStrokeThickness), 2.0);

    public static readonly StyledProperty<bool> SpinProperty =
        AvaloniaProperty.Register<LucideIcon, bool>(nameof(Spin));

    private readonly RotateTransform _spinTransform = new();
    private readonly DispatcherTimer _spinTimer;
    private Viewbox? _iconView;

    public LucideIcon()
    {
        _spinTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(60)
        };
        _spinTimer.Tick += (_, _) =>
        {
            // Each tick adds 24 degrees and wraps at 360, so at 60 ms per tick a full turn takes
            // 15 ticks, or 900 ms.
            _spinTransform.Angle = (_spinTransform.Angle + 24) % 360;
        };

        // Builds the first view from the default values ("circle", black, 2.0), so the control has
        // content before any property is set.
        Rebuild();
    }

    public string IconName
    {
        get => GetValue(IconNameProperty);
        set => SetValue(IconNameProperty, value);
    }

    public IBrush IconBrush
    {
        get => GetValue(IconBrushProperty);
        set => SetValue(IconBrushProperty, value);
    }

    public double IconStrokeThickness
    {
        get => GetValue(IconStrokeThicknessProperty);
        set => SetValue(IconStrokeThicknessProperty, value);
    }

    public bool Spin
    {
        get => GetValue(SpinProperty);
        set => SetValue(SpinProperty, value);
    }

    static LucideIcon()
    {
        // These handlers apply to every instance, and a change to any of the three visual
        // properties replaces the whole view instead of updating it.
        IconNameProperty.Changed.AddClassHandler<LucideIcon>((icon, _) => icon.Rebuild());
        IconBrushProperty.Changed.AddClassHandler<LucideIcon>((icon, _) => icon.Rebuild());
        IconStrokeThicknessProperty.Changed.AddClassHandler<LucideIcon>((icon, _) => icon.Rebuild());
        SpinProperty.Changed.AddClassHandler<LucideIcon>((icon, _) => icon.UpdateSpinState());
    }

    private void Rebuild()
    {
        // A null brush falls back to black. Each call makes a new view, so the spin transform has
        // to be attached again afterwards.
        _iconView = LucideIconFactory.CreateView(IconName, IconBrush ?? Brushes.Black, IconStrokeThickness);
        Content = _iconView;
        UpdateSpinState();
    }

    private void UpdateSpinState()
    {
        // Returns early if no view has been built yet.
        if (_iconView is null)
        {
            return;
        }

        _iconView.RenderTransformOrigin = RelativePoint.Center;
        if (Spin)
        {
            // Each time spinning is applied, including after a rebuild, the angle restarts from
            // upright.
            _spinTransform.Angle = 0;
            _iconView.RenderTransform = _spinTransform;
            // Skips starting the timer when it is already running.
            if (!_spinTimer.IsEnabled)
            {
                _spinTimer.Start();
            }
        }
        else
        {
            if (_spinTimer.IsEnabled)
            {
                _spinTimer.Stop();
            }

            _spinTransform.Angle = 0;
            // Detaches the rotation so a stopped icon is drawn upright.
            _iconView.RenderTransform = null;
        }
    }
}
