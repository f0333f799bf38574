/*
 * Holds one sidebar module entry built from a shell item record and the workspace palette. The
 * constructor copies the key, icon and online flag, and keeps the record's label and description
 * as fallback text. ApplyLanguage then looks up localized text by key, and it can be called again
 * when the language changes. Setting IsSelected announces the five brushes computed from it, so
 * the card colours follow the selection. The badge brushes depend on the palette alone.
 */
using Avalonia.Media;
using Telretor.Desktop.App.Localization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One module entry of the sidebar navigation. The card, icon tile, icon and label brushes follow
/// the selection; label, description and badge text are looked up again when the desktop language
/// changes. Modules that need the server carry an "Online" badge.
/// </summary>
public sealed class DesktopShellItemViewModel : ViewModelBase
{
    private readonly WorkspaceThemePalette _palette;
    private readonly string _defaultLabel;
    private readonly string _defaultDescription;
    private bool _isSelected;
    private string _label = string.Empty;
    private string _description = string.Empty;
    private string _statusBadgeText = string.Empty;

    public DesktopShellItemViewModel(DesktopShellItemDto item, WorkspaceThemePalette palette, string languageCode)
    {
        _palette = palette;
        // A null key becomes empty, which gives lookup keys such as "shell.module." that fall back
        // to the record's text.
        Key = item.Key ?? string.Empty;
        Icon = string.IsNullOrWhiteSpace(item.Icon) ? "circle" : item.Icon;
        // The badge shows only for modules whose record needs the server; its text is set in
        // ApplyLanguage.
        ShowStatusBadge = item.OnlineRequired;
        _defaultLabel = item.Label ?? string.Empty;
        _defaultDescription = item.Description ?? string.Empty;
        // Called last because its lookup keys and fallbacks use the Key and default texts set
        // above.
        ApplyLanguage(languageCode);
    }

    public string Key { get; }

    /// <summary>
    /// Lucide icon name; a blank one becomes the default "circle".
    /// </summary>
    public string Icon { get; }

    public string Label
    {
        get => _label;
        private set => SetProperty(ref _label, value);
    }

    public string Description
    {
        get => _description;
        private set => SetProperty(ref _description, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // The brushes are computed and have no backing fields, so they are announced by hand,
            // and only when the selection really changed.
            if (SetProperty(ref _isSelected, value))
            {
                RaisePropertyChanged(nameof(BackgroundBrush));
                RaisePropertyChanged(nameof(BorderBrush));
                RaisePropertyChanged(nameof(IconTileBrush));
                RaisePropertyChanged(nameof(IconBrush));
                RaisePropertyChanged(nameof(LabelBrush));
            }
        }
    }

    /// <summary>
    /// When selected, the card gets the panel background and an accent border; when unselected, the
    /// card is transparent and only the icon tile is coloured.
    /// </summary>
    public IBrush BackgroundBrush => IsSelected ? _palette.SidebarPanelBrush : Brushes.Transparent;

    public IBrush BorderBrush => IsSelected ? _palette.SidebarAccentBrush : Brushes.Transparent;

    public IBrush IconTileBrush => IsSelected ? _palette.SidebarAccentBrush : _palette.SidebarPanelBrush;

    public IBrush IconBrush => IsSelected ? _palette.PrimaryForegroundBrush : _palette.SidebarMutedBrush;

    public IBrush LabelBrush => IsSelected ? _palette.SidebarTextBrush : _palette.SidebarMutedBrush;

    public bool ShowStatusBadge { get; }

    public string StatusBadgeText
    {
        get => _statusBadgeText;
        private set => SetProperty(ref _statusBadgeText, value);
    }

    public IBrush StatusBadgeBackgroundBrush => _palette.SoftInfoBrush;

    public IBrush StatusBadgeForegroundBrush => _palette.InfoBrush;

    public void ApplyLanguage(string languageCode)
    {
        // Example: Key "pos" looks up "shell.module.pos"; with no entry for it, the record's own
        // label is shown.
        Label = TelretorLocalization.T(languageCode, $"shell.module.{Key}", _defaultLabel);
        Description = TelretorLocalization.T(languageCode, $"shell.module.{Key}.description", _defaultDescription);
        // The badge text is looked up even for entries whose ShowStatusBadge is false.
        StatusBadgeText = TelretorLocalization.T(languageCode, "shell.online_required", "Online");
    }
}
