namespace CynoRo.Nvidia;

/// <summary>
/// Physical state of the display connection.
/// </summary>
public sealed record DisplayConnectionState(
    bool IsConnected,              // Active in Windows/X11? (Active output)
    bool IsAvailable,              // Physically attached?
    bool IsPhysicallyConnected,    // Physical cable connected (regardless of active state)
    bool IsOsVisible,              // Visible to OS?
    bool IsMultiStreamRootNode,
    EdidSourceType EdidSource = EdidSourceType.Unknown,
    bool IsPrimary = false);        // Primary display in Windows

/// <summary>
/// Raw EDID bytes as read from the display via I2C/DDC.
/// DisplayName comes from EDID binary (same source as OS display name).
/// </summary>
/// <param name="DisplayId">Unique display identifier (e.g., GPU0-DP-3)</param>
/// <param name="DisplayName">Display name from EDID binary (ProductCode from EdidParser)</param>
/// <param name="ConnectionDescription">Connector description from NVAPI (e.g., "DisplayPort"). May differ from DisplayName.</param>
/// <param name="RawEdid">Raw EDID bytes</param>
/// <param name="Connection">Detailed connection state</param>
/// <param name="Metadata">Parsed metadata</param>
/// <param name="IsEdidSupported">False if EDID could not be read/is invalid</param>
/// <param name="CurrentTiming">Active timing info from GPU (Hz, driver version)</param>
/// <param name="AvailableModes">Available display modes for this display</param>
/// <param name="DriverVersion">NVIDIA driver version as text (e.g., "27135.25")</param>
/// <param name="MosaicGroupId">Set if display is part of a mosaic. Links to MosaicGroup.Id</param>
public sealed record DisplayEdid(
    string DisplayId,
    string DisplayName,
    string ConnectionDescription,
    byte[] RawEdid,
    DisplayConnectionState Connection,
    EdidMetadata Metadata,
    bool IsEdidSupported = true,
    EdidTimingInfo? CurrentTiming = null,
    IReadOnlyCollection<DisplayModeInfo>? AvailableModes = null,
    string? DriverVersion = null,
    string? MosaicGroupId = null);
