/*
 * Runs a command-line tool from a fixed folder under Program Files with no window and returns all
 * of its standard output once it exits; the raw variant only adds a prefix to its hex argument
 * string.
 */
using System.Diagnostics;

namespace LibCommon;

public abstract class Ipmiutil
{
    public static Task<string> ExecuteRawAsync(string hexValueStr)
    {
        return ExecuteAsync("cmd -q " + hexValueStr);
    }

    public static async Task<string> ExecuteAsync(string args)
    {
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        const string toolsFolder = "tools";
        const string exeFile = "ipmiutil.exe";
        var exePath = Path.Combine(programFiles, "AV Daldetor", "CynoRo", toolsFolder, "ipmiutil", exeFile);
        // Fails before any process starts when the executable is not at that path.
        if (!File.Exists(exePath)) throw new Exception("ipmiutil.exe not found");
        
        using var process = new Process();
        process.StartInfo = new ProcessStartInfo
        {
            RedirectStandardOutput = true,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = exePath,
            Arguments = args,
        };
        process.Start();
        
        // Output is read while the process is still running, so a full output pipe cannot block
        // the child.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        return await outputTask;
    }
}
