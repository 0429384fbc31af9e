using System.Collections.Concurrent;
using System.Threading.Channels;

namespace CynoRo.HardwareMonitor.Services;

/// <summary>
/// A generic broadcaster that allows multiple subscribers to receive messages.
/// Subscribers can subscribe to get a ChannelReader and unsubscribe when done.
/// </summary>
/// <typeparam name="T">The type of message being broadcast.</typeparam>
public sealed class Broadcaster<T>
{
    /// <summary>
    /// Each subscriber has its own channel, so a slow reader only loses its own messages.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Channel<T>> _subscribers = new();
    /// <summary>
    /// At 512 queued items the oldest is dropped, which favours fresh readings over a complete
    /// history for slow clients.
    /// </summary>
    private readonly BoundedChannelOptions _options =
        new(512)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = false,
            SingleWriter = false,
        };

    /// <summary>
    /// Subscribes to the broadcaster and returns a unique ID and a ChannelReader for receiving messages.
    /// </summary>
    /// <returns>A tuple containing the subscriber ID and the ChannelReader.</returns>
    public (Guid id, ChannelReader<T> reader) Subscribe()
    {
        var id = Guid.NewGuid();
        var channel = Channel.CreateBounded<T>(_options);

        // A collision of a freshly generated Guid is not expected; the check only guards against a
        // silent overwrite.
        if (!_subscribers.TryAdd(id, channel))
            throw new InvalidOperationException("Failed to add subscriber channel.");

        return (id, channel.Reader);
    }

    /// <summary>
    /// Unsubscribes a subscriber from the broadcaster.
    /// </summary>
    /// <param name="id">The unique ID of the subscriber to remove.</param>
    public void Unsubscribe(Guid id)
    {
        // Completing the writer ends the reader's enumeration, so a streaming call waiting on it
        // finishes.
        if (_subscribers.TryRemove(id, out var channel))
            channel.Writer.TryComplete();
    }

    /// <summary>
    /// Publishes a message to all subscribed subscribers.
    /// </summary>
    /// <param name="item">The message to broadcast to all subscribers.</param>
    public void Publish(T item)
    {
        foreach (var kv in _subscribers)
        {
            var w = kv.Value.Writer;

            // Try synchronous write, otherwise drain in background.
            if (!w.TryWrite(item))
                _ = w.WriteAsync(item).AsTask().ContinueWith(_ => { });
        }
    }

    /// <summary>
    /// Completes all subscriber channels, optionally with an error.
    /// Clears all subscribers after completion.
    /// </summary>
    /// <param name="error">Optional error to propagate to subscribers.</param>
    public void Complete(Exception? error = null)
    {
        foreach (var kv in _subscribers)
            kv.Value.Writer.TryComplete(error);
        // Clear happens after completing, so a subscriber added in between is removed without
        // being completed.
        _subscribers.Clear();
    }
}
