using Dyno.Core.Eventing;
using Dyno.Core.ProcessManagers;
using Dyno.Core.Services;
using Microsoft.Extensions.DependencyInjection;


namespace Dyno.Core.Helpers
{
    public static class ServiceProviderExtensions
    {
        public static void RegisterDynoEngineServices(this ServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<DateTimeProvider>();
            serviceCollection.AddSingleton<RealTimeDataService>();
            serviceCollection.AddSingleton<LogFileService>();
            serviceCollection.AddSingleton<TestFileService>();
            serviceCollection.AddSingleton<RunDataService>();
            serviceCollection.AddSingleton<ChannelConfigurationService>();
            serviceCollection.AddSingleton<ChannelCalculationService>();
            serviceCollection.AddSingleton<AlertDetectionService>();

            serviceCollection.AddSingleton<SystemProcessManager>();
            serviceCollection.AddSingleton<OutputChannelProcessManager>();
            serviceCollection.AddSingleton<PresentationProcessManager>();
            serviceCollection.AddSingleton<RealTimeProcessManager>();
            serviceCollection.AddSingleton<DataProcessManager>();
            serviceCollection.AddSingleton<LoadCellCalibrationProcessManager>();
            serviceCollection.AddSingleton<BrakeControlProcessManager>();
            serviceCollection.AddSingleton<StaticPowerTestProcessManager>();
            serviceCollection.AddSingleton<DynamicPowerTestProcessManager>();
            serviceCollection.AddSingleton<TransientPowerTestProcessManager>();
            serviceCollection.AddSingleton<LossesMeasurementProcessManager>();
            serviceCollection.AddSingleton<TestDataProcessManager>();
            serviceCollection.AddSingleton<DiagnosticsProcessManager>();
            serviceCollection.AddSingleton<ChannelLoggingProcessManager>();

            serviceCollection.AddSingleton<DynoEngine>();

            serviceCollection.AddSingleton<MessageBus>();
            serviceCollection.AddSingleton<IPublisher>(sp => sp.GetRequiredService<MessageBus>());
        }
    }
}
