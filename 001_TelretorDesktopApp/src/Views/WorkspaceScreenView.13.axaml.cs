using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using UX = Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Telretor.Desktop.App.Controls;

namespace Telretor.Desktop.App.Views
{
    public partial class WorkspaceScreenView : UserControl
    {
        /// <summary>
        /// Builds the name cell: a fixed 48 by 48 thumbnail in the auto column and the name filling
        /// the remaining width. Bindings resolve against the row item's data context.
        /// </summary>
        private static Control BuildProductNameCell()
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*")
            };

            var thumbnail = new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(12)
            };
            // Dynamic resources let the cell follow theme changes without being rebuilt.
            thumbnail.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ShellSurfaceBrush"));
            // Clipping keeps the square corners of the preview image inside the rounded 12-pixel
            // border; without it the picture would draw over the corners.
            thumbnail.ClipToBounds = true;
            row.Children.Add(thumbnail);

            var thumbnailContent = new Grid();
            thumbnail.Child = thumbnailContent;

            var preview = new Image();
            preview.Bind(Image.SourceProperty, new Binding("ImagePreview"));
            preview.Stretch = Stretch.UniformToFill;
            // The image and the package icon share one grid cell and are shown or hidden by
            // separate bound flags, so which one appears depends on those two flags rather than on
            // each other.
            preview.Bind(Visual.IsVisibleProperty, new Binding("HasImagePreview"));
            thumbnailContent.Children.Add(preview);

            var placeholder = new LucideIcon
            {
                IconName = "package",
                Width = 20,
                Height = 20
            };
            placeholder.Bind(LucideIcon.IconBrushProperty, new DynamicResourceExtension("ShellMutedBrush"));
            placeholder.HorizontalAlignment = HorizontalAlignment.Center;
            placeholder.VerticalAlignment = VerticalAlignment.Center;
            placeholder.Bind(Visual.IsVisibleProperty, new Binding("ShowImagePlaceholder"));
            thumbnailContent.Children.Add(placeholder);

            var name = new TextBlock();
            Grid.SetColumn(name, 1);
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Margin = new Thickness(14, 0, 0, 0);
            name.FontWeight = FontWeight.SemiBold;
            name.VerticalAlignment = VerticalAlignment.Center;
            name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ShellTextBrush"));
            row.Children.Add(name);

            return row;
        }

        private static Control BuildStockCell()
        {
            var stock = new TextBlock();
            stock.Bind(TextBlock.TextProperty, new Binding("StockLabel"));
            stock.FontWeight = FontWeight.SemiBold;
            // The text colour comes from the item rather than a theme resource, so each row can
            // colour its stock level differently.
            stock.Bind(TextBlock.ForegroundProperty, new Binding("StockBrush"));
            return stock;
        }

        private static Control BuildStatusCell()
        {
            var badge = new Border
            {
                Padding = new Thickness(8, 1, 8, 1),
                CornerRadius = new CornerRadius(999)
            };
            badge.Bind(Border.BackgroundProperty, new Binding("StatusBackgroundBrush"));
            // Left alignment stops the badge from stretching across the whole column, so its width
            // fits the text.
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.VerticalAlignment = VerticalAlignment.Center;

            var status = new TextBlock();
            badge.Child = status;
            status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            status.FontSize = 11;
            status.FontWeight = FontWeight.SemiBold;
            status.Bind(TextBlock.ForegroundProperty, new Binding("StatusForegroundBrush"));

            return badge;
        }
    }
}
