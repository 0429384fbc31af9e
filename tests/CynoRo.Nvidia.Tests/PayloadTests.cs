/*
 * Tests how payload bytes are resolved and checked. NvidiaPayloadParser.Resolve prefers non-empty
 * binary bytes over hex text. NvidiaAgentPayloadHelper.ResolvePayload prefers base64 over text,
 * and ValidateEdid accepts only non-empty lengths that are multiples of 128 bytes.
 */
using CynoRo.Nvidia.AgentProtocol;

namespace CynoRo.Nvidia.Tests;

public sealed class PayloadTests
{
    /// <summary>
    /// Non-empty binary wins over the text. Empty binary falls back to hex text, whose pairs may be
    /// split by spaces, commas, colons, dashes or newlines, may carry a 0x prefix and may use
    /// either case. Empty binary with null text gives no bytes.
    /// </summary>
    public static TheoryData<byte[]?, string?, byte[]> ResolvedPayloads => new()
    {
        { [0x00, 0xFF], "01 02", [0x00, 0xFF] },
        { [], "00 ff,0xAB:cd-EF\n12", [0x00, 0xFF, 0xAB, 0xCD, 0xEF, 0x12] },
        { [], null, [] },
    };

    [Theory]
    [MemberData(nameof(ResolvedPayloads))]
    public void ResolveTakesTheFileBytesElseTheHexText(byte[]? binary, string? text, byte[] expected)
    {
        Assert.Equal(expected, NvidiaPayloadParser.Resolve(binary, text));
    }

    [Fact]
    public void UnreadableTextThrowsFormatException()
    {
        Assert.Throws<FormatException>(() => NvidiaPayloadParser.Resolve([], "00 GG"));
    }

    [Fact]
    public void AgentPayloadDecodesBase64BeforeTheText()
    {
        Assert.Equal([1, 2, 3], NvidiaAgentPayloadHelper.ResolvePayload(new NvidiaAgentPayload("AQID", "FF")));
        // A binary field of only whitespace counts as absent, so the text "FF" is used.
        Assert.Equal([0xFF], NvidiaAgentPayloadHelper.ResolvePayload(new NvidiaAgentPayload(" ", "FF")));
        var error = Assert.Throws<FormatException>(() => NvidiaAgentPayloadHelper.ResolvePayload(new NvidiaAgentPayload("not base64!")));
        Assert.Equal("Binary payload must be base64 encoded.", error.Message);
    }

    [Theory]
    [InlineData(0, "EDID payload must not be empty.")]
    [InlineData(200, "EDID payload must be a multiple of 128 bytes.")]
    [InlineData(256, null)]
    public void EdidMustBeWhole128ByteBlocks(int length, string? message)
    {
        // A length of 200 falls between 128 and 256 and is rejected, while 256 is two whole blocks
        // and passes with no exception.
        var error = Record.Exception(() => NvidiaAgentPayloadHelper.ValidateEdid(new byte[length]));
        Assert.Equal(message, error?.Message);
    }
}
