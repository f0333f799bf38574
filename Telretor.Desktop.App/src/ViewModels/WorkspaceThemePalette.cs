/*
 * Turns up to two theme records into the read-only brushes and font name the workspace views bind
 * to. Build chooses each colour field by field, and the private constructor turns those colours
 * into flat brushes, contrast text and blended shades. Every property is set once in the
 * constructor and never changes afterwards.
 */
using System;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// The workspace theme turned into brushes. Every brush is a SolidColorBrush, so the chart code can
/// read its colour. Soft brushes are the status colour mixed into the surface colour; sidebar text
/// and the text on primary buttons are picked to contrast with their background.
/// </summary>
public sealed class WorkspaceThemePalette
{
    /// <summary>
    /// Text colours that Contrast chooses between for the sidebar and for primary buttons.
    /// </summary>
    private static readonly Color LightText = Color.Parse("#f8fafc");
    private static readonly Color DarkText = Color.Parse("#0f172a");

    private WorkspaceThemePalette(
        Color primary,
        Color accent,
        Color sidebar,
        Color surface,
        Color body,
        Color card,
        Color text,
        Color muted,
        Color border,
        Color success,
        Color warning,
        Color danger,
        Color info,
        string fontFamily)
    {
        // Computed once because the sidebar border, muted and panel brushes are all blends from
        // the sidebar toward it. With the default sidebar #0f172a the luminance is about 0.089, so
        // the text is light.
        var sidebarText = Contrast(sidebar);

        BodyBrush = new SolidColorBrush(body);
        SurfaceBrush = new SolidColorBrush(surface);
        CardBrush = new SolidColorBrush(card);
        TextBrush = new SolidColorBrush(text);
        MutedBrush = new SolidColorBrush(muted);
        BorderBrush = new SolidColorBrush(border);
        PrimaryBrush = new SolidColorBrush(primary);
        PrimaryForegroundBrush = new SolidColorBrush(Contrast(primary));
        AccentBrush = new SolidColorBrush(accent);
        SuccessBrush = new SolidColorBrush(success);
        WarningBrush = new SolidColorBrush(warning);
        DangerBrush = new SolidColorBrush(danger);
        InfoBrush = new SolidColorBrush(info);
        // Each soft brush is 16% of the status colour over the surface. With the default surface
        // #111827 and success #22c55e, the result is RGB (20, 52, 48).
        SoftPrimaryBrush = new SolidColorBrush(Mix(surface, primary, 0.16));
        SoftSuccessBrush = new SolidColorBrush(Mix(surface, success, 0.16));
        SoftWarningBrush = new SolidColorBrush(Mix(surface, warning, 0.16));
        SoftDangerBrush = new SolidColorBrush(Mix(surface, danger, 0.16));
        SoftInfoBrush = new SolidColorBrush(Mix(surface, info, 0.16));
        SidebarBrush = new SolidColorBrush(sidebar);
        // Sidebar shades sit a fixed fraction of the way toward the sidebar text: 7% for the
        // panel, 12% for the border, 16% for the panel border and 62% for muted text.
        SidebarBorderBrush = new SolidColorBrush(Mix(sidebar, sidebarText, 0.12));
        SidebarTextBrush = new SolidColorBrush(sidebarText);
        SidebarMutedBrush = new SolidColorBrush(Mix(sidebar, sidebarText, 0.62));
        // The sidebar accent reuses the primary colour rather than taking a field of its own.
        SidebarAccentBrush = new SolidColorBrush(primary);
        SidebarPanelBrush = new SolidColorBrush(Mix(sidebar, sidebarText, 0.07));
        SidebarPanelBorderBrush = new SolidColorBrush(Mix(sidebar, sidebarText, 0.16));
        FontFamily = fontFamily;
    }

    public IBrush BodyBrush { get; }

    public IBrush SurfaceBrush { get; }

    public IBrush CardBrush { get; }

    public IBrush TextBrush { get; }

    public IBrush MutedBrush { get; }

    public IBrush BorderBrush { get; }

    public IBrush PrimaryBrush { get; }

    public IBrush PrimaryForegroundBrush { get; }

    public IBrush AccentBrush { get; }

    public IBrush SuccessBrush { get; }

    public IBrush WarningBrush { get; }

    public IBrush DangerBrush { get; }

    public IBrush InfoBrush { get; }

    public IBrush SoftPrimaryBrush { get; }

    public IBrush SoftSuccessBrush { get; }

    public IBrush SoftWarningBrush { get; }

    public IBrush SoftDangerBrush { get; }

    public IBrush SoftInfoBrush { get; }

    public IBrush SidebarBrush { get; }

    public IBrush SidebarBorderBrush { get; }

    public IBrush SidebarTextBrush { get; }

    public IBrush SidebarMutedBrush { get; }

    public IBrush SidebarAccentBrush { get; }

    public IBrush SidebarPanelBrush { get; }

    public IBrush SidebarPanelBorderBrush { get; }

    public string FontFamily { get; }

    /// <summary>
    /// Each colour comes from the shell theme when it holds a valid one, else from the public
    /// configuration theme, else from the desktop's own dark theme (the one used before any
    /// configuration is loaded).
    /// </summary>
    public static WorkspaceThemePalette Build(PublicThemeDto? shellTheme, PublicThemeDto? configurationTheme)
    {
        // Tries the shell theme and then the configuration theme; blank or unparseable values are
        // skipped, so a bad shell value falls through to the configuration value before the
        // default. Values are trimmed before parsing.
        Color Pick(Func<PublicThemeDto, string?> read, string fallback)
        {
            foreach (var theme in new[] { shellTheme, configurationTheme })
            {
                var value = theme is null ? null : read(theme);
                if (!string.IsNullOrWhiteSpace(value) && Color.TryParse(value.Trim(), out var color))
                {
                    return color;
                }
            }

            return Color.Parse(fallback);
        }

        // The font follows the same order but without any parse check; any non-blank name is
        // accepted, otherwise "Inter".
        var fontFamily = !string.IsNullOrWhiteSpace(shellTheme?.FontFamily)
            ? shellTheme.FontFamily.Trim()
            : !string.IsNullOrWhiteSpace(configurationTheme?.FontFamily)
                ? configurationTheme.FontFamily.Trim()
                : "Inter";

        return new WorkspaceThemePalette(
            Pick(theme => theme.PrimaryColor, "#22c55e"),
            Pick(theme => theme.AccentColor, "#16a34a"),
            Pick(theme => theme.SidebarColor, "#0f172a"),
            Pick(theme => theme.SurfaceColor, "#111827"),
            Pick(theme => theme.BodyColor, "#0b1120"),
            Pick(theme => theme.CardColor, "#111827"),
            Pick(theme => theme.TextColor, "#e5e7eb"),
            Pick(theme => theme.MutedColor, "#94a3b8"),
            Pick(theme => theme.BorderColor, "#1f2937"),
            Pick(theme => theme.SuccessColor, "#22c55e"),
            Pick(theme => theme.WarningColor, "#f59e0b"),
            Pick(theme => theme.DangerColor, "#ef4444"),
            Pick(theme => theme.InfoColor, "#38bdf8"),
            fontFamily);
    }

    /// <summary>
    /// Light text on dark backgrounds, dark text on light ones (relative luminance above 0.55).
    /// </summary>
    private static Color Contrast(Color background)
    {
        // A weighted sum of the raw channels with no gamma step, and alpha is ignored. For the
        // default primary #22c55e this gives about 0.607, above 0.55, so primary buttons get dark
        // text.
        var luminance = (0.2126 * background.R + 0.7152 * background.G + 0.0722 * background.B) / 255;
        return luminance > 0.55 ? DarkText : LightText;
    }

    /// <summary>
    /// Opaque blend: amount 0 gives the base colour, 1 gives the overlay colour.
    /// </summary>
    private static Color Mix(Color baseColor, Color overlay, double amount)
    {
        // For amounts from 0 to 1 the result stays within 0–255; Math.Round rounds halves to even,
        // and FromRgb makes the colour fully opaque.
        byte Blend(byte from, byte to) => (byte)Math.Round(from + ((to - from) * amount));

        return Color.FromRgb(
            Blend(baseColor.R, overlay.R),
            Blend(baseColor.G, overlay.G),
            Blend(baseColor.B, overlay.B));
    }
}
