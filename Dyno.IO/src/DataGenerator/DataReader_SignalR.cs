/*
 * Connects to a SignalR hub at a fixed local address and turns each "newData" JSON message into an
 * InputDataReceived event on the publisher. It also sends SetOutput commands meant for its own
 * source back to the hub as JSON. Connect must run before HandleSetOutput, which dereferences the
 * connection. Connecting runs in the background: each failed attempt publishes a timeout event and
 * retries after a second, and success publishes IOConnected. The Closed handler restarts that same
 * loop on the same connection.
 */
using System;
using Dyno.Core.Eventing;
using System.Text.Json;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR.Client;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Models;
using System.Threading.Tasks;
using System.Linq;

namespace Dyno.IO.DataGenerator
{
    public class DataReader_SignalR
    {
        private readonly IPublisher _publisher;
        private readonly string _url;
        private HubConnection? _connection;
        private int messageSequence = 1;

        public DataReader_SignalR(IPublisher publisher)
        {
            this._publisher = publisher;
            this._url = "http://localhost:5212/signalr";
        }

        public void Connect()
        {
            this._connection = new HubConnectionBuilder()
            .WithUrl(this._url)
            .Build();

            // Reconnects with the existing connection object, so the "newData" handler registered
            // below stays attached.
            this._connection.Closed += async (error) =>
            {
                ConnectToServer(this._connection);
            };

            //Called by server
            this._connection.On<string>("newData", OnNewDataCreated);

            ConnectToServer(this._connection);

        }

        public async Task HandleSetOutput(SetOutput cmd)
        {
            // OutputId is read as "<source>_<channel>", e.g. "SimulatedData1_205"; an id with no
            // underscore or a non-numeric channel throws here or in the parse below.
            var parts = cmd.OutputId.Split('_');
            if (parts[0] != HARDWARE_SOURCE)
            {
                // Not my command, return
                return; 
            }

            var channel = int.Parse(parts[1]);

            // Channels below 200 are digital and the rest analog: 150 gives SetDigitalOutput, 205
            // gives SetAnalogOutput.
            var commandType = channel switch
            {
                < 200 => Command.CommandType.SetDigitalOutput,
                _ => Command.CommandType.SetAnalogOutput
            };

            var command = new Command
            {
                Type = commandType,
                ChannelNumber = channel,
                Value = cmd.Value
            };

            // A command that arrives while disconnected is dropped, not queued.
            if (this._connection!.State != HubConnectionState.Connected)
                return;

            await this._connection
                .SendAsync("SendCommand", JsonSerializer.Serialize(command));
        }

        private const string HARDWARE_SOURCE = "SimulatedData1";
        private void OnNewDataCreated(string data)
        {
            // The payload is a JSON array of Sample, and the event takes its timestamp from the
            // first element. An empty array makes First throw.
            List<Sample> samples = JsonSerializer.Deserialize<List<Sample>>(data)!;
            var timestamp = samples.First().Timestamp;
            var dataEvent = new InputDataReceived
            {
                CorrelationId = $"{timestamp:ssfffffff}",
                Source = HARDWARE_SOURCE,
                Timestamp = timestamp,
                Samples = samples.Select(x => new InputSample
                {
                    HardwareSource = HARDWARE_SOURCE,
                    ChannelNumber = x.ChannelNumber,
                    Value = x.Value
                }).ToList()
            };
            
            this._publisher.Publish(dataEvent);
        }

        private void ConnectToServer(HubConnection connection)
        {
            // Runs as a fire-and-forget task so that Connect and the Closed handler return at
            // once.
            _ = Task.Run(async () =>
            {
                bool loop = true;
                while (loop)
                {
                    try
                    {
                        await connection.StartAsync();
                        Console.WriteLine("DataReader_SignalR - Connected with server on url: " + _url);
                        loop = false;
                        this._publisher.Publish(new IOConnected { Source = HARDWARE_SOURCE });
                    }
                    catch (Exception e)
                    {
                        this._publisher.Publish(new IOConnectionTimeout { Source = HARDWARE_SOURCE });
                        await Task.Delay(1000);
                    }
                }
            });
        }
    }
}
