using System.Collections.ObjectModel;
using Telretor.Desktop.App.Localization;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One group of the workspace navigation with the module entries it shows. The label is looked up
/// again when the desktop language changes.
/// </summary>
public sealed class DesktopShellSectionViewModel : ViewModelBase
{
    private readonly string _defaultLabel;
    private string _label = string.Empty;

    public DesktopShellSectionViewModel(string key, string label, string languageCode)
    {
        Key = key;
        _defaultLabel = label;
        ApplyLanguage(languageCode);
    }

    public string Key { get; }

    public string Label
    {
        get => _label;
        private set => SetProperty(ref _label, value);
    }

    public ObservableCollection<DesktopShellItemViewModel> Items { get; } = new();

    public void ApplyLanguage(string languageCode)
        => Label = TelretorLocalization.T(languageCode, $"shell.section.{Key}", _defaultLabel);
}
