/*
 * Turns an image reference into an Avalonia bitmap. Inline data URLs are decoded directly; other
 * values are resolved to an absolute URL and downloaded. A failure along either path yields null
 * instead of an exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;

namespace Telretor.Desktop.App.ViewModels;

internal static class DesktopImageLoader
{
    public static async Task<Bitmap?> TryLoadBitmapAsync(string? imageUrl, string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(imageUrl))
        {
            return null;
        }

        try
        {
            if (imageUrl.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                return TryLoadDataUrlBitmap(imageUrl);
            }

            var resolvedUrl = ResolveUrl(imageUrl, baseUrl);
            if (string.IsNullOrWhiteSpace(resolvedUrl))
            {
                return null;
            }

            using var httpClient = new HttpClient();
            await using var stream = await httpClient.GetStreamAsync(resolvedUrl);
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            // CopyToAsync leaves the position at the end; rewinding lets the Bitmap read the image
            // from its first byte.
            memory.Position = 0;
            return new Bitmap(memory);
        }
        catch
        {
            return null;
        }
    }

    private static Bitmap? TryLoadDataUrlBitmap(string dataUrl)
    {
        var base64Start = dataUrl.IndexOf(',');
        // With no comma, or with a comma as the last character, there is no payload to decode.
        if (base64Start < 0 || base64Start >= dataUrl.Length - 1)
        {
            return null;
        }

        var bytes = Convert.FromBase64String(dataUrl[(base64Start + 1)..]);
        using var memory = new MemoryStream(bytes);
        return new Bitmap(memory);
    }

    private static string? ResolveUrl(string rawUrl, string? baseUrl)
    {
        // File URIs are excluded here, so they are combined with baseUrl instead of being used as
        // they are.
        if (Uri.TryCreate(rawUrl, UriKind.Absolute, out var absolute) && !absolute.IsFile)
        {
            return absolute.ToString();
        }

        if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri))
        {
            return null;
        }

        return Uri.TryCreate(baseUri, rawUrl, out var combined)
            ? combined.ToString()
            : null;
    }
}
