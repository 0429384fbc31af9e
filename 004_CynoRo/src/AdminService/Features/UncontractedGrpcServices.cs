namespace CynoRo.AdminService.Features.DriveShare
{
    // No drive share contract exists in this source, so this mapped service offers no RPC.
    public sealed class DriveShareGrpcService;
}

namespace CynoRo.AdminService.Features.EventLog
{
    // No event log contract exists in this source, so this mapped service offers no RPC.
    public sealed class EventLogGrpcService;
}

namespace CynoRo.AdminService.Features.FileAssociation
{
    // No file association contract exists in this source, so this mapped service offers no RPC.
    public sealed class FileAssociationGrpcService;
}
