/*
 * Writes timestamped, level-tagged entries through the shared Trace listeners to a daily file for
 * each tool under the common application data folder. InitializeLogger must run first for entries
 * to reach the file. Each public level method passes its entry to Log, which also records the
 * calling class and method.
 */
using System.Diagnostics;
using System.Globalization;

namespace LibCommon;

public class Logger
{
    public static void InitializeLogger(string toolName)
    {
        var dirName = Path.Combine(GetProgramDataFolder(), "AV Daldetor", "Hub", toolName, "logs");
        Directory.CreateDirectory(dirName);
        var date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        // The date is fixed when the logger is initialized, so a long-running process keeps
        // writing to the file named for the day it started.
        var logFilePath = Path.Combine(dirName, $"{toolName}_{date}.log");
        Trace.Listeners.Add(new TextWriterTraceListener(logFilePath));
        Trace.AutoFlush = true;
    }

    public static void LogError(string message)
    {
        Log(message, LogLevel.Error);
    }

    public static void LogError(string message, Exception ex)
    {
        Log(message, LogLevel.Error, ex);
    }

    public static void LogWarning(string message)
    {
        Log(message, LogLevel.Warning);
    }

    public static void LogInfo(string message)
    {
        Log(message, LogLevel.Info);
    }

    public static void LogDebug(string message)
    {
    }

    public static void LogTrace()
    {
        Log(string.Empty, LogLevel.TraceFlag);
    }

    private static void Log(string? message, string type, Exception? ex = null)
    {
        Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {GetCallerInfo()}");
        Trace.Indent();
        // An empty message, as from LogTrace, writes only the header line; the message and
        // exception details are indented under it.
        if (message != string.Empty) Trace.WriteLine(message);
        if (ex != null)
        {
            Trace.WriteLine("Exception: " + ex.Message);
            // The stack trace's continuation lines get extra leading spaces so they stay aligned
            // under the exception text.
            if(ex.StackTrace != null) Trace.WriteLine(" " + ex.StackTrace.Replace(Environment.NewLine, Environment.NewLine + "     "));
            if (ex.InnerException != null) Trace.WriteLine("Inner Exception: " + ex.InnerException.Message);
        }
        Trace.Unindent();
    }

    private static string GetCallerInfo()
    {
        // Frame 0 is this method, 1 is Log, and 2 is the public wrapper such as LogError, so frame
        // 3 is the code that called the logger; calling Log through any other path would shift
        // this.
        var method = new StackTrace().GetFrame(3)?.GetMethod();

        var className = method?.DeclaringType.Name;
        var methodName = method?.Name;

        return $"{className}.{methodName}";
    }

    private static string GetProgramDataFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    }
    
    private static class LogLevel
    {
        public const string Error = "ERROR";
        public const string Warning = "WARNING";
        public const string Info = "INFO";
        public const string Debug = "DEBUG";
        public const string TraceFlag = "TRACE";
    }
}
