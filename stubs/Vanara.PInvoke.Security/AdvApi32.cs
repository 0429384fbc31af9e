// Stand-in for the Vanara.PInvoke.Security package, which NuGet does not serve here: only the
// AdvApi32 members NvidiaAgentLauncher calls, declared as real P/Invokes into advapi32.dll.
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Vanara.PInvoke;

public static class AdvApi32
{
    private const string Lib = "advapi32.dll";

    [Flags]
    public enum TokenAccess : uint
    {
        TOKEN_ASSIGN_PRIMARY = 0x0001,
        TOKEN_DUPLICATE = 0x0002,
        TOKEN_IMPERSONATE = 0x0004,
        TOKEN_QUERY = 0x0008,
        TOKEN_QUERY_SOURCE = 0x0010,
        TOKEN_ADJUST_PRIVILEGES = 0x0020,
        TOKEN_ADJUST_GROUPS = 0x0040,
        TOKEN_ADJUST_DEFAULT = 0x0080,
        TOKEN_ADJUST_SESSIONID = 0x0100,
        TOKEN_ALL_ACCESS = 0x000F0000 | 0x01FF,
    }

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation,
    }

    public enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation = 2,
    }

    public enum TOKEN_INFORMATION_CLASS
    {
        TokenUser = 1,
        TokenGroups,
        TokenPrivileges,
        TokenOwner,
        TokenPrimaryGroup,
        TokenDefaultDacl,
        TokenSource,
        TokenType,
        TokenImpersonationLevel,
        TokenStatistics,
        TokenRestrictedSids,
        TokenSessionId,
    }

    /// <summary>An access token handle, closed with CloseHandle when disposed.</summary>
    public sealed class SafeHTOKEN() : SafeHandleZeroOrMinusOneIsInvalid(true)
    {
        protected override bool ReleaseHandle() => CloseHandle(handle);
    }

    [DllImport(Lib, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool OpenProcessToken(HPROCESS ProcessHandle, TokenAccess DesiredAccess, out SafeHTOKEN TokenHandle);

    [DllImport(Lib, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DuplicateTokenEx(SafeHTOKEN hExistingToken, TokenAccess dwDesiredAccess, SECURITY_ATTRIBUTES? lpTokenAttributes,
        SECURITY_IMPERSONATION_LEVEL ImpersonationLevel, TOKEN_TYPE TokenType, out SafeHTOKEN phNewToken);

    /// <summary>
    /// Only a 4-byte value can be set through this wrapper, which fits a DWORD class such as
    /// TokenSessionId; Windows takes a structure of a different size for classes such as TokenOwner
    /// or TokenDefaultDacl, and those cannot be set here.
    /// </summary>
    public static bool SetTokenInformation(SafeHTOKEN TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, uint value) =>
        SetTokenInformation(TokenHandle, TokenInformationClass, ref value, sizeof(uint));

    [DllImport(Lib, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetTokenInformation(SafeHTOKEN TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, ref uint TokenInformation, uint TokenInformationLength);

    [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateProcessAsUserW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool CreateProcessAsUser(SafeHTOKEN hToken, string? lpApplicationName, StringBuilder lpCommandLine,
        SECURITY_ATTRIBUTES? lpProcessAttributes, SECURITY_ATTRIBUTES? lpThreadAttributes, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandles,
        Kernel32.CREATE_PROCESS dwCreationFlags, string? lpEnvironment, string? lpCurrentDirectory,
        ref Kernel32.STARTUPINFO lpStartupInfo, out Kernel32.PROCESS_INFORMATION lpProcessInformation);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(IntPtr hObject);
}
