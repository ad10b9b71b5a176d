// Stand-in for the bench's data generator, a host this repository does not hold: a SignalR server
// at /signalr that streams simulated bench inputs to DataReader_SignalR ("newData") and takes its
// output commands ("SendCommand"). Start it before the program when ActiveIO is "DataGenerator":
//     dotnet run --project stubs/DataGenerator [--urls http://localhost:5212] [--setpoint 30]
namespace Dyno.Stubs.DataGenerator;

public static class Program
{
    /// <summary>
    /// Builds the server; without --urls (or another "urls" setting) it listens where
    /// DataReader_SignalR looks for it. --setpoint is the hand controller's position (input 4, %).
    /// </summary>
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://localhost:5212");
        }
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(new BenchSimulation { HandController = builder.Configuration.GetValue("setpoint", 0.0) });
        builder.Services.AddHostedService<SampleBroadcaster>();

        var app = builder.Build();
        app.MapHub<DataGeneratorHub>("/signalr");
        return app;
    }

    public static void Main(string[] args) => Build(args).Run();
}
