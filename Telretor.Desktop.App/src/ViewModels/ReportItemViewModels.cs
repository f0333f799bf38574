/*
 * Defines read-only holders for report cards, metric tiles and table rows. Each one takes display
 * text and brushes in its constructor and exposes them unchanged. Values arrive already formatted
 * as strings, and nothing here validates or defaults them.
 */
using Avalonia.Media;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// A report card holds a key, a title, a description, an icon name and two brushes. All of them are
/// set once and can't be changed afterwards.
/// </summary>
public sealed class ReportCardViewModel
{
    public ReportCardViewModel(
        string key,
        string title,
        string description,
        string iconName,
        IBrush backgroundBrush,
        IBrush iconBrush)
    {
        Key = key;
        Title = title;
        Description = description;
        IconName = iconName;
        BackgroundBrush = backgroundBrush;
        IconBrush = iconBrush;
    }

    public string Key { get; }

    public string Title { get; }

    public string Description { get; }

    public string IconName { get; }

    public IBrush BackgroundBrush { get; }

    public IBrush IconBrush { get; }
}

/// <summary>
/// A metric tile whose Value is a string, so the caller formats numbers before passing them in. The
/// icon name and the two brushes are stored just as they are given.
/// </summary>
public sealed class ReportMetricViewModel
{
    public ReportMetricViewModel(
        string label,
        string value,
        string iconName,
        IBrush backgroundBrush,
        IBrush iconBrush)
    {
        Label = label;
        Value = value;
        IconName = iconName;
        BackgroundBrush = backgroundBrush;
        IconBrush = iconBrush;
    }

    public string Label { get; }

    public string Value { get; }

    public string IconName { get; }

    public IBrush BackgroundBrush { get; }

    public IBrush IconBrush { get; }
}

/// <summary>
/// A table row has primary and secondary text, three metric columns and a status badge. The badge's
/// text, background and foreground are supplied together and stored unchanged.
/// </summary>
public sealed class ReportTableRowViewModel
{
    public ReportTableRowViewModel(
        string primary,
        string secondary,
        string metricOne,
        string metricTwo,
        string metricThree,
        string status,
        IBrush statusBackgroundBrush,
        IBrush statusForegroundBrush)
    {
        Primary = primary;
        Secondary = secondary;
        MetricOne = metricOne;
        MetricTwo = metricTwo;
        MetricThree = metricThree;
        Status = status;
        StatusBackgroundBrush = statusBackgroundBrush;
        StatusForegroundBrush = statusForegroundBrush;
    }

    public string Primary { get; }

    public string Secondary { get; }

    public string MetricOne { get; }

    public string MetricTwo { get; }

    public string MetricThree { get; }

    public string Status { get; }

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }
}
