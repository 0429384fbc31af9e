using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services
{
    /// <summary>
    /// Broadcasts collected hardware snapshots to subscribed gRPC clients.
    /// </summary>
    public class SnapshotBroadcaster
    {
        private Broadcaster<AllMetricsResponse> broadcaster;
        private SnapshotToProtobufMapper mapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotBroadcaster"/> class.
        /// </summary>
        /// <param name="broadcaster">The broadcaster used for publishing gRPC responses.</param>
        /// <param name="mapper">The mapper used to convert snapshots.</param>
        public SnapshotBroadcaster(Broadcaster<AllMetricsResponse> broadcaster, SnapshotToProtobufMapper mapper)
        {
            this.broadcaster = broadcaster;
            this.mapper = mapper;
        }

        /// <summary>
        /// Publishes a snapshot to subscribers.
        /// </summary>
        /// <param name="snapshot">The snapshot to publish.</param>
        public void Publish(CollectedSnapshot snapshot)
        {
            // Each snapshot is mapped once and the same response object goes to every subscriber.
            broadcaster.Publish(mapper.Map(snapshot));
        }
    }
}
