// Stand-in for an InfluxDB 2 server (none on this machine): the write API the InfluxDB.Client uses
// (POST /api/v2/write with a token, org, bucket and precision, line protocol, gzip or plain) checked
// against the "Influx" settings; accepted points are appended to the points file with nanosecond
// timestamps, and GET /points serves that file back so a run can show what was written.
using System.IO.Compression;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var settings = app.Configuration.GetSection("Influx");
var pointsFile = Path.GetFullPath(settings["PointsFile"] ?? "data/points.lp", app.Environment.ContentRootPath);
var fileLock = new object();
var nanosPerUnit = new Dictionary<string, long> { ["ns"] = 1, ["us"] = 1_000, ["ms"] = 1_000_000, ["s"] = 1_000_000_000 };

app.MapPost("/api/v2/write", async (HttpRequest request, string? org, string? bucket, string? precision) =>
{
    if (request.Headers.Authorization.ToString() != $"Token {settings["Token"]}")
        return Error(StatusCodes.Status401Unauthorized, "unauthorized", "unauthorized access");
    if (org != settings["Organization"])
        return Error(StatusCodes.Status404NotFound, "not found", $"organization name \"{org}\" not found");
    if (bucket != settings["Bucket"])
        return Error(StatusCodes.Status404NotFound, "not found", $"bucket \"{bucket}\" not found");
    if (!nanosPerUnit.TryGetValue(precision ?? "ns", out var nanos))
        return Error(StatusCodes.Status400BadRequest, "invalid", $"invalid precision \"{precision}\"");

    var body = request.Headers.ContentEncoding.ToString() == "gzip"
        ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body;
    var text = await new StreamReader(body).ReadToEndAsync();

    var points = new List<string>();
    foreach (var line in text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0 && !l.StartsWith('#')))
    {
        var parts = SplitLine(line);
        long time = 0;
        if (parts.Count is < 2 or > 3 || parts[0].Length == 0 || parts[0].StartsWith(',') || !parts[1].Contains('=')
            || (parts.Count == 3 && !long.TryParse(parts[2], out time)))
            return Error(StatusCodes.Status400BadRequest, "invalid", $"unable to parse '{line}'");
        // A point without a timestamp takes the server's time, as InfluxDB does.
        var ns = parts.Count == 3 ? time * nanos : (DateTimeOffset.UtcNow - DateTimeOffset.UnixEpoch).Ticks * 100;
        points.Add($"{parts[0]} {parts[1]} {ns}");
    }

    lock (fileLock)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(pointsFile)!);
        File.AppendAllLines(pointsFile, points);
    }
    app.Logger.LogInformation("Wrote {Count} points to bucket {Bucket}", points.Count, bucket);
    return Results.NoContent();
});

app.MapGet("/points", () =>
{
    lock (fileLock)
        return Results.Text(File.Exists(pointsFile) ? File.ReadAllText(pointsFile) : "", "text/plain");
});

app.Run();

// InfluxDB answers errors with a JSON body of code and message, which the client shows.
static IResult Error(int status, string code, string message) => Results.Json(new { code, message }, statusCode: status);

// Splits a line-protocol line at its unescaped spaces outside quoted field values:
// measurement[,tags] fields [timestamp].
static List<string> SplitLine(string line)
{
    var parts = new List<string>();
    int start = 0;
    bool quoted = false;
    for (int i = 0; i < line.Length; i++)
    {
        if (line[i] == '\\') i++;
        else if (line[i] == '"' && parts.Count == 1) quoted = !quoted;
        else if (line[i] == ' ' && !quoted)
        {
            parts.Add(line[start..i]);
            start = i + 1;
        }
    }
    parts.Add(line[start..]);
    return parts;
}
