/*
 * Keeps one row per detected hardware item in the cpus, ram, gpus, disks and networks tables, and
 * reads those rows back as Grpc.Gen objects. UpsertHardwareAsync walks a collected snapshot inside
 * one transaction. It updates each item by its hardware id, or inserts it when no row matched, and
 * stamps when the item was first and last seen. The Get methods either list a whole table or fetch
 * one row by hardware id, mapping Dapper rows to the outgoing types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using CynoRo.HardwareMonitor.Models.Db.Cpu;
using CynoRo.HardwareMonitor.Models.Db.Gpu;
using CynoRo.HardwareMonitor.Models.Db.Ram;
using CynoRo.HardwareMonitor.Models.Db.Disk;
using CynoRo.HardwareMonitor.Models.Db.Network;
using CynoRo.HardwareMonitor.Models.Snapshots;
using CynoRo.HardwareMonitor.Grpc.Gen;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

public class PrimaryHardwareRepository
{
	private PrimaryDbContext _dbContext;

	public PrimaryHardwareRepository(PrimaryDbContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async Task UpsertHardwareAsync(CollectedSnapshot snapshot)
	{
		_dbContext.EnsureReady();

		// Every statement below passes this transaction, which Microsoft.Data.Sqlite requires
		// while one is pending on the connection. If any statement throws, Commit is never reached
		// and disposing the transaction rolls back the whole snapshot.
		using var transaction = await _dbContext.Connection.BeginTransactionAsync();

		foreach (var cpu in snapshot.Cpus)
		{
			// The update runs first and the insert only when no row matched. first_seen_at is
			// written only by the insert, while last_seen_at moves forward on every sighting.
			// Example: a CPU seen at T1 and again at T2 ends with first_seen_at T1 and
			// last_seen_at T2.
			var updated = await _dbContext.Connection.ExecuteAsync(@"
UPDATE cpus SET
  cpu_name = @CpuName,
  thread_count = @ThreadCount,
  last_seen_at = @ObservedAt
WHERE cpu_id = @CpuId;",
				new { CpuId = cpu.HardwareId, CpuName = cpu.Name, cpu.ThreadCount, ObservedAt = cpu.ObservedAt },
				transaction);

			// If a snapshot lists the same id twice, the second pass finds the row the first
			// inserted within this transaction and updates it, so the later values win.
			if (updated == 0)
			{
				await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO cpus (cpu_id, cpu_name, thread_count, first_seen_at, last_seen_at)
VALUES (@CpuId, @CpuName, @ThreadCount, @ObservedAt, @ObservedAt);",
					new { CpuId = cpu.HardwareId, CpuName = cpu.Name, cpu.ThreadCount, ObservedAt = cpu.ObservedAt },
					transaction);
			}
		}

		foreach (var ram in snapshot.Rams)
		{
			var updated = await _dbContext.Connection.ExecuteAsync(@"
UPDATE ram SET
  ram_name = @RamName,
  memory_total_b = @MemoryTotalB,
  last_seen_at = @ObservedAt
WHERE ram_id = @RamId;",
				new { RamId = ram.HardwareId, RamName = ram.Name, ram.MemoryTotalB, ObservedAt = ram.ObservedAt },
				transaction);

			if (updated == 0)
			{
				await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO ram (ram_id, ram_name, memory_total_b, first_seen_at, last_seen_at)
VALUES (@RamId, @RamName, @MemoryTotalB, @ObservedAt, @ObservedAt);",
					new { RamId = ram.HardwareId, RamName = ram.Name, ram.MemoryTotalB, ObservedAt = ram.ObservedAt },
					transaction);
			}
		}

		foreach (var gpu in snapshot.Gpus)
		{
			var updated = await _dbContext.Connection.ExecuteAsync(@"
UPDATE gpus SET
  gpu_name = @GpuName,
  gpu_brand = @GpuBrand,
  memory_total_b = @MemoryTotalB,
  last_seen_at = @ObservedAt
WHERE gpu_id = @GpuId;",
				new { GpuId = gpu.HardwareId, GpuName = gpu.Name, GpuBrand = gpu.Brand, gpu.MemoryTotalB, ObservedAt = gpu.ObservedAt },
				transaction);

			if (updated == 0)
			{
				await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO gpus (gpu_id, gpu_name, gpu_brand, memory_total_b, first_seen_at, last_seen_at)
VALUES (@GpuId, @GpuName, @GpuBrand, @MemoryTotalB, @ObservedAt, @ObservedAt);",
					new { GpuId = gpu.HardwareId, GpuName = gpu.Name, GpuBrand = gpu.Brand, gpu.MemoryTotalB, ObservedAt = gpu.ObservedAt },
					transaction);
			}
		}

		foreach (var disk in snapshot.Disks)
		{
			// serial_number is overwritten on every sighting with whatever the snapshot carries,
			// including an empty or null value.
			var updated = await _dbContext.Connection.ExecuteAsync(@"
UPDATE disks SET
  disk_name = @DiskName,
  serial_number = @SerialNumber,
  last_seen_at = @ObservedAt
WHERE disk_id = @DiskId;",
				new { DiskId = disk.HardwareId, DiskName = disk.Name, SerialNumber = disk.SerialNumber, ObservedAt = disk.ObservedAt },
				transaction);

			if (updated == 0)
			{
				await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO disks (disk_id, disk_name, serial_number, first_seen_at, last_seen_at)
VALUES (@DiskId, @DiskName, @SerialNumber, @ObservedAt, @ObservedAt);",
					new { DiskId = disk.HardwareId, DiskName = disk.Name, SerialNumber = disk.SerialNumber, ObservedAt = disk.ObservedAt },
					transaction);
			}
		}

		foreach (var network in snapshot.Networks)
		{
			var updated = await _dbContext.Connection.ExecuteAsync(@"
UPDATE networks SET
  network_name = @NetworkName,
  last_seen_at = @ObservedAt
WHERE network_id = @NetworkId;",
				new { NetworkId = network.HardwareId, NetworkName = network.Name, ObservedAt = network.ObservedAt },
				transaction);

			if (updated == 0)
			{
				await _dbContext.Connection.ExecuteAsync(@"
INSERT INTO networks (network_id, network_name, first_seen_at, last_seen_at)
VALUES (@NetworkId, @NetworkName, @ObservedAt, @ObservedAt);",
					new { NetworkId = network.HardwareId, NetworkName = network.Name, ObservedAt = network.ObservedAt },
					transaction);
			}
		}

		// Commit runs after all five tables have been written, so they change together.
		transaction.Commit();
	}

	/// <summary>
	/// The aliases match the DbCpu property names because Dapper maps columns by name. The selected
	/// id is loaded but not copied into the returned objects.
	/// </summary>
	public async Task<IEnumerable<Cpu>> GetCpuListAsync()
	{
		_dbContext.EnsureReady();

		var cpus = await _dbContext.Connection.QueryAsync<DbCpu>(@"SELECT c.id as ""Id"", c.cpu_id as ""CpuId"", c.cpu_name as ""CpuName"", c.thread_count as ""ThreadCount"" FROM cpus c");
		// Dapper buffers rows by default, so this projection runs over rows already in memory, and
		// it runs again on each enumeration of the result.
		return cpus.Select(c => new Grpc.Gen.Cpu
		{
			CpuId = c.CpuId,
			CpuName = c.CpuName,
			ThreadCount = c.ThreadCount
		});
	}

	public async Task<Cpu?> GetCpuByIdAsync(string cpuId)
	{
		_dbContext.EnsureReady();

		// QuerySingleOrDefaultAsync gives null when no row matches and throws when more than one
		// does, so an unknown id returns null rather than failing.
		var cpu = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbCpu>(@"SELECT c.id as ""Id"", c.cpu_id as ""CpuId"", c.cpu_name as ""CpuName"", c.thread_count as ""ThreadCount"" FROM cpus c WHERE c.cpu_id = @CpuId",
			new { CpuId = cpuId });

		return cpu == null ? null : new Grpc.Gen.Cpu
		{
			CpuId = cpu.CpuId,
			CpuName = cpu.CpuName,
			ThreadCount = cpu.ThreadCount
		};
	}

	public async Task<IEnumerable<Ram>> GetRamListAsync()
	{
		_dbContext.EnsureReady();

		var rams = await _dbContext.Connection.QueryAsync<DbRam>(@"SELECT r.id as ""Id"", r.ram_id as ""RamId"", r.ram_name as ""RamName"", r.memory_total_b as ""MemoryTotalB"" FROM ram r");
		return rams.Select(r => new Grpc.Gen.Ram
		{
			RamId = r.RamId,
			RamName = r.RamName,
			MemoryTotalB = r.MemoryTotalB
		});
	}

	public async Task<Ram?> GetRamByIdAsync(string ramId)
	{
		_dbContext.EnsureReady();

		// This uses the same lookup rules as GetCpuByIdAsync, keyed by ram_id.
		var ram = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbRam>(@"SELECT r.id as ""Id"", r.ram_id as ""RamId"", r.ram_name as ""RamName"", r.memory_total_b as ""MemoryTotalB"" FROM ram r WHERE r.ram_id = @RamId",
			new { RamId = ramId });

		return ram == null ? null : new Grpc.Gen.Ram
		{
			RamId = ram.RamId,
			RamName = ram.RamName,
			MemoryTotalB = ram.MemoryTotalB
		};
	}

	public async Task<IEnumerable<Gpu>> GetGpuListAsync()
	{
		_dbContext.EnsureReady();

		var gpus = await _dbContext.Connection.QueryAsync<DbGpu>(@"SELECT g.id as ""Id"", g.gpu_id as ""GpuId"", g.gpu_name as ""GpuName"", g.gpu_brand as ""GpuBrand"", g.memory_total_b as ""MemoryTotalB"" FROM gpus g");
		return gpus.Select(g => new Grpc.Gen.Gpu
		{
			GpuId = g.GpuId,
			GpuName = g.GpuName,
			GpuBrand = g.GpuBrand,
			MemoryTotalB = g.MemoryTotalB
		});
	}

	public async Task<Gpu?> GetGpuByIdAsync(string gpuId)
	{
		_dbContext.EnsureReady();

		// gpu_brand holds the value the upsert writes from Brand, and it comes back here as
		// GpuBrand.
		var gpu = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbGpu>(@"SELECT g.id as ""Id"", g.gpu_id as ""GpuId"", g.gpu_name as ""GpuName"", g.gpu_brand as ""GpuBrand"", g.memory_total_b as ""MemoryTotalB"" FROM gpus g WHERE g.gpu_id = @GpuId",
			new { GpuId = gpuId });

		return gpu == null ? null : new Grpc.Gen.Gpu
		{
			GpuId = gpu.GpuId,
			GpuName = gpu.GpuName,
			GpuBrand = gpu.GpuBrand,
			MemoryTotalB = gpu.MemoryTotalB
		};
	}

	public async Task<IEnumerable<Disk>> GetDiskListAsync()
	{
		_dbContext.EnsureReady();

		// COALESCE turns a NULL serial_number into an empty string, so SerialNumber is never null.
		// This covers rows that existed before the column was added and rows stored with a null
		// serial.
		var disks = await _dbContext.Connection.QueryAsync<DbDisk>(@"SELECT d.id as ""Id"", d.disk_id as ""DiskId"", d.disk_name as ""DiskName"", COALESCE(d.serial_number, '') as ""SerialNumber"" FROM disks d");
		return disks.Select(d => new Grpc.Gen.Disk
		{
			DiskId = d.DiskId,
			DiskName = d.DiskName,
			SerialNumber = d.SerialNumber
		});
	}

	public async Task<Disk?> GetDiskByIdAsync(string diskId)
	{
		_dbContext.EnsureReady();

		// This applies the same NULL-to-empty serial mapping as the list query, so single and list
		// lookups agree.
		var disk = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbDisk>(@"SELECT d.id as ""Id"", d.disk_id as ""DiskId"", d.disk_name as ""DiskName"", COALESCE(d.serial_number, '') as ""SerialNumber"" FROM disks d WHERE d.disk_id = @DiskId",
			new { DiskId = diskId });

		return disk == null ? null : new Grpc.Gen.Disk
		{
			DiskId = disk.DiskId,
			DiskName = disk.DiskName,
			SerialNumber = disk.SerialNumber
		};
	}

	public async Task<IEnumerable<Network>> GetNetworkListAsync()
	{
		_dbContext.EnsureReady();

		var networks = await _dbContext.Connection.QueryAsync<DbNetwork>(@"SELECT n.id as ""Id"", n.network_id as ""NetworkId"", n.network_name as ""NetworkName"" FROM networks n");
		return networks.Select(n => new Grpc.Gen.Network
		{
			NetworkId = n.NetworkId,
			NetworkName = n.NetworkName
		});
	}

	public async Task<Network?> GetNetworkByIdAsync(string networkId)
	{
		_dbContext.EnsureReady();

		var network = await _dbContext.Connection.QuerySingleOrDefaultAsync<DbNetwork>(@"SELECT n.id as ""Id"", n.network_id as ""NetworkId"", n.network_name as ""NetworkName"" FROM networks n WHERE n.network_id = @NetworkId",
			new { NetworkId = networkId });

		return network == null ? null : new Grpc.Gen.Network
		{
			NetworkId = network.NetworkId,
			NetworkName = network.NetworkName
		};
	}
}
