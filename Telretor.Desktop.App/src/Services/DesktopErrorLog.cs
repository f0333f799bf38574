using System;
using System.Globalization;
using System.IO;

namespace Telretor.Desktop.App.Services;

/// <summary>
/// Appends failures to a plain-text log beside the desktop settings, so a status line can point the
/// user at the details.
/// </summary>
public static class DesktopErrorLog
{
    private static readonly object WriteLock = new();

    /// <summary>
    /// Writes one entry (UTC time, context and the full exception) and returns the log file path.
    /// </summary>
    public static string Write(string context, Exception exception)
    {
        var logPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Telretor",
            "Desktop",
            "logs",
            "desktop-errors.log");
        var entry = string.Create(
            CultureInfo.InvariantCulture,
            $"[{DateTimeOffset.UtcNow:yyyy-MM-dd HH:mm:ss}Z] {context}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}");

        lock (WriteLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(logPath)!);
            File.AppendAllText(logPath, entry);
        }

        return logPath;
    }
}
