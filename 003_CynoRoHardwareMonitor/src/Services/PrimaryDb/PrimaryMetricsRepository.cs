/*
 * Appends one timestamped reading per hardware item in a collected snapshot to the per-type
 * metrics tables, tagging every row with the caller's monitoring run id. All inserts for a
 * snapshot share one transaction. Each CPU reading's generated key links the per-thread load rows
 * written to cpu_threads_load.
 */
using System.Threading.Tasks;
using Dapper;
using CynoRo.HardwareMonitor.Models.Snapshots;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

public class PrimaryMetricsRepository
{
	private PrimaryDbContext _dbContext;

	public PrimaryMetricsRepository(PrimaryDbContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async Task WriteMetricsAsync(CollectedSnapshot snapshot, string monitoringRunId)
	{
		_dbContext.EnsureReady();

		// These are plain inserts with no upsert, so writing the same snapshot twice stores its
		// readings twice. If any insert throws, Commit is skipped and disposing the transaction
		// discards every reading from this snapshot.
		using var transaction = await _dbContext.Connection.BeginTransactionAsync();

		foreach (var cpu in snapshot.Cpus)
		{
			// RETURNING id hands back the new row's key in the same statement. QuerySingleAsync
			// throws unless exactly one row comes back, which a single-row insert gives when it
			// succeeds.
			var cpuMetricId = await _dbContext.Connection.QuerySingleAsync<int>(@"
INSERT INTO cpu_metrics (cpu_id, temperature_in_c, load_percentage, timestamp, monitoring_run_id)
VALUES (@CpuId, @TemperatureInC, @LoadPercentage, @Timestamp, @MonitoringRunId)
RETURNING id;",
				new
				{
					CpuId = cpu.HardwareId,
					cpu.TemperatureInC,
					cpu.LoadPercentage,
					Timestamp = cpu.ObservedAt,
					MonitoringRunId = monitoringRunId,
				},
				transaction);

			// Each key/value pair becomes one row, with the key stored as thread_id. Example: a
			// CPU reporting 8 threads adds 1 cpu_metrics row and 8 cpu_threads_load rows that
			// carry its id.
			foreach (var thread in cpu.ThreadLoadPercentages)
			{
				await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO cpu_threads_load (cpu_metrics_id, thread_id, load_percentage, monitoring_run_id)
VALUES (@CpuMetricsId, @ThreadId, @LoadPercentage, @MonitoringRunId);",
					new
					{
						CpuMetricsId = cpuMetricId,
						ThreadId = thread.Key,
						LoadPercentage = thread.Value,
						MonitoringRunId = monitoringRunId,
					},
					transaction);
			}
		}

		// RAM, GPU, disk and network readings have no child rows, so they use ExecuteAsync and
		// never read back the generated key.
		foreach (var ram in snapshot.Rams)
		{
			await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO ram_metrics (ram_id, load_percentage, used_b, free_b, timestamp, monitoring_run_id)
VALUES (@RamId, @LoadPercentage, @UsedB, @FreeB, @Timestamp, @MonitoringRunId);",
				new
				{
					RamId = ram.HardwareId,
					ram.LoadPercentage,
					ram.UsedB,
					ram.FreeB,
					Timestamp = ram.ObservedAt,
					MonitoringRunId = monitoringRunId,
				},
				transaction);
		}

		foreach (var gpu in snapshot.Gpus)
		{
			await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO gpu_metrics (gpu_id, temperature_in_c, load_percentage, used_b, free_b, data_rx_b, data_tx_b, timestamp, monitoring_run_id)
VALUES (@GpuId, @TemperatureInC, @LoadPercentage, @UsedB, @FreeB, @DataRxB, @DataTxB, @Timestamp, @MonitoringRunId);",
				new
				{
					GpuId = gpu.HardwareId,
					gpu.TemperatureInC,
					gpu.LoadPercentage,
					gpu.UsedB,
					gpu.FreeB,
					gpu.DataRxB,
					gpu.DataTxB,
					Timestamp = gpu.ObservedAt,
					MonitoringRunId = monitoringRunId,
				},
				transaction);
		}

		foreach (var disk in snapshot.Disks)
		{
			await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO disk_metrics (disk_id, read_bps, write_bps, temperature_in_c, timestamp, monitoring_run_id)
VALUES (@DiskId, @ReadBps, @WriteBps, @TemperatureInC, @Timestamp, @MonitoringRunId);",
				new
				{
					DiskId = disk.HardwareId,
					disk.ReadBps,
					disk.WriteBps,
					disk.TemperatureInC,
					Timestamp = disk.ObservedAt,
					MonitoringRunId = monitoringRunId,
				},
				transaction);
		}

		foreach (var network in snapshot.Networks)
		{
			await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO network_metrics (network_id, upload_bps, download_bps, timestamp, monitoring_run_id)
VALUES (@NetworkId, @UploadBps, @DownloadBps, @Timestamp, @MonitoringRunId);",
				new
				{
					NetworkId = network.HardwareId,
					network.UploadBps,
					network.DownloadBps,
					Timestamp = network.ObservedAt,
					MonitoringRunId = monitoringRunId,
				},
				transaction);
		}

		// Commit makes all of this snapshot's readings, across every table, visible together.
		transaction.Commit();
	}
}
