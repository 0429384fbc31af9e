/*
 * Reads and writes rows of the monitoring_runs table with Dapper, using the connection held by the
 * shared PrimaryDbContext. Each method calls EnsureReady before it runs its one SQL statement. The
 * quoted column aliases match the property names of DbHardwareMonitoringRun, so Dapper maps each
 * row onto it. Insert and update use RETURNING to get the stored row back in the same statement.
 * The update builds its SET list only from the fields the request actually carries.
 */
using Dapper;
using CynoRo.HardwareMonitor.Grpc.Gen;
using CynoRo.HardwareMonitor.Models.Db;

namespace CynoRo.HardwareMonitor.Services.PrimaryDb;

public class MonitoringRunRepository
{
    private readonly PrimaryDbContext _dbContext;

    public MonitoringRunRepository(PrimaryDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Runs are returned newest first by start_time, so callers get the latest run at the head of
    /// the sequence.
    /// </summary>
    public async Task<IEnumerable<DbHardwareMonitoringRun>> GetAllMonitoringRunsAsync()
    {
        _dbContext.EnsureReady();
        var sql = """
                  SELECT mr.id as "Id", mr.run_id as "RunId", mr.start_time as "StartTime", mr.end_time as "EndTime"
                  FROM monitoring_runs mr
                  ORDER BY mr.start_time DESC
                  """;
        return await _dbContext.Connection.QueryAsync<DbHardwareMonitoringRun>(
            sql);
    }

    /// <summary>
    /// The current run is the newest one whose end_time is unset or still in the future, compared
    /// against SQLite's datetime('subsec'), which is the current UTC time with fractional seconds;
    /// LIMIT 1 stops QuerySingleOrDefaultAsync from throwing when several runs qualify, and null
    /// comes back when none do.
    /// </summary>
    public async Task<DbHardwareMonitoringRun?> GetCurrentMonitoringRunAsync()
    {
        _dbContext.EnsureReady();
        var sql = """
                  SELECT mr.id as "Id", mr.run_id as "RunId", mr.start_time as "StartTime", mr.end_time as "EndTime"
                  FROM monitoring_runs mr
                  WHERE mr.end_time IS NULL OR mr.end_time > datetime('subsec')
                  ORDER BY mr.start_time DESC
                  LIMIT 1
                  """;

        return await _dbContext.Connection.QuerySingleOrDefaultAsync<DbHardwareMonitoringRun>(sql);
    }

    public async Task<DbHardwareMonitoringRun> AddHardwareMonitoringRunAsync(HardwareMonitoringRun run)
    {
        _dbContext.EnsureReady();
        var sql = """
                  INSERT INTO monitoring_runs (run_id, start_time, end_time)
                  VALUES (@RunId, @StartTime, @EndTime)
                  RETURNING id as "Id", run_id as "RunId", start_time as "StartTime", end_time as "EndTime";
                  """;

        // A missing EndTime is passed as null and stored as NULL, which makes the new run count as
        // current in GetCurrentMonitoringRunAsync.
        return await _dbContext.Connection.QuerySingleAsync<DbHardwareMonitoringRun>(sql, new
        {
            run.RunId,
            StartTime = run.StartTime.ToDateTime(),
            EndTime = run.EndTime?.ToDateTime()
        });
    }

    public async Task<DbHardwareMonitoringRun> UpdateHardwareMonitoringRunAsync(UpdateHardwareMonitoringRun run)
    {
        _dbContext.EnsureReady();
        var setClauses = new List<string>();
        var parameters = new DynamicParameters();
        // RunId is always bound because the WHERE clause selects the row by it, even when only the
        // times change.
        parameters.Add("RunId", run.RunId);

        if (run.StartTime.HasValue)
        {
            setClauses.Add("start_time = @StartTime");
            parameters.Add("StartTime", run.StartTime.Value);
        }

        // ClearEndTime with no EndTime binds null, so end_time is set to NULL and the run is
        // reopened as current.
        if (run.EndTime.HasValue || run.ClearEndTime)
        {
            setClauses.Add("end_time = @EndTime");
            parameters.Add("EndTime", run.EndTime);
        }

        // An update with neither time set nor the end time cleared is rejected before any SQL is built.
        if (setClauses.Count == 0)
        {
            throw new ArgumentException("No fields to update.");
        }

        // Only fixed column fragments go into the SQL text, while the values stay parameters;
        // QuerySingleAsync throws if no row has this run_id.
        var sql = $"""
                   UPDATE monitoring_runs
                   SET {string.Join(", ", setClauses)}
                   WHERE run_id = @RunId
                   RETURNING id as "Id", run_id as "RunId", start_time as "StartTime", end_time as "EndTime";
                   """;

        return await _dbContext.Connection.QuerySingleAsync<DbHardwareMonitoringRun>(sql, parameters);
    }
}
