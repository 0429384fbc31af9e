/*
 * Ties this process's lifetime to a manager process named by the --manager-pid argument: it exits
 * at once if that process is already gone, and otherwise exits when that process does.
 */
using System.Diagnostics;

namespace LibCommon;

public abstract class ParentAttacher
{
    public static void CloseWithParent()
    {
        var args = Environment.GetCommandLineArgs();
        var pIdIndex = Array.IndexOf(args, "--manager-pid");
        // A missing flag, a missing value or a non-numeric value leaves the process unattached.
        if (pIdIndex == -1) return;
        if (args.Length <= pIdIndex + 1) return;
        if (!int.TryParse(args[pIdIndex + 1], out var pId)) return;
        Process process;
        try
        {
            process = Process.GetProcessById(pId);
        }
        catch (ArgumentException)
        {
            // The manager has already exited.
            Environment.Exit(0);
            return;
        }

        process.EnableRaisingEvents = true;
        process.Exited += (_, _) => Environment.Exit(0);
    }
}
