/*
 * Holds the saved test pattern options with their default values; App reads an instance through
 * SettingsUtil, and TestpatternSettings.ApplySettings copies each value into its own fields.
 */
using System.Text.Json.Serialization;

namespace AlignmentTool;

/// <summary>
/// Settings for the Alignment Tool. Change this class for changing the file structure for the settings file.
/// </summary>
public class AlignmentToolSettings
{
    public bool DrawDashedLines { get; set; } = true;
    public bool DrawCircle { get; set; } = true;
    public bool DrawEllipse { get; set; } = true;
    public bool DrawLines { get; set; } = true;
    public bool DrawCrosses { get; set; } = true;
    public bool DrawBackgrounds { get; set; }
    public bool DrawColors { get; set; } = true;
    public bool DrawLevels { get; set; } = false;
    public ushort NumberOfLevels { get; set; } = 8;
    /// <summary>
    /// Kept as text; ApplySettings maps Gray, Red, Green and Blue to the LevelType enum and turns
    /// any other string into Gray.
    /// </summary>
    public string LevelType { get; set; } = "Gray";
    public bool DrawImage { get; set; } = false;
    public bool UsePixelForLines { get; set; } = false;
    public bool UsePixelForCrosses { get; set; } = false;
    public double CrossLeft { get; set; } = 20.0;
    public double CrossTop { get; set; } = 20.0;
    /// <summary>
    /// VerticalLines and HorizontalLines become Vert and Horiz, which App then multiplies by the
    /// display scale factor.
    /// </summary>
    public int VerticalLines { get; set; } = 10;
    public int HorizontalLines { get; set; } = 10;
    public bool ShowDisplayInfo { get; set; } = true;
    public bool StretchImage { get; set; } = true;
}
