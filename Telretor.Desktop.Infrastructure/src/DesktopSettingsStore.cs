using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// Keeps the workstation settings as a JSON file in the user's application data folder, beside
/// the local database. A first start without a file gets fresh settings with a new device UUID,
/// saved at once so the workstation keeps the same identity from then on.
/// </summary>
public sealed class DesktopSettingsStore : IDesktopSettingsStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string _settingsPath;

    public DesktopSettingsStore(string? settingsPath = null)
    {
        _settingsPath = string.IsNullOrWhiteSpace(settingsPath)
            ? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Telretor",
                "Desktop",
                "settings.json")
            : settingsPath;
    }

    public async Task<DesktopSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        DesktopSettings? settings = null;
        if (File.Exists(_settingsPath))
        {
            await using var stream = File.OpenRead(_settingsPath);
            settings = await JsonSerializer.DeserializeAsync<DesktopSettings>(stream, SerializerOptions, cancellationToken);
        }

        if (settings is not null && !string.IsNullOrWhiteSpace(settings.DeviceUuid))
        {
            return settings;
        }

        settings ??= new DesktopSettings();
        settings.DeviceUuid = Guid.NewGuid().ToString("D");
        await SaveAsync(settings, cancellationToken);
        return settings;
    }

    public async Task SaveAsync(DesktopSettings settings, CancellationToken cancellationToken = default)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(_settingsPath));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        await using var stream = File.Create(_settingsPath);
        await JsonSerializer.SerializeAsync(stream, settings, SerializerOptions, cancellationToken);
    }
}
