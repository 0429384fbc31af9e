using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace AlignmentTool;

/// <summary>
/// Borderless full-screen test pattern for one display, drawn from the shared settings and redrawn
/// whenever one of them changes.
/// </summary>
public partial class TestpatternView
{
    private static readonly Color[] ColorBars =
    [
        Colors.White, Colors.Yellow, Colors.Cyan, Colors.Lime, Colors.Magenta, Colors.Red, Colors.Blue, Colors.Black
    ];

    private readonly TestpatternSettings _settings;
    private readonly string _machineName;
    private readonly string _displayName;
    // One physical pixel in device-independent units.
    private readonly double _pixel;

    public TestpatternView(TestpatternSettings settings, string machineName, string displayName, double scaleFactor)
    {
        InitializeComponent();
        _settings = settings;
        _machineName = machineName;
        _displayName = displayName;
        _pixel = scaleFactor;

        _settings.PropertyChanged += (_, _) => Dispatcher.Invoke(Draw);
        SizeChanged += (_, _) => Draw();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing only hides the window; App ends the tool when any window is hidden.
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }

    private void Draw()
    {
        var s = _settings;
        double w = PatternCanvas.ActualWidth, h = PatternCanvas.ActualHeight;
        PatternCanvas.Children.Clear();
        Background = s.BgBrush;
        if (w <= 0 || h <= 0)
        {
            return;
        }

        // Colour bars, level steps or image fill the whole screen as background, or else the
        // middle half of the screen.
        var fill = s.DrawBackgrounds ? new Rect(0, 0, w, h) : new Rect(w / 4, h / 4, w / 2, h / 2);
        if (s.DrawColors)
        {
            DrawBars(fill, ColorBars.Length, i => ColorBars[i]);
        }
        else if (s.DrawLevels)
        {
            DrawBars(fill, s.NumberOfLevels, i => LevelColor(s.LevelType, s.NumberOfLevels == 1 ? (byte)255 : (byte)(255 * i / (s.NumberOfLevels - 1))));
        }
        else if (s.DrawImage && !string.IsNullOrEmpty(s.ImageUrl))
        {
            var image = new Image
            {
                Source = new BitmapImage(new Uri(s.ImageUrl, UriKind.RelativeOrAbsolute)),
                Stretch = s.StretchImage ? Stretch.Fill : Stretch.None,
                Width = fill.Width,
                Height = fill.Height
            };
            Add(image, fill.X, fill.Y);
        }

        if (s.DrawLines)
        {
            // Horiz and Vert are line counts, or with UsePixelForLines the spacing in pixels, which
            // App has already scaled into device-independent units.
            var stepX = s.UsePixelForLines ? s.Vert : w / Math.Max(s.Vert, 1);
            var stepY = s.UsePixelForLines ? s.Horiz : h / Math.Max(s.Horiz, 1);
            for (var x = 0.0; stepX > 0 && x < w + _pixel / 2; x += stepX)
            {
                var px = Math.Clamp(x, _pixel / 2, w - _pixel / 2);
                AddLine(px, 0, px, h);
            }

            for (var y = 0.0; stepY > 0 && y < h + _pixel / 2; y += stepY)
            {
                var py = Math.Clamp(y, _pixel / 2, h - _pixel / 2);
                AddLine(0, py, w, py);
            }
        }

        if (s.DrawDashedLines)
        {
            // The two diagonals, corner to corner.
            AddLine(0, 0, w, h).StrokeDashArray = [8, 8];
            AddLine(w, 0, 0, h).StrokeDashArray = [8, 8];
        }

        if (s.DrawCircle)
        {
            var d = Math.Min(w, h);
            Add(new Ellipse { Width = d, Height = d, Stroke = s.LineBrush, StrokeThickness = _pixel }, (w - d) / 2, (h - d) / 2);
        }

        if (s.DrawEllipse)
        {
            Add(new Ellipse { Width = w, Height = h, Stroke = s.LineBrush, StrokeThickness = _pixel }, 0, 0);
        }

        if (s.DrawCrosses)
        {
            // Four crosses at CrossLeft/CrossTop from the corners (percent of the screen, or pixels
            // with UsePixelForCrosses) and one in the middle.
            var dx = s.UsePixelForCrosses ? s.CrossLeft * _pixel : w * s.CrossLeft / 100;
            var dy = s.UsePixelForCrosses ? s.CrossTop * _pixel : h * s.CrossTop / 100;
            foreach (var (cx, cy) in new[] { (dx, dy), (w - dx, dy), (dx, h - dy), (w - dx, h - dy), (w / 2, h / 2) })
            {
                var arm = Math.Min(w, h) / 40;
                AddLine(cx - arm, cy, cx + arm, cy);
                AddLine(cx, cy - arm, cx, cy + arm);
            }
        }

        if (s.ShowDisplayInfo)
        {
            var info = new TextBlock
            {
                Text = $"{_machineName}\n{_displayName}",
                // Set here, as it is measured before it joins the window and inherits the size.
                FontSize = FontSize,
                Foreground = s.LineBrush,
                Background = s.BgBrush,
                TextAlignment = TextAlignment.Center
            };
            info.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Add(info, (w - info.DesiredSize.Width) / 2, (h - info.DesiredSize.Height) / 2);
        }
    }

    private void DrawBars(Rect area, int count, Func<int, Color> color)
    {
        for (var i = 0; i < count; i++)
        {
            var bar = new Rectangle { Width = area.Width / count, Height = area.Height, Fill = new SolidColorBrush(color(i)) };
            Add(bar, area.X + i * area.Width / count, area.Y);
        }
    }

    private static Color LevelColor(LevelType type, byte level) => type switch
    {
        LevelType.Red => Color.FromRgb(level, 0, 0),
        LevelType.Green => Color.FromRgb(0, level, 0),
        LevelType.Blue => Color.FromRgb(0, 0, level),
        _ => Color.FromRgb(level, level, level)
    };

    private Line AddLine(double x1, double y1, double x2, double y2)
    {
        var line = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = _settings.LineBrush, StrokeThickness = _pixel };
        PatternCanvas.Children.Add(line);
        return line;
    }

    private void Add(UIElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        PatternCanvas.Children.Add(element);
    }
}
