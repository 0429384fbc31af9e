/*
 * Builds a LogicalDriveList from WMI Win32_LogicalDisk, leaving out network drives. Each drive
 * gets the serial of its physical disk by following WMI association classes from logical disk to
 * partition to disk drive. GetLogicalDrives serves a result cached for 30 seconds, while
 * GetLogicalDriveById always queries afresh and picks a drive by caption. A WMI failure is logged,
 * and the drives added before it are returned.
 */
using CynoRo.HardwareMonitor.Grpc.Gen;
using ManagementEx = System.Management;
using System.Text.RegularExpressions;

namespace CynoRo.HardwareMonitor.Services;

/// <summary>
/// 논리 드라이브 (파티션) 조회 서비스
/// Win32_LogicalDisk를 통해 드라이브 정보(용량, 여유 공간, 파일시스템 등)를 수집
/// </summary>
public partial class LogicalDriveService
{
    private readonly ILogger<LogicalDriveService> _logger;
    /// <summary>
    /// Last built list, returned as the same object, not a copy, to every caller inside the TTL
    /// window.
    /// </summary>
    private LogicalDriveList? _cachedResponse;
    /// <summary>
    /// MinValue, together with the null cache, means the first call always queries WMI.
    /// </summary>
    private DateTime _cachedAt;
    /// <summary>
    /// Cache lifetime compared against DateTime.UtcNow in GetLogicalDrives.
    /// </summary>
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(30);

    public LogicalDriveService(ILogger<LogicalDriveService> logger)
    {
        _logger = logger;
        _cachedAt = DateTime.MinValue;
    }

    /// <summary>
    /// 전체 논리 드라이브 목록 조회 (캐싱 포함)
    /// </summary>
    public LogicalDriveList GetLogicalDrives()
    {
        // 캐시가 유효하면 캐시된 결과 반환
        if (_cachedResponse != null && DateTime.UtcNow - _cachedAt < CacheTtl)
        {
            return _cachedResponse;
        }

        // 캐시 만료 또는 없음 — 새로 조회
        var response = BuildLogicalDriveList();
        // Whatever BuildLogicalDriveList returned is cached, including a partial or empty list
        // after a WMI failure, for the full 30 seconds.
        _cachedResponse = response;
        _cachedAt = DateTime.UtcNow;
        return response;
    }

    /// <summary>
    /// 캐싱 없이 즉시 조회 (내부 용)
    /// </summary>
    private LogicalDriveList BuildLogicalDriveList()
    {
        var response = new LogicalDriveList();

        // One catch covers all four queries. A failure in an early step therefore leaves the list
        // empty, and one in step 4 keeps the drives added so far.
        try
        {
            // Win32_LogicalDisk: 논리 드라이브 정보 전체 조회
            // DriveType: 0=Unknown, 1=NoRootDir, 2=Removable, 3=Fixed, 4=Network, 5=CD-ROM, 6=RAM Disk
            // Size, FreeSpace 단위: bytes
            // VolumeSerialNumber: 논리 드라이브의 시리얼 번호 (hex 문자열)
            // FileSystem: NTFS, FAT32 등

            // 1단계: Win32_DiskDrive에서 DeviceID + 시리얼 번호 쌍 확보
            var diskDriveSerialMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Step 1 maps disk DeviceID to serial case-insensitively and skips rows with an empty
            // DeviceID.
            using (var diskSearcher = new ManagementEx.ManagementObjectSearcher(
                "SELECT DeviceID, SerialNumber FROM Win32_DiskDrive"))
            {
                foreach (ManagementEx.ManagementObject obj in diskSearcher.Get())
                {
                    var deviceId = (obj["DeviceID"] as string ?? "").Trim();
                    var serial = (obj["SerialNumber"] as string ?? "").Trim();
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        diskDriveSerialMap[deviceId] = serial;
                    }
                }
            }

            // 2단계: Win32_DiskDriveToDiskPartition에서 Partition→Disk 매핑 구축
            var partitionToDisk = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using (var partitionSearcher = new ManagementEx.ManagementObjectSearcher(
                "SELECT * FROM Win32_DiskDriveToDiskPartition"))
            {
                foreach (ManagementEx.ManagementObject obj in partitionSearcher.Get())
                {
                    // Antecedent and Dependent are WMI object path strings, and ExtractDeviceId
                    // pulls the quoted DeviceID out of each.
                    var antecedent = (obj["Antecedent"]?.ToString()) ?? "";
                    var dependent = (obj["Dependent"]?.ToString()) ?? "";
                    var deviceId = ExtractDeviceId(antecedent);
                    var partitionId = ExtractDeviceId(dependent);
                    if (deviceId != null && partitionId != null)
                    {
                        // Rows where either id could not be extracted are skipped, and repeated
                        // partitions overwrite earlier entries.
                        partitionToDisk[partitionId] = deviceId;
                    }
                }
            }

            // 3단계: Win32_LogicalDiskToPartition에서 논리 드라이브 → 파티션 매핑
            var logicalDriveToPartition = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using (var ldPartSearcher = new ManagementEx.ManagementObjectSearcher(
                "SELECT * FROM Win32_LogicalDiskToPartition"))
            {
                foreach (ManagementEx.ManagementObject obj in ldPartSearcher.Get())
                {
                    var antecedent = (obj["Antecedent"]?.ToString()) ?? "";
                    var dependent = (obj["Dependent"]?.ToString()) ?? "";
                    var partitionId = ExtractDeviceId(antecedent);
                    var logicalDriveId = ExtractDeviceId(dependent);
                    if (partitionId != null && logicalDriveId != null)
                    {
                        // Keyed by the logical disk DeviceID, which step 4 looks up through
                        // Caption.
                        logicalDriveToPartition[logicalDriveId] = partitionId;
                    }
                }
            }

            // 4단계: Win32_LogicalDisk 조회 + Serial 조합
            using (var searcher = new ManagementEx.ManagementObjectSearcher(
                "SELECT Caption, Description, FreeSpace, Size, VolumeSerialNumber, DriveType, FileSystem, Compressed FROM Win32_LogicalDisk WHERE DriveType != 4"))
            {
                foreach (ManagementEx.ManagementObject obj in searcher.Get())
                {
                    var caption = (obj["Caption"] as string ?? "").Trim();
                    var description = (obj["Description"] as string ?? "").Trim();
                    // Size and FreeSpace become null when the property is absent or not a ulong,
                    // and are later treated as 0.
                    var totalSize = (obj["Size"] is ulong size) ? (ulong?)size : null;
                    var freeSize = (obj["FreeSpace"] is ulong freeSpace) ? (ulong?)freeSpace : null;
                    var volumeSerial = (obj["VolumeSerialNumber"] as string ?? "").Trim();
                    // A missing or non-uint DriveType becomes 0, which resolves to Unknown.
                    var driveTypeCode = (obj["DriveType"] is uint dt) ? dt : 0;
                    var driveTypeName = ResolveDriveTypeName(driveTypeCode);
                    var fileSystem = (obj["FileSystem"] as string ?? "").Trim();
                    var compressed = obj["Compressed"] as bool? ?? false;

                    // 드라이브레터 → 파티션 ID → Disk Device ID → Disk Serial Num
                    var diskSerial = "";
                    // Each of the three lookups can fail, and any break in the chain leaves
                    // diskSerial empty instead of skipping the drive.
                    if (logicalDriveToPartition.TryGetValue(caption, out var partitionId))
                    {
                        if (partitionToDisk.TryGetValue(partitionId, out var diskDeviceId))
                        {
                            if (diskDriveSerialMap.TryGetValue(diskDeviceId, out var serial))
                            {
                                diskSerial = serial;
                            }
                        }
                    }

                    // UsedSize 계산
                    var total = totalSize ?? 0;
                    // Example: total 500 and free 120 gives used 380. If free exceeds total, or
                    // both are missing, used is 0, which avoids ulong wrap-around.
                    var free = freeSize ?? 0;
                    var used = total > free ? total - free : 0UL;

                    response.Drives.Add(new LogicalDrive
                    {
                        Caption = caption,
                        Description = description,
                        TotalB = total,
                        FreeB = free,
                        UsedB = used,
                        VolumeSerialNumber = volumeSerial,
                        DriveType = driveTypeCode,
                        DriveTypeName = driveTypeName,
                        FileSystem = fileSystem,
                        IsCompressed = compressed,
                        DiskSerialNumber = diskSerial
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so callers always get a list.
            _logger.LogError(ex, "Failed to query logical drives via WMI");
        }

        return response;
    }

    /// <summary>
    /// 특정 드라이브 조회 (드라이브 문자 기준)
    /// </summary>
    public LogicalDrive? GetLogicalDriveById(string id)
    {
        // Runs a full fresh query without reading or updating the cache. The match ignores case,
        // so "c:" finds "C:", and the result is null when nothing matches.
        return BuildLogicalDriveList().Drives
            .FirstOrDefault(drive => drive.Caption.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// WMI 경로 joinId 문자열에서 DeviceID 추출
    /// 예: 'Win32_DiskDrive.DeviceID="PHYSICALDRIVE0"' → "PHYSICALDRIVE0"
    /// </summary>
    private static string ExtractDeviceId(string wmiPath)
    {
        // Only the first DeviceID="..." occurrence in the path is used.
        var match = DeviceIdRegex().Match(wmiPath);
        // Returns null despite the non-null return type, and both callers check for null before
        // using the value.
        if (!match.Success) return null!;
        // Collapses each doubled backslash from WMI path escaping, so \\\\.\\PHYSICALDRIVE0
        // becomes \\.\PHYSICALDRIVE0 and matches the keys built in step 1.
        return match.Groups[1].Value.Replace("\\\\", "\\");
    }

    /// <summary>
    /// DriveType 코드를 enum으로 변환
    /// </summary>
    private static CynoRo.HardwareMonitor.Grpc.Gen.DriveType ResolveDriveTypeName(uint driveType)
    {
        // Codes 0 to 6 map one-to-one and anything else is Unknown. Code 4 is excluded by the WMI
        // query, so NetworkDrive is not produced in practice.
        return driveType switch
        {
            0 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.Unknown,
            1 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.NoRootDir,
            2 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.RemovableDisk,
            3 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.LocalDisk,
            4 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.NetworkDrive,
            5 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.CompactDisk,
            6 => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.RamDisk,
            _ => CynoRo.HardwareMonitor.Grpc.Gen.DriveType.Unknown
        };
    }

    /// <summary>
    /// Captures the non-empty text between the quotes after DeviceID=, with no quote characters
    /// allowed inside.
    /// </summary>
    [GeneratedRegex("DeviceID=\"([^\"]+)\"")]
    private static partial Regex DeviceIdRegex();
}
