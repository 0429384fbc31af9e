/*
 * Creates the SQLite tables and indexes that the SQLite metrics target writes into, and leaves
 * existing ones untouched. Each hardware kind gets a registry table, keyed by a unique text device
 * id with first and last seen times, and a metrics table of timestamped readings that refers back
 * to it by that id. CPU readings also have a per-thread load table that points at the metrics
 * row's integer id. The single method opens the connection if needed, switches the journal to
 * write-ahead logging and runs the whole script, which can run again because every statement uses
 * IF NOT EXISTS.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CynoRo.HardwareMonitor.Services.MetricsTargets;

internal static class SqliteSchemaDefinition
{
    /// <summary>
    /// Returns with the connection open, so a caller that writes afterwards finds it ready.
    /// </summary>
    public static void EnsureMetricsSchema(SqliteConnection connection)
    {
        // Opens only when it is not already open, so a connection the caller opened is reused as
        // it is.
        if (connection.State != ConnectionState.Open)
            connection.Open();
        // WAL mode is stored in the database file and lets readers keep reading while a write
        // transaction commits; it is set before any table is created.
        connection.Execute("PRAGMA journal_mode=WAL;");

        // Foreign keys point at the text ids, which is why those columns are UNIQUE in the
        // registry tables. The thread table instead links to cpu_metrics.id, since thread rows
        // belong to one reading, not to a device. Total memory sits on the ram and gpus registry
        // rows, not on their metrics rows. serial_number defaults to an empty string, so inserts
        // that omit it still satisfy NOT NULL. monitoring_run_id is the only nullable column in
        // the metrics and thread tables. Indexes on (device id, timestamp DESC) serve
        // latest-per-device lookups, and the timestamp-only indexes serve time-range scans across
        // all devices.
        const string sql = """
                           CREATE TABLE IF NOT EXISTS cpus (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               cpu_id TEXT UNIQUE NOT NULL,
                               cpu_name TEXT NOT NULL,
                               thread_count INTEGER NOT NULL,
                               first_seen_at TIMESTAMP NOT NULL,
                               last_seen_at TIMESTAMP NOT NULL
                           );

                           CREATE TABLE IF NOT EXISTS cpu_metrics (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               cpu_id TEXT NOT NULL,
                               temperature_in_c DOUBLE NOT NULL,
                               load_percentage DOUBLE NOT NULL,
                               timestamp TIMESTAMP NOT NULL,
                               monitoring_run_id TEXT,
                               FOREIGN KEY (cpu_id) REFERENCES cpus(cpu_id)
                           );

                           CREATE TABLE IF NOT EXISTS cpu_threads_load (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               cpu_metrics_id INTEGER NOT NULL,
                               thread_id TEXT NOT NULL,
                               load_percentage DOUBLE NOT NULL,
                               monitoring_run_id TEXT,
                               FOREIGN KEY (cpu_metrics_id) REFERENCES cpu_metrics(id)
                           );
                           
                           CREATE TABLE IF NOT EXISTS ram (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               ram_id TEXT UNIQUE NOT NULL,
                               ram_name TEXT NOT NULL,
                               memory_total_b DOUBLE NOT NULL,
                               first_seen_at TIMESTAMP NOT NULL,
                               last_seen_at TIMESTAMP NOT NULL
                           );

                           CREATE TABLE IF NOT EXISTS ram_metrics (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               ram_id TEXT NOT NULL,
                               load_percentage DOUBLE NOT NULL,
                               used_b DOUBLE NOT NULL,
                               free_b DOUBLE NOT NULL,
                               timestamp TIMESTAMP NOT NULL,
                               monitoring_run_id TEXT,
                               FOREIGN KEY (ram_id) REFERENCES ram(ram_id)
                           );
                           
                           CREATE TABLE IF NOT EXISTS gpus (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               gpu_id TEXT UNIQUE NOT NULL,
                               gpu_name TEXT NOT NULL,
                               gpu_brand TEXT NOT NULL,
                               memory_total_b DOUBLE NOT NULL,
                               first_seen_at TIMESTAMP NOT NULL,
                               last_seen_at TIMESTAMP NOT NULL
                           );

                           CREATE TABLE IF NOT EXISTS gpu_metrics (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               gpu_id TEXT NOT NULL,
                               temperature_in_c DOUBLE NOT NULL,
                               load_percentage DOUBLE NOT NULL,
                               used_b DOUBLE NOT NULL,
                               free_b DOUBLE NOT NULL,
                               data_rx_b DOUBLE NOT NULL,
                               data_tx_b DOUBLE NOT NULL,
                               timestamp TIMESTAMP NOT NULL,
                               monitoring_run_id TEXT,
                               FOREIGN KEY (gpu_id) REFERENCES gpus(gpu_id)
                           );
                           
                           CREATE TABLE IF NOT EXISTS disks (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               disk_id TEXT UNIQUE NOT NULL,
                               disk_name TEXT NOT NULL,
                               serial_number TEXT NOT NULL DEFAULT '',
                               first_seen_at TIMESTAMP NOT NULL,
                               last_seen_at TIMESTAMP NOT NULL
                           );

                           CREATE TABLE IF NOT EXISTS disk_metrics (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               disk_id TEXT NOT NULL,
                               read_bps DOUBLE NOT NULL,
                               write_bps DOUBLE NOT NULL,
                               temperature_in_c DOUBLE NOT NULL,
                               timestamp TIMESTAMP NOT NULL,
                               monitoring_run_id TEXT,
                               FOREIGN KEY (disk_id) REFERENCES disks(disk_id)
                           );
                           
                           CREATE TABLE IF NOT EXISTS networks (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               network_id TEXT UNIQUE NOT NULL,
                               network_name TEXT NOT NULL,
                               first_seen_at TIMESTAMP NOT NULL,
                               last_seen_at TIMESTAMP NOT NULL
                           );

                           CREATE TABLE IF NOT EXISTS network_metrics (
                               id INTEGER PRIMARY KEY AUTOINCREMENT,
                               network_id TEXT NOT NULL,
                               upload_bps DOUBLE NOT NULL,
                               download_bps DOUBLE NOT NULL,
                               timestamp TIMESTAMP NOT NULL,
                               monitoring_run_id TEXT,
                               FOREIGN KEY (network_id) REFERENCES networks(network_id)
                           );

                           CREATE INDEX IF NOT EXISTS idx_cpu_metrics_timestamp ON cpu_metrics(timestamp);
                           CREATE INDEX IF NOT EXISTS idx_cpu_metrics_cpu_id_timestamp ON cpu_metrics(cpu_id, timestamp DESC);
                           CREATE INDEX IF NOT EXISTS idx_cpu_threads_load_cpu_metrics_id ON cpu_threads_load(cpu_metrics_id);
                           CREATE INDEX IF NOT EXISTS idx_ram_metrics_timestamp ON ram_metrics(timestamp);
                           CREATE INDEX IF NOT EXISTS idx_ram_metrics_ram_id_timestamp ON ram_metrics(ram_id, timestamp DESC);
                           CREATE INDEX IF NOT EXISTS idx_gpu_metrics_timestamp ON gpu_metrics(timestamp);
                           CREATE INDEX IF NOT EXISTS idx_gpu_metrics_gpu_id_timestamp ON gpu_metrics(gpu_id, timestamp DESC);
                           CREATE INDEX IF NOT EXISTS idx_disk_metrics_timestamp ON disk_metrics(timestamp);
                           CREATE INDEX IF NOT EXISTS idx_disk_metrics_disk_id_timestamp ON disk_metrics(disk_id, timestamp DESC);
                           CREATE INDEX IF NOT EXISTS idx_network_metrics_timestamp ON network_metrics(timestamp);
                           CREATE INDEX IF NOT EXISTS idx_network_metrics_network_id_timestamp ON network_metrics(network_id, timestamp DESC);
                           """;

        // The multi-statement script runs in a single Execute call without an explicit
        // transaction, so each statement commits on its own. A failure partway keeps the objects
        // created before it, and a rerun creates the rest.
        connection.Execute(sql);
    }
}
