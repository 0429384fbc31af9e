/*
 * Reports each network adapter's name, state, first IPv4 address and mask, first IPv4 gateway and
 * DNS servers. It also reconfigures one adapter by running netsh commands in sequence: address,
 * then DNS, then name. NetshAsync throws InvalidOperationException on failure, ConfigureNic turns
 * it into an Internal gRPC error, and commands that already ran stay applied.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using CynoRo.AdminService.Grpc;

namespace CynoRo.AdminService.Features.Network;

/// <summary>
/// Lists this machine's network adapters and changes an adapter's name, IPv4 address and DNS
/// servers with netsh (Windows). Elsewhere ConfigureNic answers Unimplemented.
/// </summary>
public sealed class NetworkConfigurationGrpcService(ILogger<NetworkConfigurationGrpcService> logger)
    : NetworkConfigurationService.NetworkConfigurationServiceBase
{
    private readonly ILogger<NetworkConfigurationGrpcService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public override Task<GetNicInfoResponse> GetNicInfo(Empty request, ServerCallContext context)
    {
        var response = new GetNicInfoResponse();
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            var properties = nic.GetIPProperties();
            // Only the first IPv4 unicast address is reported; an adapter without one gets an
            // empty address and mask.
            var address = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            var info = new NicInfo
            {
                Name = nic.Name,
                Description = nic.Description,
                MacAddress = nic.GetPhysicalAddress().ToString(),
                IsUp = nic.OperationalStatus == OperationalStatus.Up,
                // Some of these properties are not available on every system; they then read false.
                IsDhcp = ReadOrDefault(() => properties.GetIPv4Properties()?.IsDhcpEnabled ?? false),
                IpAddress = address?.Address.ToString() ?? string.Empty,
                SubnetMask = address?.IPv4Mask?.ToString() ?? string.Empty,
                Gateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty,
                IsDnsAuto = ReadOrDefault(() => properties.IsDynamicDnsEnabled),
            };
            // DNS servers are not filtered by address family, so IPv6 servers appear alongside
            // IPv4 ones.
            info.DnsServers.AddRange(properties.DnsAddresses.Select(dns => dns.ToString()));
            response.NetworkInterfaces.Add(info);
        }

        return Task.FromResult(response);
    }

    public override async Task<Empty> ConfigureNic(ConfigureNicRequest request, ServerCallContext context)
    {
        if (string.IsNullOrWhiteSpace(request.InterfaceName))
            throw new RpcException(new Status(StatusCode.InvalidArgument, "interface_name must not be empty."));
        // The name check runs first, so a blank name yields InvalidArgument on any platform.
        if (!OperatingSystem.IsWindows())
            throw new RpcException(new Status(StatusCode.Unimplemented, "Network adapter configuration is supported on Windows only."));

        var name = Quote(request.InterfaceName);
        try
        {
            // DHCP wins over a static address, and with neither set the address is left alone.
            // Without a gateway the command would end in a space, which TrimEnd removes.
            if (request.IsDhcp)
                await NetshAsync($"interface ipv4 set address name={name} source=dhcp").ConfigureAwait(false);
            else if (request.HasIpAddress)
                await NetshAsync($"interface ipv4 set address name={name} static {request.IpAddress} {request.SubnetMask} {request.Gateway}".TrimEnd()).ConfigureAwait(false);

            if (request.IsDnsAuto)
                await NetshAsync($"interface ipv4 set dnsservers name={name} source=dhcp").ConfigureAwait(false);
            // The first server replaces the list as primary and each further one is added at index
            // + 1, so three servers become entries 1, 2 and 3. With automatic DNS or an empty
            // list, this loop sends nothing.
            for (var index = 0; !request.IsDnsAuto && index < request.DnsServers.Count; index++)
            {
                await NetshAsync(index == 0
                    ? $"interface ipv4 set dnsservers name={name} static {request.DnsServers[0]} primary validate=no"
                    : $"interface ipv4 add dnsservers name={name} {request.DnsServers[index]} index={index + 1} validate=no").ConfigureAwait(false);
            }

            // Renamed last, so the commands above still find the adapter under its old name.
            if (request.HasNewName && !string.IsNullOrWhiteSpace(request.NewName))
                await NetshAsync($"interface set interface name={name} newname={Quote(request.NewName)}").ConfigureAwait(false);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "Failed to configure network adapter {Name}.", request.InterfaceName);
            throw new RpcException(new Status(StatusCode.Internal, ex.Message));
        }

        return new Empty();
    }

    /// <summary>
    /// Only PlatformNotSupportedException is absorbed; for the bool reads above, the fallback is
    /// false.
    /// </summary>
    private static T ReadOrDefault<T>(Func<T> read)
    {
        try
        {
            return read();
        }
        catch (PlatformNotSupportedException)
        {
            return default!;
        }
    }

    /// <summary>
    /// Removes any double quotes inside the value and wraps it in quotes, so a name with spaces
    /// stays one netsh argument.
    /// </summary>
    private static string Quote(string value) => "\"" + value.Replace("\"", string.Empty) + "\"";

    private static async Task NetshAsync(string arguments)
    {
        // A null process, like a non-zero exit below, throws InvalidOperationException, which is
        // the one type ConfigureNic turns into an Internal error.
        using var process = System.Diagnostics.Process.Start(new ProcessStartInfo("netsh", arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
        }) ?? throw new InvalidOperationException("netsh could not be started.");
        // Output is read to its end before waiting for exit, so netsh cannot stall on a full
        // output pipe; the text is used only in the error message.
        var output = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
        await process.WaitForExitAsync().ConfigureAwait(false);
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"netsh {arguments} failed ({process.ExitCode}): {output.Trim()}");
    }
}
