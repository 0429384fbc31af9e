/*
 * Converts display EDID data between the domain types (DisplayEdid, EdidMetadata, EdidTimingInfo,
 * DisplayModeInfo) and the records the agent protocol carries, and builds the agent's ok/error
 * responses. ToAgentDisplay maps outward, base64-encoding the raw EDID bytes and turning the EDID
 * source enum into a lowercase string. TryFromAgentDisplay maps back: it decodes the base64, maps
 * the strings back to the enum, and trims text fields, turning blank ones into null.
 * NvidiaAgentPayloadHelper decodes an incoming payload's optional base64 binary and passes it,
 * with the text form, to NvidiaPayloadParser.Resolve; it also checks that EDID bytes form whole
 * 128-byte blocks. Null metadata, timings and mode lists stay null in both directions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// Wire form of EdidMetadata, copied field by field. Every field is nullable except ExtensionCount.
/// </summary>
public sealed record NvidiaAgentMetadata(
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
    NvidiaAgentTiming? PreferredTiming);

public sealed record NvidiaAgentTiming(
    int HorizontalActive,
    int VerticalActive,
    double PixelClockMhz,
    bool IsInterlaced,
    double RefreshRateHz);

/// <summary>
/// Unlike NvidiaAgentTiming, a mode carries no pixel clock.
/// </summary>
public sealed record NvidiaAgentDisplayMode(
    int HorizontalActive,
    int VerticalActive,
    bool IsInterlaced,
    double RefreshRateHz);

/// <summary>
/// Because Status defaults to "ok", an object initializer that omits Status produces a success
/// response.
/// </summary>
public sealed class NvidiaAgentResponse
{
    public string Status { get; init; } = "ok";

    public object? Payload { get; init; }

    public string? Message { get; init; }

    /// <summary>
    /// Success leaves Message null, and Error leaves Payload null, so only one of the two is set on
    /// a factory-built response.
    /// </summary>
    public static NvidiaAgentResponse Success(object? payload = null) =>
        new()
        {
            Status = "ok",
            Payload = payload
        };

    public static NvidiaAgentResponse Error(string message) =>
        new()
        {
            Status = "error",
            Message = message
        };
}

public static class NvidiaAgentPayloadHelper
{
    /// <summary>
    /// A missing payload is reported as a FormatException, not an ArgumentNullException, so callers
    /// need to catch only one exception type. A null, empty or whitespace-only BinaryBase64 counts
    /// as absent, and null bytes are then passed to Resolve alongside the text.
    /// </summary>
    public static byte[] ResolvePayload(NvidiaAgentPayload payload)
    {
        if (payload is null)
        {
            throw new FormatException("EDID payload is required.");
        }

        byte[]? binary = null;
        if (!string.IsNullOrWhiteSpace(payload.BinaryBase64))
        {
            try
            {
                binary = Convert.FromBase64String(payload.BinaryBase64);
            }
            catch (FormatException)
            {
                // Rethrows with a payload-specific message. The original decoding exception is not
                // attached.
                throw new FormatException("Binary payload must be base64 encoded.");
            }
        }

        return NvidiaPayloadParser.Resolve(binary, payload.Text);
    }

    /// <summary>
    /// edid must be non-null. Its length must be a positive multiple of 128: 256 bytes (a base
    /// block plus one extension) passes, while 200 fails because 200 % 128 = 72.
    /// </summary>
    public static void ValidateEdid(byte[] edid)
    {
        if (edid.Length == 0)
        {
            throw new FormatException("EDID payload must not be empty.");
        }

        if (edid.Length % 128 != 0)
        {
            throw new FormatException("EDID payload must be a multiple of 128 bytes.");
        }
    }
}

public static class NvidiaAgentConversions
{
    /// <summary>
    /// Throws ArgumentNullException only for a null display. The nested Connection is dereferenced
    /// without a check.
    /// </summary>
    public static NvidiaAgentDisplay ToAgentDisplay(DisplayEdid display)
    {
        ArgumentNullException.ThrowIfNull(display);

        return new NvidiaAgentDisplay(
            display.DisplayId,
            display.DisplayName,
            display.ConnectionDescription,
            Convert.ToBase64String(display.RawEdid),
            new NvidiaAgentDisplayConnection(
                display.Connection.IsConnected,
                display.Connection.IsAvailable,
                display.Connection.IsPhysicallyConnected,
                display.Connection.IsOsVisible,
                display.Connection.IsMultiStreamRootNode,
                EdidSourceToString(display.Connection.EdidSource),
                display.Connection.IsPrimary),
            ToAgentMetadata(display.Metadata),
            display.IsEdidSupported,
            ToAgentTiming(display.CurrentTiming),
            ToAgentDisplayModes(display.AvailableModes),
            display.DriverVersion,
            display.MosaicGroupId);
    }

    /// <summary>
    /// Unknown, and any other unlisted value, becomes null. StringToEdidSource maps null back to
    /// Unknown, so Unknown survives a round trip.
    /// </summary>
    private static string? EdidSourceToString(EdidSourceType source) => source switch
    {
        EdidSourceType.Hardware => "hardware",
        EdidSourceType.File => "file",
        EdidSourceType.Inf => "inf",
        _ => null,
    };

    /// <summary>
    /// Returns false with mapped null when a FormatException is thrown, for example from malformed
    /// base64 in RawEdid. Any other exception propagates to the caller.
    /// </summary>
    public static bool TryFromAgentDisplay(NvidiaAgentDisplay display, out DisplayEdid? mapped)
    {
        mapped = null;
        try
        {
            var rawEdid = Convert.FromBase64String(display.RawEdid);
            var connection = new DisplayConnectionState(
                display.Connection.IsConnected,
                display.Connection.IsAvailable,
                display.Connection.IsPhysicallyConnected,
                display.Connection.IsOsVisible,
                display.Connection.IsMultiStreamRoot,
                StringToEdidSource(display.Connection.EdidSource),
                display.Connection.IsPrimary);

            // mapped is assigned only after every conversion has succeeded, so a false result
            // never leaves a half-built value. Text fields are normalized, but DisplayId is copied
            // as is.
            mapped = new DisplayEdid(
                display.DisplayId,
                Normalize(display.DisplayName),
                Normalize(display.ConnectionDescription),
                rawEdid,
                connection,
                ToDomainMetadata(display.Metadata),
                display.IsEdidSupported,
                ToDomainTiming(display.CurrentTiming),
                ToDomainDisplayModes(display.AvailableModes),
                Normalize(display.DriverVersion),
                Normalize(display.MosaicGroupId));
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Matching is case-sensitive: "Hardware" or "HARDWARE" becomes Unknown.
    /// </summary>
    private static EdidSourceType StringToEdidSource(string? source) => source switch
    {
        "hardware" => EdidSourceType.Hardware,
        "file" => EdidSourceType.File,
        "inf" => EdidSourceType.Inf,
        _ => EdidSourceType.Unknown,
    };

    private static NvidiaAgentMetadata? ToAgentMetadata(EdidMetadata? metadata)
    {
        if (metadata is null)
        {
            return null;
        }

        return new NvidiaAgentMetadata(
            metadata.ManufacturerCode,
            metadata.ManufacturerId,
            metadata.ProductCode,
            metadata.SerialNumber,
            metadata.ManufactureWeek,
            metadata.ManufactureYear,
            metadata.EdidVersion,
            metadata.ExtensionCount,
            metadata.IsDigitalDisplay,
            metadata.MonitorName,
            metadata.MonitorSerial,
            ToAgentTiming(metadata.PreferredTiming));
    }

    /// <summary>
    /// Only the inbound direction normalizes strings. " ABC " becomes "ABC" and "" becomes null,
    /// whereas ToAgentMetadata copies strings unchanged.
    /// </summary>
    private static EdidMetadata? ToDomainMetadata(NvidiaAgentMetadata? metadata)
    {
        if (metadata is null)
        {
            return null;
        }

        return new EdidMetadata(
            Normalize(metadata.ManufacturerCode),
            metadata.ManufacturerId,
            metadata.ProductCode,
            metadata.SerialNumber,
            metadata.ManufactureWeek,
            metadata.ManufactureYear,
            Normalize(metadata.EdidVersion),
            metadata.ExtensionCount,
            metadata.IsDigitalDisplay,
            Normalize(metadata.MonitorName),
            Normalize(metadata.MonitorSerial),
            ToDomainTiming(metadata.PreferredTiming));
    }

    private static NvidiaAgentTiming? ToAgentTiming(EdidTimingInfo? timing)
    {
        if (timing is null)
        {
            return null;
        }

        return new NvidiaAgentTiming(
            timing.HorizontalActivePixels,
            timing.VerticalActivePixels,
            timing.PixelClockMHz,
            timing.IsInterlaced,
            timing.RefreshRateHz);
    }

    private static EdidTimingInfo? ToDomainTiming(NvidiaAgentTiming? timing)
    {
        if (timing is null)
        {
            return null;
        }

        return new EdidTimingInfo(
            timing.HorizontalActive,
            timing.VerticalActive,
            timing.PixelClockMhz,
            timing.IsInterlaced,
            timing.RefreshRateHz);
    }

    /// <summary>
    /// ToArray materializes a snapshot of the modes. An empty input gives an empty array, not null.
    /// </summary>
    private static IReadOnlyCollection<NvidiaAgentDisplayMode>? ToAgentDisplayModes(IReadOnlyCollection<DisplayModeInfo>? modes)
    {
        if (modes is null)
        {
            return null;
        }

        return modes
            .Select(mode => new NvidiaAgentDisplayMode(
                mode.HorizontalActivePixels,
                mode.VerticalActivePixels,
                mode.IsInterlaced,
                mode.RefreshRateHz))
            .ToArray();
    }

    /// <summary>
    /// Mirror of ToAgentDisplayModes. It copies the four fields one for one, with no normalization.
    /// </summary>
    private static IReadOnlyCollection<DisplayModeInfo>? ToDomainDisplayModes(IReadOnlyCollection<NvidiaAgentDisplayMode>? modes)
    {
        if (modes is null)
        {
            return null;
        }

        return modes
            .Select(mode => new DisplayModeInfo(
                mode.HorizontalActive,
                mode.VerticalActive,
                mode.IsInterlaced,
                mode.RefreshRateHz))
            .ToArray();
    }

    /// <summary>
    /// Example: "  HDMI 1 " becomes "HDMI 1", while "   " and "" become null, so blank and missing
    /// text look the same to the domain side.
    /// </summary>
    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
