/*
 * Checks the running service's start-up behaviour: it answers a plain HTTP/2 request with its
 * text, lists every expected service through gRPC reflection and serves file descriptors for two
 * of them. A second copy started on another free port must exit on its own and print why.
 */
using System.Net;
using System.Text;
using Grpc.Reflection.V1Alpha;

namespace CynoRo.AdminService.Tests;

[Collection(AdminServiceCollection.Name)]
public sealed class StartTests(AdminServiceFixture service)
{
    [Fact]
    public async Task ServiceAnswersItsTextOverHttp2AndReflectsEveryMappedContract()
    {
        using var http = AdminServiceFixture.CreateHttp2Client(service.Port);
        var response = await http.GetAsync("/");
        // The response must come back over HTTP/2, the protocol the endpoint serves.
        Assert.Equal(HttpVersion.Version20, response.Version);
        Assert.Equal("CynoRo Admin Service gRPC endpoint. Use a gRPC client to communicate.", await response.Content.ReadAsStringAsync());

        using var call = new ServerReflection.ServerReflectionClient(service.Channel).ServerReflectionInfo();
        await call.RequestStream.WriteAsync(new ServerReflectionRequest { ListServices = "" });
        Assert.True(await call.ResponseStream.MoveNext(CancellationToken.None));
        var names = call.ResponseStream.Current.ListServicesResponse.Service.Select(s => s.Name).ToArray();
        string[] expected = ["DisplaySyncService", "NvidiaService", "WindowsServiceManagementService", "ScheduledTaskManagementService",
            "ProcessService", "NetworkConfigurationService", "IpmiService", "DirectoryService"];
        // Each name must appear in the list with the package prefix; other listed services are
        // allowed.
        Assert.All(expected, name => Assert.Contains("brasarix.hub.admin." + name, names));

        // The descriptors committed beside the first commit's message classes load and describe them.
        foreach (var symbol in new[] { "brasarix.hub.admin.NetworkConfigurationService", "brasarix.hub.admin.WindowsServiceManagementService" })
        {
            // The same reflection stream is reused, one request and one read per symbol.
            await call.RequestStream.WriteAsync(new ServerReflectionRequest { FileContainingSymbol = symbol });
            Assert.True(await call.ResponseStream.MoveNext(CancellationToken.None));
            Assert.NotEmpty(call.ResponseStream.Current.FileDescriptorResponse.FileDescriptorProto);
        }

        await call.RequestStream.CompleteAsync();
    }

    [Fact]
    public async Task SecondCopyExitsWithItsMessage()
    {
        var output = new StringBuilder();
        // Started on a different free port, so the second copy ends because an instance is already
        // running, not because the port is taken.
        using var second = service.StartService(AdminServiceFixture.FreePort(), output);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        try
        {
            // If it has not exited within 60 seconds the wait throws, the finally block kills it
            // and the test fails.
            await second.WaitForExitAsync(timeout.Token);
        }
        finally
        {
            if (!second.HasExited)
                second.Kill(entireProcessTree: true);
        }

        lock (output)
            Assert.Contains("Another instance of CynoRo Admin Service is already running. Exiting.", output.ToString());
    }
}
