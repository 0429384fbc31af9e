using Microsoft.Win32;

namespace Overlay;

/// <summary>
/// Product and Windows version texts for the overlay, read from the registry. A value that is not
/// there gives null, and the overlay skips its line.
/// </summary>
public static class Brasarix
{
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string WindowsVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

    /// <summary>
    /// The DisplayVersion of the installed BRASARIX product, as Windows lists it under installed
    /// programs (64-bit view first, then 32-bit).
    /// </summary>
    public static string? GetDefaultVersion()
    {
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            using var uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(UninstallKey);
            foreach (var name in uninstall?.GetSubKeyNames() ?? [])
            {
                using var product = uninstall!.OpenSubKey(name);
                if (product?.GetValue("DisplayName") is string displayName
                    && displayName.StartsWith("BRASARIX", StringComparison.OrdinalIgnoreCase)
                    && product.GetValue("DisplayVersion") is string version)
                {
                    return version;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The Windows edition, release and build (e.g. "Windows 11 Pro 24H2 (build 26100)"), and the
    /// PXi version, which Windows holds nowhere, so it is null.
    /// </summary>
    public static (string? Os, string? Pxi) GetWindowsVersionInfo()
    {
        using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(WindowsVersionKey);
        if (key is null)
        {
            return (null, null);
        }

        string? os = null;
        if (key.GetValue("ProductName") is string productName)
        {
            var build = key.GetValue("CurrentBuild") as string;
            // Windows 11 still names itself "Windows 10" here; its builds start at 22000.
            if (int.TryParse(build, out var buildNumber) && buildNumber >= 22000)
            {
                productName = productName.Replace("Windows 10", "Windows 11");
            }

            var release = key.GetValue("DisplayVersion") as string;
            os = release is null ? productName : $"{productName} {release}";
            if (build is not null)
            {
                os += $" (build {build})";
            }
        }

        return (os, null);
    }
}
