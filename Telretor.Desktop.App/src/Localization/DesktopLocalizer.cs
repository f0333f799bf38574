namespace Telretor.Desktop.App.Localization;

/// <summary>
/// Language settings shared by the screens: the code a screen starts with before a language is
/// chosen or loaded from the settings.
/// </summary>
public static class DesktopLocalizer
{
    public const string DefaultLanguageCode = "en";
}
