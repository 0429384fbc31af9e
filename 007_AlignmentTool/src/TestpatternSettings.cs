/*
 * Holds the live drawing options that each TestpatternView receives, and raises PropertyChanged
 * whenever a setter actually changes a value. The field defaults match AlignmentToolSettings, and
 * ApplySettings overwrites them from a loaded settings object by writing the fields directly, with
 * no notifications. DrawColors, DrawLevels and DrawImage form a linked group whose setters rewrite
 * each other's fields. NumberOfLevels is clamped when set, and LineBrush keeps the previous brush
 * as BgBrush.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace AlignmentTool;

/// <summary>
/// Settings for the Alignment Tool showed in the settings window
/// </summary>
public class TestpatternSettings: INotifyPropertyChanged
{
    private double _crossLeft = 20.0;
    private double _crossTop = 20.0;
    private bool _drawCircle = true;
    private bool _drawColors = true;
    private bool _drawCrosses = true;
    private bool _drawDashedLines = true;
    private bool _drawEllipse = true;
    private bool _drawLines = true;
    /// <summary>
    /// ImageUrl and LineBrush have no counterpart in AlignmentToolSettings, so ApplySettings leaves
    /// them at these values.
    /// </summary>
    private string _imageUrl = "";
    private Brush _lineBrush = Brushes.White;
    private ushort _numberOfLevels = 8;
    private bool _showDisplayInfo = true;
    private bool _stretchImage = true;
    private int _vert = 10;
    private int _horiz = 10;
    private bool _drawBackgrounds;
    private bool _drawImage;
    private bool _drawLevels;
    private LevelType _levelType = LevelType.Gray;
    private bool _usePixelForCrosses;
    private bool _usePixelForLines;

    /// <summary>
    /// Changed only through the LineBrush setter, which moves the old line brush here; it raises no
    /// notification of its own.
    /// </summary>
    public Brush BgBrush { get; private set; } = Brushes.Black;

    public bool DrawDashedLines
    {
        get => _drawDashedLines;
        set
        {
            // Each setter compares first, so setting the same value again raises no
            // PropertyChanged.
            if (_drawDashedLines != value)
            {
                _drawDashedLines = value;
                OnPropertyChanged(nameof(DrawDashedLines));
            }
        }
    }

    public bool DrawCircle
    {
        get => _drawCircle;
        set
        {
            if (_drawCircle != value)
            {
                _drawCircle = value;
                OnPropertyChanged(nameof(DrawCircle));
            }
        }
    }

    public bool DrawEllipse
    {
        get => _drawEllipse;
        set
        {
            if (_drawEllipse != value)
            {
                _drawEllipse = value;
                OnPropertyChanged(nameof(DrawEllipse));
            }
        }
    }

    public bool DrawLines
    {
        get => _drawLines;
        set
        {
            if (_drawLines != value)
            {
                _drawLines = value;
                OnPropertyChanged(nameof(DrawLines));
            }
        }
    }

    public bool DrawCrosses
    {
        get => _drawCrosses;
        set
        {
            if (_drawCrosses != value)
            {
                _drawCrosses = value;
                OnPropertyChanged(nameof(DrawCrosses));
            }
        }
    }

    public bool DrawBackgrounds
    {
        get => _drawBackgrounds;
        set
        {
            if (_drawBackgrounds != value)
            {
                _drawBackgrounds = value;
                OnPropertyChanged(nameof(DrawBackgrounds));
            }
        }
    }

    public bool DrawColors
    {
        get => _drawColors;
        set
        {
            if (_drawColors != value)
            {
                _drawColors = value;
                // Turning colors on clears levels and image, and turning them off sets both to
                // true. Only DrawColors is announced, so listeners learn of the other two only by
                // reading them again.
                _drawLevels = _drawImage = !value;
                OnPropertyChanged(nameof(DrawColors));
            }
        }
    }

    public bool DrawLevels
    {
        get => _drawLevels;
        set
        {
            if (_drawLevels != value)
            {
                // Mirror of DrawColors: true here clears colors and image, false sets both; only
                // DrawLevels is announced.
                _drawColors = _drawImage = !value;
                _drawLevels = value;
                OnPropertyChanged(nameof(DrawLevels));
            }
        }
    }

    public ushort NumberOfLevels
    {
        get => _numberOfLevels;
        set
        {
            // NumberOfLevels must not be zero or greater that 30
            if (value == 0)
            {
                value = 1;
            }
            else if (value > 30)
            {
                value = 30;
            }

            // The clamp runs before the comparison, so 0 becomes 1 and 45 becomes 30, and a
            // clamped value equal to the current one raises nothing.
            if (_numberOfLevels != value)
            {
                _numberOfLevels = value;
                OnPropertyChanged(nameof(NumberOfLevels));
            }
        }
    }

    public LevelType LevelType
    {
        get => _levelType;
        set
        {
            if (_levelType != value)
            {
                _levelType = value;
                OnPropertyChanged(nameof(LevelType));
            }
        }
    }

    public bool DrawImage
    {
        get => _drawImage;
        set
        {
            if (_drawImage != value)
            {
                // Same pattern for the image: selecting it clears colors and levels, and only
                // DrawImage is announced.
                _drawColors = _drawLevels = !value;
                _drawImage = value;
                OnPropertyChanged(nameof(DrawImage));
            }
        }
    }

    public bool UsePixelForLines
    {
        get => _usePixelForLines;
        set
        {
            if (_usePixelForLines != value)
            {
                _usePixelForLines = value;
                OnPropertyChanged(nameof(UsePixelForLines));
            }
        }
    }

    public bool UsePixelForCrosses
    {
        get => _usePixelForCrosses;
        set
        {
            if (_usePixelForCrosses != value)
            {
                _usePixelForCrosses = value;
                OnPropertyChanged(nameof(UsePixelForCrosses));
            }
        }
    }

    /// <summary>
    /// CrossTop and CrossLeft default to 20.0 and are stored as given, with no range check.
    /// </summary>
    public double CrossTop
    {
        get => _crossTop;
        set
        {
            if (_crossTop != value)
            {
                _crossTop = value;
                OnPropertyChanged(nameof(CrossTop));
            }
        }
    }

    public double CrossLeft
    {
        get => _crossLeft;
        set
        {
            if (_crossLeft != value)
            {
                _crossLeft = value;
                OnPropertyChanged(nameof(CrossLeft));
            }
        }
    }

    /// <summary>
    /// Horiz and Vert arrive from HorizontalLines and VerticalLines, and App then multiplies them
    /// by the scale factor; for example, 10 at 120 DPI becomes (int)(10 * 0.8) = 8.
    /// </summary>
    public int Horiz
    {
        get => _horiz;
        set
        {
            if (_horiz != value)
            {
                _horiz = value;
                OnPropertyChanged(nameof(Horiz));
            }
        }
    }

    public int Vert
    {
        get => _vert;
        set
        {
            if (_vert != value)
            {
                _vert = value;
                OnPropertyChanged(nameof(Vert));
            }
        }
    }

    public Brush LineBrush
    {
        get => _lineBrush;
        set
        {
            if (_lineBrush != value)
            {
                // The outgoing line brush becomes the background before the new one is stored. For
                // example, setting Red over White leaves BgBrush White. The comparison is by
                // reference.
                BgBrush = _lineBrush;
                _lineBrush = value;
                OnPropertyChanged(nameof(LineBrush));
            }
        }
    }

    public bool ShowDisplayInfo
    {
        get => _showDisplayInfo;
        set
        {
            if (_showDisplayInfo != value)
            {
                _showDisplayInfo = value;
                OnPropertyChanged(nameof(ShowDisplayInfo));
            }
        }
    }

    public string ImageUrl
    {
        get => _imageUrl;
        set
        {
            if (_imageUrl != value)
            {
                _imageUrl = value;
                OnPropertyChanged(nameof(ImageUrl));
            }
        }
    }

    public bool StretchImage
    {
        get => _stretchImage;
        set
        {
            if (_stretchImage != value)
            {
                _stretchImage = value;
                OnPropertyChanged(nameof(StretchImage));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Called only from the setters; with no subscribers the null-conditional call does nothing.
    /// </summary>
    protected void OnPropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    /// <summary>
    /// App calls this before any view is built. It writes the fields directly, so no
    /// PropertyChanged fires and the NumberOfLevels clamp is not applied. The colors, levels and
    /// image flags are taken exactly as stored, even if more than one of them is true.
    /// </summary>
    public void ApplySettings(AlignmentToolSettings settings)
    {
        // Copy settings from the settings object
        _drawDashedLines = settings.DrawDashedLines;
        _drawCircle = settings.DrawCircle;
        _drawLines = settings.DrawLines;
        _drawLevels = settings.DrawLevels;
        _drawEllipse = settings.DrawEllipse;
        _drawBackgrounds = settings.DrawBackgrounds;
        _drawCrosses = settings.DrawCrosses;
        _drawColors = settings.DrawColors;
        _drawImage = settings.DrawImage;
        _usePixelForCrosses = settings.UsePixelForCrosses;
        _usePixelForLines = settings.UsePixelForLines;
        _showDisplayInfo = settings.ShowDisplayInfo;
        _stretchImage = settings.StretchImage;
        _crossLeft = settings.CrossLeft;
        _crossTop = settings.CrossTop;
        _vert = settings.VerticalLines;
        _horiz = settings.HorizontalLines;
        _numberOfLevels = settings.NumberOfLevels;

        // Get settings from the settings object
        switch (settings.LevelType)
        {
            // Matching is exact and case-sensitive, so any other text, including a different case,
            // falls through to Gray.
            case "Gray":
                _levelType = LevelType.Gray;
                break;
            case "Red":
                _levelType = LevelType.Red;
                break;
            case "Green":
                _levelType = LevelType.Green;
                break;
            case "Blue":
                _levelType = LevelType.Blue;
                break;
            default:
                _levelType = LevelType.Gray;
                break;
        }
    }
}
