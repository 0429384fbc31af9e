/*
 * Exposes ipmiutil over gRPC. Both calls validate one string field, pass it to the matching
 * Ipmiutil method and return its printed output.
 */
using Grpc.Core;
using CynoRo.AdminService.Grpc;
using LibCommon;

namespace CynoRo.AdminService.Features.Ipmi;

/// <summary>
/// Runs ipmiutil through LibCommon.Ipmiutil and returns what it printed.
/// </summary>
public sealed class IpmiGrpcService(ILogger<IpmiGrpcService> logger) : IpmiService.IpmiServiceBase
{
    private readonly ILogger<IpmiGrpcService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public override Task<IpmiResponse> ExecuteRaw(IpmiRawRequest request, ServerCallContext context)
    {
        return RunAsync(request.HexValue, "hex_value", Ipmiutil.ExecuteRawAsync);
    }

    public override Task<IpmiResponse> Execute(IpmiExecuteRequest request, ServerCallContext context)
    {
        return RunAsync(request.Args, "args", Ipmiutil.ExecuteAsync);
    }

    private async Task<IpmiResponse> RunAsync(string input, string fieldName, Func<string, Task<string>> execute)
    {
        // This check runs before the try, so empty input surfaces as InvalidArgument naming the
        // field instead of being wrapped as Internal.
        if (string.IsNullOrWhiteSpace(input))
            throw new RpcException(new Status(StatusCode.InvalidArgument, $"{fieldName} must not be empty."));

        try
        {
            return new IpmiResponse { Output = await execute(input).ConfigureAwait(false) };
        }
        catch (Exception ex)
        {
            // Any failure of ipmiutil is logged with its input and reported to the caller as
            // Internal, carrying the exception message.
            _logger.LogError(ex, "ipmiutil failed for {Input}.", input);
            throw new RpcException(new Status(StatusCode.Internal, $"ipmiutil failed: {ex.Message}"));
        }
    }
}
