/*
 * Overlay settings defaulting to visible, 3000 ms refresh, every component.
 */
namespace Overlay;

public class OverlaySettings
{
    public bool IsHidden { get; set; } = false;
    public int UpdateInterval { get; set; } = 3000;
    public string[] Components { get; set; } = new string[] { "all" };
}
