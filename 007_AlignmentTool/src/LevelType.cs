namespace AlignmentTool;

/// <summary>
/// Colour of the level steps: Gray steps run from black to white, the others from black to the
/// full channel.
/// </summary>
public enum LevelType
{
    Gray,
    Red,
    Green,
    Blue
}
