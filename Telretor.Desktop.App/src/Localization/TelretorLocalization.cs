using System;
using System.Collections.Generic;

namespace Telretor.Desktop.App.Localization;

/// <summary>
/// Text lookup for the languages the workstation offers: English ("en") and Hausa ("ha"). Callers
/// pass their English text as the fallback, so a key missing from a language's table shows that
/// text unchanged.
/// </summary>
public static class TelretorLocalization
{
    private const string Hausa = "ha";

    /// <summary>
    /// Per-language overrides by key. English is the callers' own text; no Hausa strings ship with
    /// the program yet, so its table is empty and Hausa shows the English text.
    /// </summary>
    private static readonly Dictionary<string, IReadOnlyDictionary<string, string>> Strings =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [DesktopLocalizer.DefaultLanguageCode] = new Dictionary<string, string>(StringComparer.Ordinal),
            [Hausa] = new Dictionary<string, string>(StringComparer.Ordinal),
        };

    /// <summary>
    /// Returns the text stored for the key in the given language, else the fallback.
    /// </summary>
    public static string T(string? languageCode, string key, string fallback)
    {
        var language = NormalizeLanguage(languageCode);
        return Strings.TryGetValue(language, out var table) && table.TryGetValue(key, out var text)
            ? text
            : fallback;
    }

    /// <summary>
    /// Maps a saved or chosen code to a supported language: "ha", "HA" or "ha-NG" become "ha";
    /// anything else, blank included, becomes "en".
    /// </summary>
    public static string NormalizeLanguage(string? languageCode)
    {
        var code = (languageCode ?? string.Empty).Trim().ToLowerInvariant();
        var separator = code.IndexOfAny(['-', '_']);
        if (separator >= 0)
        {
            code = code[..separator];
        }

        return code == Hausa ? Hausa : DesktopLocalizer.DefaultLanguageCode;
    }
}
