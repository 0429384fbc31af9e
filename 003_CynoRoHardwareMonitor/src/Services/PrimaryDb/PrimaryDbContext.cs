/*
 * Wraps the primary database's SQLite connection, opening it on demand and having the schema
 * manager initialize it before use; disposing the context disposes the connection.
 */
using Microsoft.Data.Sqlite;
using System.Data;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

public class PrimaryDbContext : IDisposable
{
    private readonly PrimaryDbSchemaManager schemaManager;

    public PrimaryDbContext(SqliteConnection connection, PrimaryDbSchemaManager schemaManager)
    {
        this.schemaManager = schemaManager;
        Connection = connection;
    }

    public SqliteConnection Connection { get; }

    public void EnsureReady()
    {
        if (Connection.State != ConnectionState.Open)
        {
            Connection.Open();
        }

        // Runs on every call, also when the connection was already open.
        schemaManager.EnsureInitialized(Connection);
    }

    public void Dispose()
    {
        Connection.Dispose();
    }
}
