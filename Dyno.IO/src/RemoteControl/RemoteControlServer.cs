using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace Dyno.RemoteControl.Server
{
    /// <summary>
    /// A small web server on localhost for the bench's remote: each command the remote posts to
    /// /remotecontrol is published on the message bus as a RemoteControlCommandReceived.
    /// </summary>
    public class RemoteControlServer
    {
        public const int DefaultPort = 5213;

        private WebApplication? _app;

        public void BuildServer(MessageBus messageBus, int port = DefaultPort)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://localhost:{port}");
            _app = builder.Build();

            // The test button sends {"testButtonClicked": true}.
            _app.MapPost("/remotecontrol", (RemoteControlCommandReceived command) => messageBus.Publish(command));
        }

        /// <summary>
        /// Serves until the token is cancelled, then stops the server.
        /// </summary>
        public async Task RunServer(CancellationToken cancellationToken)
        {
            await _app!.StartAsync(cancellationToken);
            await _app.WaitForShutdownAsync(cancellationToken);
            await _app.DisposeAsync();
        }
    }
}
