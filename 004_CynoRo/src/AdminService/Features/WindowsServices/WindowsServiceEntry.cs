namespace CynoRo.AdminService.Features.WindowsServices;

/// <summary>
/// One installed service: its status as the service control manager reports it, and its registry
/// start value (2 automatic, 3 manual, 4 disabled; null when unreadable) with the delayed flag.
/// </summary>
public sealed record WindowsServiceEntry(string ServiceName, string DisplayName, string Status, int? StartType, bool Delayed);
