/*
 * Frames JSON messages on a stream. WriteAsync serializes, checks the size limit, then writes the
 * header and body as one buffer and flushes. ReadAsync reads the four-byte header and validates
 * the length, reads exactly that many body bytes, then deserializes. ReadFullyAsync lets both
 * reads tell a clean end of stream from one cut short.
 */
using System.Buffers.Binary;
using System.Text.Json;

namespace CynoRo.Nvidia.AgentProtocol;

/// <summary>
/// One JSON message per frame over a stream: a 4-byte little-endian length, then that many bytes
/// of UTF-8 JSON (at most NvidiaAgentConstants.MaxMessageBytes). Disposing disposes the stream.
/// </summary>
public sealed class NvidiaAgentJsonTransport : IAsyncDisposable
{
    private readonly Stream _stream;
    private readonly JsonSerializerOptions _serializerOptions;

    public NvidiaAgentJsonTransport(Stream stream, JsonSerializerOptions serializerOptions)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        _serializerOptions = serializerOptions ?? throw new ArgumentNullException(nameof(serializerOptions));
    }

    public async Task WriteAsync<T>(T message, CancellationToken cancellationToken = default)
    {
        // The message is serialized first because the header needs its byte length.
        var body = JsonSerializer.SerializeToUtf8Bytes(message, _serializerOptions);
        // The same limit is enforced on writing as on reading, so the peer would not reject a
        // frame sent from here.
        if (body.Length > NvidiaAgentConstants.MaxMessageBytes)
        {
            throw new InvalidDataException($"Agent message of {body.Length} bytes exceeds the {NvidiaAgentConstants.MaxMessageBytes}-byte limit.");
        }

        // Header and body share one buffer so they go out in a single write. For example, a
        // 300-byte body gives a header of 2C 01 00 00.
        var frame = new byte[sizeof(int) + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
        body.CopyTo(frame, sizeof(int));
        await _stream.WriteAsync(frame, cancellationToken).ConfigureAwait(false);
        // Flushing pushes each frame out at once instead of leaving it in a buffered stream.
        await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns default at a clean end of stream (before a frame starts). A stream ending inside a
    /// frame throws EndOfStreamException; a bad length or unreadable JSON throws
    /// InvalidDataException.
    /// </summary>
    public async Task<T?> ReadAsync<T>(CancellationToken cancellationToken = default)
    {
        var header = new byte[sizeof(int)];
        var headerRead = await ReadFullyAsync(header, cancellationToken).ConfigureAwait(false);
        // Zero header bytes means the stream ended between frames, which is a normal close.
        if (headerRead == 0)
        {
            return default;
        }

        if (headerRead < header.Length)
        {
            throw new EndOfStreamException("Agent stream ended inside a frame header.");
        }

        var length = BinaryPrimitives.ReadInt32LittleEndian(header);
        // Lengths are signed, so a header of FF FF FF FF reads as -1 and is rejected here along
        // with zero.
        if (length <= 0 || length > NvidiaAgentConstants.MaxMessageBytes)
        {
            throw new InvalidDataException($"Agent frame length {length} is outside 1..{NvidiaAgentConstants.MaxMessageBytes} bytes.");
        }

        var body = new byte[length];
        if (await ReadFullyAsync(body, cancellationToken).ConfigureAwait(false) < length)
        {
            throw new EndOfStreamException("Agent stream ended inside a frame.");
        }

        try
        {
            return JsonSerializer.Deserialize<T>(body, _serializerOptions);
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException("Agent frame does not hold valid JSON.", ex);
        }
    }

    /// <summary>
    /// The transport owns the stream passed to its constructor.
    /// </summary>
    public ValueTask DisposeAsync() => _stream.DisposeAsync();

    /// <summary>
    /// ReadAsync may return fewer bytes than asked, so this loops until the buffer is full. For
    /// example, a header may arrive as 1 byte and then 3. The result is below the buffer length
    /// only at end of stream.
    /// </summary>
    private async Task<int> ReadFullyAsync(byte[] buffer, CancellationToken cancellationToken)
    {
        var total = 0;
        while (total < buffer.Length)
        {
            var read = await _stream.ReadAsync(buffer.AsMemory(total), cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            total += read;
        }

        return total;
    }
}
