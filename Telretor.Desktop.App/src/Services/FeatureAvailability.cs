namespace Telretor.Desktop.App.Services;

/// <summary>
/// Reads an entitlement state sent by the server ("enabled", "addon", "advanced", ...) in one form,
/// whatever its casing or spacing.
/// </summary>
public static class FeatureAvailability
{
    /// <summary>
    /// Trims and lower-cases the value; blank becomes "disabled", and a boolean "true"/"false" sent
    /// as text becomes "enabled"/"disabled".
    /// </summary>
    public static string Normalize(string? value)
    {
        var normalized = (value ?? string.Empty).Trim().ToLowerInvariant();
        return normalized switch
        {
            "" or "false" => "disabled",
            "true" => "enabled",
            _ => normalized
        };
    }
}
