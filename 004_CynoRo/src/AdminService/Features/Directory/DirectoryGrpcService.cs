/*
 * Exposes a gRPC call that creates a requested directory and grants the built-in Users group
 * Modify rights on it and on everything already inside it. The allowed root is resolved once when
 * the service is built, and each request is checked against that root before anything on disk
 * changes. Failures other than RpcException are logged and returned to the caller as Internal
 * status.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using Grpc.Core;
using CynoRo.AdminService.Grpc;

namespace CynoRo.AdminService.Features.Directory;

/// <summary>
/// Grants Users modify rights only on directories under the hub's data folder
/// (CommonApplicationData/AV Daldetor/Hub), or under the folder the setting Directory:Root names.
/// </summary>
public sealed class DirectoryGrpcService(IConfiguration configuration, ILogger<DirectoryGrpcService> logger)
    : CynoRo.AdminService.Grpc.DirectoryService.DirectoryServiceBase
{
    private readonly ILogger<DirectoryGrpcService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    /// <summary>
    /// Resolved to a full path once, at construction. A configured value is used whenever it has at
    /// least one character; otherwise the path under CommonApplicationData is used.
    /// </summary>
    private readonly string _root = Path.GetFullPath(configuration["Directory:Root"] is { Length: > 0 } configured
        ? configured
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AV Daldetor", "Hub"));

    public override Task<EnsureDirectoryAccessResponse> EnsureDirectoryAccess(
        EnsureDirectoryAccessRequest request,
        ServerCallContext context)
    {
        if (string.IsNullOrWhiteSpace(request.Path))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "path must not be empty."));
        }

        // The catch filter below lets the PermissionDenied rejection pass through unchanged
        // instead of being rewrapped as Internal.
        try
        {
            // With root C:\Data\Hub, the path C:\Data\Hub\logs gives logs and is allowed, and the
            // root itself gives . and is allowed. C:\Data\HubOld gives ..\HubOld and is rejected.
            // A path on another drive comes back rooted, so it is rejected as well.
            string relative = Path.GetRelativePath(_root, Path.GetFullPath(request.Path));
            if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative))
            {
                throw new RpcException(new Status(StatusCode.PermissionDenied, $"path must lie under {_root}."));
            }

            // Creating first lets the call work for a directory that does not exist yet.
            DirectoryInfo directory = System.IO.Directory.CreateDirectory(request.Path);
            SecurityIdentifier usersIdentity = new(WellKnownSidType.BuiltinUsersSid, null);

            // Explicit rules go on the top directory first, then on every existing subdirectory
            // and then on every existing file in the whole tree.
            EnsureDirectoryModifyAccess(directory, usersIdentity);

            foreach (DirectoryInfo subdirectory in directory.EnumerateDirectories("*", SearchOption.AllDirectories))
            {
                EnsureDirectoryModifyAccess(subdirectory, usersIdentity);
            }

            foreach (FileInfo file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                EnsureFileModifyAccess(file, usersIdentity);
            }

            _logger.LogInformation("Ensured directory access for BUILTIN\\Users on {Path}.", request.Path);

            return Task.FromResult(new EnsureDirectoryAccessResponse
            {
                Success = true,
            });
        }
        catch (Exception ex) when (ex is not RpcException)
        {
            _logger.LogError(ex, "Failed to ensure directory access for {Path}.", request.Path);
            throw new RpcException(new Status(StatusCode.Internal, $"Failed to ensure directory access: {ex.Message}"));
        }
    }

    private static void EnsureDirectoryModifyAccess(DirectoryInfo directory, IdentityReference identity)
    {
        DirectorySecurity security = directory.GetAccessControl();
        // Container and object inheritance let items created later under this directory pick up
        // the rule.
        security.AddAccessRule(new FileSystemAccessRule(
            identity,
            FileSystemRights.Modify,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
            PropagationFlags.None,
            AccessControlType.Allow));

        directory.SetAccessControl(security);
    }

    private static void EnsureFileModifyAccess(FileInfo file, IdentityReference identity)
    {
        FileSecurity security = file.GetAccessControl();
        // Files have no children, so this rule carries no inheritance flags.
        security.AddAccessRule(new FileSystemAccessRule(
            identity,
            FileSystemRights.Modify,
            InheritanceFlags.None,
            PropagationFlags.None,
            AccessControlType.Allow));

        file.SetAccessControl(security);
    }
}
