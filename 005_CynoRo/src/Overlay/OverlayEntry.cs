/*
 * Describes one overlay line: its text, styling defaults and kind, which marks GPU headers and
 * their outputs.
 */
namespace Overlay;

public enum OverlayEntryKind
{
    Text,
    DisplayGroupHeader,
    DisplayOutput
}

public class OverlayEntry
{
    public string Text { get; set; } = "";

    public string Color { get; set; } = "White";

    public string IndicatorColor { get; set; } = "#808080";

    public string Alignment { get; set; } = "Right";

    public int FontSize { get; set; } = 18;

    public OverlayEntryKind Kind { get; set; } = OverlayEntryKind.Text;

    /// <summary>
    /// Hashes all six properties, so entries with identical content hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Text, Color, IndicatorColor, Alignment, FontSize, Kind);
    }
}
