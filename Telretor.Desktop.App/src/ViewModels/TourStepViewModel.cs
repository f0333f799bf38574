namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One step of the guided workspace tour. An empty module key leaves the current module selected
/// while the step is shown.
/// </summary>
public sealed class TourStepViewModel
{
    /// <summary>
    /// Shown when no steps exist.
    /// </summary>
    public static TourStepViewModel Empty { get; } = new(string.Empty, string.Empty, "compass", string.Empty);

    public TourStepViewModel(string title, string text, string icon, string moduleKey)
    {
        Title = title;
        Text = text;
        Icon = icon;
        ModuleKey = moduleKey;
    }

    public string Title { get; }

    public string Text { get; }

    public string Icon { get; }

    public string ModuleKey { get; }
}
