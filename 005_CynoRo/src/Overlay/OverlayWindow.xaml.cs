using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Overlay;

/// <summary>
/// Borderless, always-on-top panel in the top right corner of the primary screen showing the
/// entries top to bottom.
/// </summary>
public partial class OverlayWindow
{
    private int _shownHash;

    public OverlayWindow()
    {
        InitializeComponent();
        SizeChanged += (_, _) =>
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth;
            Top = SystemParameters.WorkArea.Top;
        };
    }

    public void UpdateEntries(List<OverlayEntry> entries)
    {
        // Entries with the same content hash alike, so an unchanged list is not rebuilt.
        var hash = new HashCode();
        entries.ForEach(hash.Add);
        if (hash.ToHashCode() == _shownHash && EntriesPanel.Children.Count == entries.Count)
        {
            return;
        }

        _shownHash = hash.ToHashCode();
        EntriesPanel.Children.Clear();
        foreach (var entry in entries)
        {
            EntriesPanel.Children.Add(CreateLine(entry));
        }
    }

    private static UIElement CreateLine(OverlayEntry entry)
    {
        var line = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = Enum.TryParse<HorizontalAlignment>(entry.Alignment, true, out var alignment) ? alignment : HorizontalAlignment.Right
        };

        // Outputs carry a dot in the indicator colour under their GPU header, which is bold.
        if (entry.Kind == OverlayEntryKind.DisplayOutput)
        {
            line.Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = entry.FontSize / 2.0,
                Height = entry.FontSize / 2.0,
                Fill = ToBrush(entry.IndicatorColor),
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
        }

        line.Children.Add(new TextBlock
        {
            Text = entry.Text,
            FontSize = entry.FontSize,
            Foreground = ToBrush(entry.Color),
            FontWeight = entry.Kind == OverlayEntryKind.DisplayGroupHeader ? FontWeights.Bold : FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center
        });
        return line;
    }

    private static Brush ToBrush(string color) => (Brush)new BrushConverter().ConvertFromString(color)!;
}
