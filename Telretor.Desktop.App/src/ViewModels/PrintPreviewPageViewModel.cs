/*
 * Pairs a page bitmap with its number and its "Page N" label. The object owns the bitmap and
 * disposes of it in Dispose.
 */
using System;
using Avalonia.Media.Imaging;

namespace Telretor.Desktop.App.ViewModels;

public sealed class PrintPreviewPageViewModel : IDisposable
{
    public PrintPreviewPageViewModel(int pageNumber, Bitmap image)
    {
        PageNumber = pageNumber;
        Image = image;
    }

    public int PageNumber { get; }

    public Bitmap Image { get; }

    public string PageLabel => $"Page {PageNumber}";

    public void Dispose()
    {
        Image.Dispose();
    }
}
