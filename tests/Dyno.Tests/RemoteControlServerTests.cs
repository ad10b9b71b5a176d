using System.Net;
using System.Net.Sockets;
using System.Text;
using Dyno.Core.Eventing.Events;
using Dyno.RemoteControl.Server;

namespace Dyno.Tests;

public class RemoteControlServerTests
{
    [Fact]
    public async Task RemoteTestButtonReachesTheBusUntilTheServerIsCancelled()
    {
        using var host = new EngineHost();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var server = new RemoteControlServer();
        server.BuildServer(host.Bus, port);
        using var cancellation = new CancellationTokenSource();
        var running = server.RunServer(cancellation.Token);

        using var client = new HttpClient();
        Task<HttpResponseMessage> PressTestButton() => client.PostAsync($"http://localhost:{port}/remotecontrol",
            new StringContent("{\"testButtonClicked\": true}", Encoding.UTF8, "application/json"));
        var received = host.Next<RemoteControlCommandReceived>();
        HttpResponseMessage? response = null;
        for (var i = 0; response == null && i < 50; i++)
        {
            try { response = await PressTestButton(); }
            catch (HttpRequestException) { await Task.Delay(100); }
        }

        Assert.Equal(HttpStatusCode.OK, response!.StatusCode);
        Assert.True((await received).TestButtonClicked);

        cancellation.Cancel();
        await running.WaitAsync(TimeSpan.FromSeconds(10));
        await Assert.ThrowsAsync<HttpRequestException>(PressTestButton);
    }
}
