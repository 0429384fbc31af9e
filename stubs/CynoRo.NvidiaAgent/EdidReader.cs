// Part of the stand-in for the NVIDIA agent program (see Program.cs): the EDID reading the agent does.
using CynoRo.Nvidia;

namespace CynoRo.NvidiaAgent;

/// <summary>
/// Reads the base block of an EDID as the driver would: identification, version, input type, the
/// name and serial descriptors, and the first detailed timing (the preferred one).
/// </summary>
internal static class EdidReader
{
    private static readonly byte[] Header = [0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00];

    /// <summary>
    /// IsValid needs the fixed header and a base block whose bytes sum to 0 mod 256. Name is the
    /// hardware id the OS shows (manufacturer code and product code, e.g. DEL42A8).
    /// </summary>
    public static (EdidMetadata Metadata, bool IsValid, string? Name) Read(byte[] edid)
    {
        if (edid.Length < 128 || !edid.AsSpan(0, 8).SequenceEqual(Header))
        {
            return (new EdidMetadata(null, null, null, null, null, null, null, 0, null, null, null, null), false, null);
        }

        var isValid = edid.Take(128).Sum(value => value) % 256 == 0;
        var manufacturerId = (edid[8] << 8) | edid[9];
        var manufacturerCode = new string([Letter(manufacturerId >> 10), Letter(manufacturerId >> 5), Letter(manufacturerId)]);
        var productCode = edid[10] | (edid[11] << 8);
        var serialNumber = BitConverter.ToUInt32(edid, 12);

        string? monitorName = null;
        string? monitorSerial = null;
        EdidTimingInfo? preferredTiming = null;
        for (var offset = 54; offset <= 108; offset += 18)
        {
            var descriptor = edid.AsSpan(offset, 18);
            if (descriptor[0] != 0 || descriptor[1] != 0)
            {
                preferredTiming ??= ReadTiming(descriptor);
            }
            else if (descriptor[3] == 0xFC)
            {
                monitorName = ReadText(descriptor);
            }
            else if (descriptor[3] == 0xFF)
            {
                monitorSerial = ReadText(descriptor);
            }
        }

        var metadata = new EdidMetadata(
            manufacturerCode,
            manufacturerId,
            productCode,
            serialNumber == 0 ? null : serialNumber,
            edid[16] is 0 or 0xFF ? null : edid[16],
            edid[17] + 1990,
            $"{edid[18]}.{edid[19]}",
            edid[126],
            (edid[20] & 0x80) != 0,
            monitorName,
            monitorSerial,
            preferredTiming);
        return (metadata, isValid, $"{manufacturerCode}{productCode:X4}");
    }

    private static char Letter(int bits) => (char)('A' - 1 + (bits & 0x1F));

    private static string ReadText(ReadOnlySpan<byte> descriptor)
    {
        var text = System.Text.Encoding.ASCII.GetString(descriptor[5..]);
        var end = text.IndexOf('\n');
        return (end < 0 ? text : text[..end]).Trim();
    }

    private static EdidTimingInfo ReadTiming(ReadOnlySpan<byte> descriptor)
    {
        var pixelClockHz = (descriptor[0] | (descriptor[1] << 8)) * 10_000.0;
        var horizontalActive = descriptor[2] | ((descriptor[4] >> 4) << 8);
        var horizontalBlank = descriptor[3] | ((descriptor[4] & 0x0F) << 8);
        var verticalActive = descriptor[5] | ((descriptor[7] >> 4) << 8);
        var verticalBlank = descriptor[6] | ((descriptor[7] & 0x0F) << 8);
        var isInterlaced = (descriptor[17] & 0x80) != 0;
        var refreshRateHz = pixelClockHz / ((horizontalActive + horizontalBlank) * (double)(verticalActive + verticalBlank));
        // An interlaced timing describes one field: the frame has twice the lines.
        return new EdidTimingInfo(
            horizontalActive,
            isInterlaced ? verticalActive * 2 : verticalActive,
            pixelClockHz / 1_000_000.0,
            isInterlaced,
            Math.Round(refreshRateHz, 3));
    }
}
