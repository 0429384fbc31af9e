namespace CynoRo.Nvidia;

/// <summary>
/// One display timing: active pixels, pixel clock in megahertz, interlace flag and refresh rate.
/// </summary>
public sealed record EdidTimingInfo(
    int HorizontalActivePixels,
    int VerticalActivePixels,
    double PixelClockMHz,
    bool IsInterlaced,
    double RefreshRateHz);

/// <summary>
/// A display mode the GPU offers for a display.
/// </summary>
public sealed record DisplayModeInfo(
    int HorizontalActivePixels,
    int VerticalActivePixels,
    bool IsInterlaced,
    double RefreshRateHz);

/// <summary>
/// Fields parsed from an EDID; nullable members are absent when the EDID does not carry them.
/// </summary>
public sealed record EdidMetadata(
    string? ManufacturerCode,
    int? ManufacturerId,
    int? ProductCode,
    uint? SerialNumber,
    int? ManufactureWeek,
    int? ManufactureYear,
    string? EdidVersion,
    int ExtensionCount,
    bool? IsDigitalDisplay,
    string? MonitorName,
    string? MonitorSerial,
    EdidTimingInfo? PreferredTiming);
