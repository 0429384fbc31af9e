namespace CynoRo.Nvidia;

/// <summary>
/// Resolves EDID bytes from a file payload or from its text form (hexadecimal bytes, optionally
/// separated by whitespace, commas, colons or dashes, each optionally prefixed with 0x).
/// </summary>
public static class NvidiaPayloadParser
{
    private static readonly char[] Separators = [' ', '\t', '\r', '\n', ',', ';', ':', '-'];

    /// <summary>
    /// The file bytes win when present; an empty array counts as absent, as an unset protobuf bytes
    /// field arrives empty. With neither form present the result is empty. Unreadable text throws
    /// FormatException.
    /// </summary>
    public static byte[] Resolve(byte[]? binary, string? text)
    {
        if (binary is { Length: > 0 })
        {
            return binary;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        var hex = new System.Text.StringBuilder(text.Length);
        foreach (var token in text.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
        {
            hex.Append(token.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? token[2..] : token);
        }

        try
        {
            return Convert.FromHexString(hex.ToString());
        }
        catch (FormatException)
        {
            throw new FormatException("EDID text must be hexadecimal bytes.");
        }
    }
}
