using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.Core.Services;

/// <summary>
/// Persists the workstation's DesktopSettings. LoadAsync never returns null; a missing store
/// yields default settings.
/// </summary>
public interface IDesktopSettingsStore
{
    Task<DesktopSettings> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(DesktopSettings settings, CancellationToken cancellationToken = default);
}
