/*
 * Tests the conversion between the service's DisplayEdid record and the agent's wire form
 * NvidiaAgentDisplay. Display builds one fixed display with a chosen EDID source and mode list,
 * and ToAgentDisplay turns it into the agent form, which each test either serializes or alters
 * with a with expression. The tests cover a full JSON round trip, the text form of the EDID
 * source, trimming of agent text and rejection of a raw EDID that cannot be decoded.
 */
using System.Text.Json;
using CynoRo.Nvidia.AgentProtocol;

namespace CynoRo.Nvidia.Tests;

public sealed class ConversionTests
{
    /// <summary>
    /// The same timing value is used as the metadata's preferred timing and as the current timing.
    /// </summary>
    private static readonly EdidTimingInfo Timing = new(1920, 1080, 148.5, false, 60);

    private static DisplayEdid Display(EdidSourceType source = EdidSourceType.File, IReadOnlyCollection<DisplayModeInfo>? modes = null) => new(
        "80061002",
        "SAM7138",
        "NVIDIA RTX A6000/DP-2",
        [0x00, 0xFF, 0xFF, 0x00],
        new DisplayConnectionState(true, true, false, true, false, source, true),
        new EdidMetadata("SAM", 19501, 28984, 15049137, 34, 2022, "1.4", 0, true, "S24R350 FHD", "H4ZT501234", Timing),
        false,
        Timing,
        modes,
        "572.16",
        "mosaic-1");

    [Fact]
    public void DisplaySurvivesTheAgentWireUnchanged()
    {
        var options = NvidiaAgentSerialization.CreateSerializerOptions();
        // Two modes are given so that the mode list is carried through the round trip and not left
        // null.
        var original = Display(modes: [new DisplayModeInfo(1920, 1080, false, 60), new DisplayModeInfo(1920, 1080, true, 50)]);

        // Going through JSON text with the agent serializer options tests the serializer settings
        // and both conversions together.
        var json = JsonSerializer.Serialize(NvidiaAgentConversions.ToAgentDisplay(original), options);
        Assert.True(NvidiaAgentConversions.TryFromAgentDisplay(JsonSerializer.Deserialize<NvidiaAgentDisplay>(json, options)!, out var mapped));

        // Records compare arrays and lists by reference, so those two are compared apart.
        Assert.Equal(original with { RawEdid = Array.Empty<byte>(), AvailableModes = null }, mapped! with { RawEdid = Array.Empty<byte>(), AvailableModes = null });
        // The raw EDID bytes and the mode list are compared item by item here, after being blanked
        // out of the record comparison above.
        Assert.Equal(original.RawEdid, mapped.RawEdid);
        Assert.Equal(original.AvailableModes, mapped.AvailableModes!);
    }

    [Theory]
    [InlineData(EdidSourceType.Hardware, "hardware")]
    [InlineData(EdidSourceType.File, "file")]
    [InlineData(EdidSourceType.Inf, "inf")]
    [InlineData(EdidSourceType.Unknown, null)]
    public void EdidSourceTravelsAsLowerCaseText(EdidSourceType source, string? wire)
    {
        // Each known source becomes lower-case text, and Unknown becomes null.
        var agent = NvidiaAgentConversions.ToAgentDisplay(Display(source));
        Assert.Equal(wire, agent.Connection.EdidSource);
        Assert.True(NvidiaAgentConversions.TryFromAgentDisplay(agent, out var mapped));
        // Null on the wire reads back as Unknown, so the round trip holds for every row.
        Assert.Equal(source, mapped!.Connection.EdidSource);
    }

    [Fact]
    public void AgentTextIsTrimmedAndMissingPartsStayMissing()
    {
        var agent = NvidiaAgentConversions.ToAgentDisplay(Display());
        // Padded text is trimmed, text that is only whitespace or empty becomes null, and the
        // cleared timings must stay null instead of taking defaults.
        var untidy = agent with
        {
            DisplayName = " SAM7138 ",
            DriverVersion = "  ",
            MosaicGroupId = "",
            Metadata = agent.Metadata with { MonitorName = "\tS24R350 FHD\n", PreferredTiming = null },
            CurrentTiming = null,
        };

        Assert.True(NvidiaAgentConversions.TryFromAgentDisplay(untidy, out var mapped));
        Assert.Equal(("SAM7138", null, null), (mapped!.DisplayName, mapped.DriverVersion, mapped.MosaicGroupId));
        Assert.Equal("S24R350 FHD", mapped.Metadata.MonitorName);
        Assert.Null(mapped.Metadata.PreferredTiming);
        Assert.Null(mapped.CurrentTiming);
        // Display() was built without modes, so the mode list stays null instead of becoming an
        // empty list.
        Assert.Null(mapped.AvailableModes);
    }

    [Fact]
    public void DisplayWithUnreadableEdidIsRejected()
    {
        // A raw EDID string that cannot be decoded makes the whole display fail to convert, with
        // no partly filled result.
        var agent = NvidiaAgentConversions.ToAgentDisplay(Display()) with { RawEdid = "not base64!" };

        Assert.False(NvidiaAgentConversions.TryFromAgentDisplay(agent, out var mapped));
        Assert.Null(mapped);
    }
}
