/*
 * Builds the application's dependency injection container. Engine services are registered first
 * through RegisterDynoEngineServices, followed by the UI services, the JSON file data store and
 * repositories, and the view models for views and components. Every registration in this method is
 * a singleton except IndicatorsPanelViewModel.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Services;
using Dyno.Database;
using Dyno.Database.Repositories;
using Dyno.UI.Components;
using Dyno.UI.Components.Settings;
using Dyno.UI.Configuration;
using Dyno.UI.Services;
using Dyno.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Dyno.UI;

public static class DependencyInjection
{
    public static ServiceProvider SetupServiceProvider()
    {
        var services = new ServiceCollection();

        services.RegisterDynoEngineServices();

        // Services

        services.AddSingleton<IndicatorConfigurationService>();
        services.AddSingleton<ChartConfigurationService>();
        services.AddSingleton<HelpInfoService>();
        services.AddSingleton<IApplicationService, ApplicationService>();
        services.AddSingleton<SettingsService>();
        services.AddSingleton<IWindowPlacementService, WindowPlacementService>();

        // Data

        services.AddSingleton<JsonFileDataStore>();
        // Registration order does not affect resolution; a singleton is created on its first
        // request, with its dependencies resolved then, and reused for the lifetime of the
        // provider.
        services.AddSingleton<IVehicleRepository, VehicleRepository>();
        services.AddSingleton<ILoadCellCalibrationRepository, LoadCellCalibrationRepository>();

        // Views

        services.AddSingleton<HomeViewModel>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<DatabaseViewModel>();
        services.AddSingleton<RunResultViewModel>();
        services.AddSingleton<ChartViewerViewModel>();

        // Components

        services.AddSingleton<LoadCellCalibrationViewModel>();
        services.AddSingleton<RpmCalibrationViewModel>();
        services.AddSingleton<SensorSettingsViewModel>();
        services.AddSingleton<TpsCalibrationViewModel>();
        services.AddSingleton<LossesViewerViewModel>();
        services.AddSingleton<AllChannelsDataViewModel>();
        services.AddSingleton<RunDataTableViewModel>();
        services.AddSingleton<LivePlotViewModel>();
        services.AddSingleton<ChartSettingsViewModel>();
        services.AddSingleton<AboutViewModel>();
        services.AddSingleton<RealTimeViewModel>();
        services.AddSingleton<SecondRealTimeViewModel>();
        // Transient, so each resolution creates a new IndicatorsPanelViewModel with its own state,
        // unlike the singleton view models above.
        services.AddTransient<IndicatorsPanelViewModel>();

        // The returned provider owns the singletons it creates; disposing it disposes those that
        // implement IDisposable.
        return services.BuildServiceProvider();
    }
}
