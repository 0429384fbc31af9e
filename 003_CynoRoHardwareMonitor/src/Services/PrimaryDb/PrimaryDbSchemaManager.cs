/*
 * Brings the primary SQLite database up to the schema the repositories use, once per process.
 * EnsureInitialized runs the shared metrics schema setup, adds lifecycle and serial columns to
 * hardware tables that lack them, sets the connection's page cache and creates monitoring_runs. A
 * static semaphore and flag make concurrent callers share one run of this work.
 */
using System;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using CynoRo.HardwareMonitor.Services.MetricsTargets;
using Dapper;
using System.Threading;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;
public class PrimaryDbSchemaManager
{
	private ILogger<PrimaryDbSchemaManager> _logger;
	/// <summary>
	/// Both fields are static, so one lock and one flag cover every instance and every connection
	/// in the process. After the first success, a call with any other connection returns without
	/// touching that connection's schema.
	/// </summary>
	private static readonly SemaphoreSlim InitializationSemaphore = new(1, 1);
	private static bool _initialized = false;

	public PrimaryDbSchemaManager(ILogger<PrimaryDbSchemaManager> logger)
	{
		_logger = logger;
	}

	public void EnsureInitialized(SqliteConnection connection)
	{
		// This check skips the lock on the fast path. The second check after Wait catches a caller
		// that queued while another thread finished the work.
		if (_initialized) return;
		
		InitializationSemaphore.Wait();
		try
		{
			if (_initialized) return;
			
			SqliteSchemaDefinition.EnsureMetricsSchema(connection);
			EnsureHardwareLifecycleColumns(connection);
			
			// SQLite reads a negative cache_size as a size in KiB rather than a page count, so
			// this is about 2 MiB. It applies only to this connection.
			connection.Execute("""
			PRAGMA cache_size = -2048;
			""");

			connection.Execute("""
			CREATE TABLE IF NOT EXISTS monitoring_runs (
			  id INTEGER NOT NULL PRIMARY KEY autoincrement,
			  run_id TEXT NOT NULL UNIQUE,
			  start_time TIMESTAMP NOT NULL,
			  end_time TIMESTAMP
			);
			""");

			// The flag is set only after every step succeeded. An exception leaves it false so the
			// next call retries, and finally still releases the lock.
			_initialized = true;
			_logger.LogInformation("Primary DB schema initialized");
		}
		finally
		{
			InitializationSemaphore.Release();
		}
	}

	private static void EnsureHardwareLifecycleColumns(SqliteConnection connection)
	{
		EnsureColumnExists(connection, "cpus", "first_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "cpus", "last_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "gpus", "first_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "gpus", "last_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "ram", "first_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "ram", "last_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "disks", "first_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "disks", "last_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "disks", "serial_number", "TEXT");
		EnsureColumnExists(connection, "networks", "first_seen_at", "TIMESTAMP");
		EnsureColumnExists(connection, "networks", "last_seen_at", "TIMESTAMP");
	}

	private static void EnsureColumnExists(SqliteConnection connection, string tableName, string columnName, string columnType)
	{
		var columns = connection.Query<string>(
			"SELECT name FROM pragma_table_info(@TableName);", new { TableName = tableName }).ToList();
		
		// SQLite treats column names case-insensitively, so the check does too, and an existing
		// column under any casing is left alone.
		if (columns.Contains(columnName, StringComparer.OrdinalIgnoreCase))
			return;

		// An added column is nullable with no default, so existing rows read NULL there until they
		// are next written.
		connection.Execute($"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnType};");
	}
}
