/*
 * Runs application startup and view switching. Initialize creates the data folders, loads help and
 * indicator configuration, reads settings, starts the data store, engine and IO, and applies the
 * theme; the other methods depend on the services and settings it prepares. NavigateTo resolves
 * every view model on its first call, marks only the chosen main view active and reports it
 * through OnNavigationChanged, while two views open in separate windows instead. OnSettingsChanged
 * reapplies the theme, the real-time view types and the optional second real-time and live plot
 * windows. Modal and key-press requests are only relayed as events.
 */
using Dyno.Core;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.Database;
using Dyno.IO.DataGenerator;
using Dyno.IO.SweepGenerator;
using Dyno.UI.Components;
using Dyno.UI.Configuration;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Dyno.UI.Services;

public class ApplicationService : IApplicationService
{
    public NavBarViewModel NavBarViewModel { get; set; } = new NavBarViewModel();

    /// <summary>
    /// These stay null until the first NavigateTo resolves them all at once; _homeViewModel being
    /// null is the test for that.
    /// </summary>
    private HomeViewModel? _homeViewModel = null;
    private SettingsViewModel? _settingsViewModel = null;
    private RealTimeViewModel? _realTimeViewModel = null;
    private SecondRealTimeViewModel? _secondRealTimeViewModel = null;
    private RunResultViewModel? _runResultViewModel = null;
    private DatabaseViewModel? _databaseViewModel = null;
    private ChartViewerViewModel? _chartViewerViewModel = null;
    private LossesViewerViewModel? _lossesViewerViewModel = null;
    private AllChannelsDataViewModel? _allChannelsDataViewModel = null;
    private RunDataTableViewModel? _runDataTableViewModel = null;
    private LivePlotViewModel? _livePlotViewModel = null;
    /// <summary>
    /// Both window view models stay null until their window is first created; the Enable methods
    /// use this to choose between creating and refreshing.
    /// </summary>
    private SecondWindowViewModel? _secondRealTimeWindowViewModel = null;
    private SecondWindowViewModel? _livePlotWindowViewModel = null;
    private IndicatorConfigurationService? _indicatorConfigurationService = null;
    /// <summary>
    /// Both are set in Initialize and are null until then despite the non-null types.
    /// </summary>
    private PathsConfiguration _pathsConfiguration = null!;
    private ChartConfigurationService _chartConfigurationService = null!;

    private readonly IServiceProvider _serviceProvider;
    private readonly SettingsService _settingsService;
    /// <summary>
    /// With multithreaded UI on, this is assigned on the window's own thread rather than the
    /// caller's.
    /// </summary>
    private SecondWindow? _secondRealTimeWindow = null;
    /// <summary>
    /// Read only in Initialize, so changing the setting later does not affect windows opened
    /// afterwards in this session.
    /// </summary>
    private bool _enableMultiThreadedUI = false;

    public event Action<ViewModelBase>? OnNavigationChanged;
    public event Action<ModalViewModelBase>? OnShowModalRequested;
    public event Action<PressedKeys>? OnKeysPressed;

    public ApplicationService(IServiceProvider serviceProvider, SettingsService settingsService)
    {
        _serviceProvider = serviceProvider;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Null until the first NavigateTo assigns a main view.
    /// </summary>
    public ViewModelBase ActiveView { get; set; } = null!;

    public void Initialize()
    {
        // The folders are created before anything below loads or writes files in them.
        _pathsConfiguration = new PathsConfiguration(Constants.RootFolder);

        if(!Directory.Exists(_pathsConfiguration.ConfigurationFolderPath))
        {
            Directory.CreateDirectory(_pathsConfiguration.ConfigurationFolderPath);
        }

        if(!Directory.Exists(_pathsConfiguration.ConfigurationBackupFolderPath))
        {
            Directory.CreateDirectory(_pathsConfiguration.ConfigurationBackupFolderPath);
        }

        if(!Directory.Exists(_pathsConfiguration.DataFolderPath))
        {
            Directory.CreateDirectory(_pathsConfiguration.DataFolderPath);
        }

        if(!Directory.Exists(_pathsConfiguration.LogFilesFolderPath))
        {
            Directory.CreateDirectory(_pathsConfiguration.LogFilesFolderPath);
        }

        if(!Directory.Exists(_pathsConfiguration.TestFilesFolderPath))
        {
            Directory.CreateDirectory(_pathsConfiguration.TestFilesFolderPath);
        }

        // Per HelpInfoService.Load, a missing or too short help file is replaced by the built-in
        // defaults and written to this path.
        var helpInfoService = _serviceProvider.GetRequiredService<HelpInfoService>();
        var helpFilePath = Path.Combine(_pathsConfiguration.ConfigurationFolderPath, Constants.HelpInfoFileName);
        helpInfoService.Load(helpFilePath);

        _indicatorConfigurationService = _serviceProvider.GetRequiredService<IndicatorConfigurationService>();
        var mappingsPath = Path.Combine(_pathsConfiguration.ConfigurationFolderPath, Constants.IndicatorMappingsFileName);
        _indicatorConfigurationService.Init(mappingsPath, _pathsConfiguration.ConfigurationBackupFolderPath);
        _indicatorConfigurationService.Load();

        _chartConfigurationService = _serviceProvider.GetRequiredService<ChartConfigurationService>();
        var chartConfigPath = Path.Combine(_pathsConfiguration.ConfigurationFolderPath, Constants.ChartConfigurationFileName);
        // The chart configuration only receives its paths here; it is not loaded by this method.
        _chartConfigurationService.Init(chartConfigPath, _pathsConfiguration.ConfigurationBackupFolderPath);

        // Settings must be initialized before the reads below, SetupIO and the theme lookup, which
        // all go through _settingsService.
        _settingsService.InitSettings(_pathsConfiguration);

        _enableMultiThreadedUI = _settingsService.GetApplicationSetting(Constants.EnableMultiThreadedUI, false);
        // GaugePropertiesService reads these statics each time it builds gauge properties.
        Constants.EnableAnimation = _settingsService.GetApplicationSetting(Constants.EnableAnimationKey, true);
        Constants.AnimationsDuration = _settingsService.GetApplicationSetting(Constants.AnimationsDurationKey, 100);

        var store = _serviceProvider.GetRequiredService<JsonFileDataStore>();
        store.Initialize(_pathsConfiguration.DataStoreFilePath, _pathsConfiguration.CalibrationsStoreFilePath);

        var engine = _serviceProvider.GetRequiredService<DynoEngine>();
        engine.Init();

        SetupIO();

        // A missing theme setting falls back to Constants.Dark.
        var theme = _settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.Theme, Constants.Dark);
        SetTheme(theme);
    }

    public void NavigateTo(string view, object? param = null)
    {
        // First call only: resolve every view model, then apply the saved real-time view types and
        // open the enabled second real-time and live plot windows.
        if (_homeViewModel == null)
        {
            _homeViewModel = _serviceProvider.GetRequiredService<HomeViewModel>();
            _settingsViewModel = _serviceProvider.GetRequiredService<SettingsViewModel>();
            _realTimeViewModel = _serviceProvider.GetRequiredService<RealTimeViewModel>();
            _secondRealTimeViewModel = _serviceProvider.GetRequiredService<SecondRealTimeViewModel>();
            _runResultViewModel = _serviceProvider.GetRequiredService<RunResultViewModel>();
            _databaseViewModel = _serviceProvider.GetRequiredService<DatabaseViewModel>();
            _chartViewerViewModel = _serviceProvider.GetRequiredService<ChartViewerViewModel>();
            _lossesViewerViewModel = _serviceProvider.GetRequiredService<LossesViewerViewModel>();
            _allChannelsDataViewModel = _serviceProvider.GetRequiredService<AllChannelsDataViewModel>();
            _runDataTableViewModel = _serviceProvider.GetRequiredService<RunDataTableViewModel>();
            _livePlotViewModel = _serviceProvider.GetRequiredService<LivePlotViewModel>();

            SetRealTimeView();
            EnableSecondRealTimeView();
            EnableLivePlotView();
        }

        // The two views that open in a window of their own leave ActiveView shown, and active.
        if(view != "allchannelsdata" && view != "rundatatableviewer")
        {
            DeactivateAll();
        }

        // An unrecognized view name matches no case; ActiveView is left unchanged but already
        // deactivated, and the event below still fires.
        switch(view)
        {
            case "home":
                ActiveView = _homeViewModel!;
                _homeViewModel!.Active = true;
                break;
            case "database":
                ActiveView = _databaseViewModel!;
                // param must be of the matching parameter type or null, otherwise the cast throws
                // InvalidCastException; the same holds for settings and chartviewer.
                _databaseViewModel!.NavigationParameters = (DatabaseViewModel.DatabaseNavigationParameters)param!;
                _databaseViewModel!.Active = true;
                break;
            case "settings":
                ActiveView = _settingsViewModel!;
                _settingsViewModel!.NavigationParameters = (SettingsViewModel.SettingsNavigationParameters)param!;
                _settingsViewModel!.Active = true;
                break;
            case "realtime":
                // Coming back from the run result view always replaces the caller's param so the
                // time channel is not reset.
                if(ActiveView == _runResultViewModel)
                {
                    param = new RealTimeViewModel.RealTimeViewModelNavigationParameters
                    {
                        ResetTimeChannel = false
                    };
                }

                // The real-time view can refuse navigation; the method then returns before the
                // event fires, and the still-shown view is activated again after DeactivateAll.
                if(!_realTimeViewModel!.OnNavigating(param))
                {
                    ActiveView.Active = true;
                    return;
                }
                ActiveView = _realTimeViewModel;
                _realTimeViewModel.Active = true;
                break;
            case "runresult":
                ActiveView = _runResultViewModel!;
                // A new RunResultViewData is built from param on every visit.
                _runResultViewModel!.Data = new RunResultViewModel.RunResultViewData(param!);
                _runResultViewModel!.Active = true;
                break;
            case "chartviewer":
                ActiveView = _chartViewerViewModel!;
                _chartViewerViewModel!.NavigationParameters = (ChartViewerViewModel.ChartViewerNavigationParameters)param!;
                _chartViewerViewModel!.Active = true;
                break;
            case "lossesviewer":
                ActiveView = _lossesViewerViewModel!;
                _lossesViewerViewModel!.Active = true;
                break;
            case "allchannelsdata":
                {
                    // Each call opens another window, all sharing the one
                    // _allChannelsDataViewModel; ActiveView is not changed, so the event reports
                    // the current main view.
                    var allChannelsDataWindow = new SecondWindow() { Style = (Style)Application.Current.FindResource(typeof(Window)) };
                    var secondWindowViewModel = new SecondWindowViewModel("allchannelsdata", _serviceProvider, false);
                    _allChannelsDataViewModel!.Active = true;
                    secondWindowViewModel.ActiveView = _allChannelsDataViewModel;
                    allChannelsDataWindow.DataContext = secondWindowViewModel;
                    allChannelsDataWindow.Show();
                    break;
                }
            case "rundatatableviewer":
                {
                    // The window opens only if the view model accepts param; if it refuses,
                    // nothing is shown and the event still fires.
                    if(_runDataTableViewModel!.OnNavigating(param!))
                    {
                        var runDataTableWindow = new SecondWindow() { Style = (Style)Application.Current.FindResource(typeof(Window)) };
                        var secondWindowViewModel = new SecondWindowViewModel("rundatatableviewer", _serviceProvider, false);
                        _runDataTableViewModel.Active = true;
                        secondWindowViewModel.ActiveView = _runDataTableViewModel;
                        runDataTableWindow.DataContext = secondWindowViewModel;
                        runDataTableWindow.Show();
                    }
                    break;
                }
        }

        OnNavigationChanged?.Invoke(ActiveView);
    }

    public void OnSettingsChanged()
    {
        // Unlike Initialize, this indexes the theme key directly rather than falling back to dark.
        SetTheme(_settingsService.Settings.ApplicationSettings[Constants.Theme]);
        SetRealTimeView();
        // The window setup uses the view models resolved by the first NavigateTo; a window whose
        // setting was turned off stays open, since these methods only open or refresh.
        EnableSecondRealTimeView();
        EnableLivePlotView();
    }

    public void ShowModal(ModalViewModelBase viewModel)
    {
        OnShowModalRequested?.Invoke(viewModel);
    }

    public void InvokeKeyPressed(PressedKeys pressedKeys)
    {
        OnKeysPressed?.Invoke(pressedKeys);
    }

    public void StoreIndicatorMappings()
    {
        // The mappings are written first and then backed up; the service is only resolved by
        // Initialize.
        _indicatorConfigurationService!.Store();
        _indicatorConfigurationService!.Backup();
    }

    /// <summary>
    /// The views shown in windows of their own (second real-time, live plot, all channels and run
    /// data table) are not listed, so they stay active while the main view changes.
    /// </summary>
    private void DeactivateAll()
    {
        _homeViewModel!.Active = false;
        _settingsViewModel!.Active = false;
        _realTimeViewModel!.Active = false;
        _runResultViewModel!.Active = false;
        _databaseViewModel!.Active = false;
        _chartViewerViewModel!.Active = false;
        _lossesViewerViewModel!.Active = false;
    }

    private void SetTheme(string theme)
    {
        ResourceDictionary resources;

        // Any value other than Constants.Light, including an unknown one, loads the dark theme.
        if(theme == Constants.Light)
        {
            resources = (ResourceDictionary)Application.LoadComponent(
                new Uri(@"\Styles\LightTheme.xaml", UriKind.Relative));
        }
        else
        {
            resources = (ResourceDictionary)Application.LoadComponent(
                new Uri(@"\Styles\DarkTheme.xaml", UriKind.Relative));
        }

        // Slot 0 of the merged dictionaries is treated as the theme slot and replaced in place, so
        // the theme dictionary must stay first; RemoveAt throws on an empty collection.
        Application.Current.Resources.MergedDictionaries.RemoveAt(0);
        Application.Current.Resources.MergedDictionaries.Insert(0, resources);
    }

    private void SetRealTimeView()
    {
        // Settings are stored as strings: "1" is used when the key is missing, and int.Parse
        // throws on a value that is not an integer.
        var viewType = _settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.RealTimeView, "1");
        // The null-conditional assignment skips this before the first NavigateTo has resolved the
        // view model.
        _realTimeViewModel?.ViewType = int.Parse(viewType);

        var enableSecondWindow = bool.Parse(_settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.EnableSecondWindow, "false"));
        var viewType2 = _settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.RealTimeView2, "1");
        // The second view type is applied only when the second window is enabled; bool.Parse
        // accepts "true" or "false" in any letter case and throws otherwise.
        if(enableSecondWindow)
        {
            _secondRealTimeViewModel?.ViewType = int.Parse(viewType2);
        }

    }

    private void EnableSecondRealTimeView()
    {
        var enableSecondWindow = bool.Parse(_settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.EnableSecondWindow, "false"));

        // Turning the setting off returns without closing a window that is already open.
        if(!enableSecondWindow)
        {
            return;
        }

        if(_secondRealTimeWindowViewModel == null) // Window was not initialized yet.
        {
            // Creates the view model and window on whichever thread runs it; with multithreaded UI
            // that is the new thread, so the window belongs to that thread's dispatcher.
            Action showWindow = () =>
            {
                _secondRealTimeWindowViewModel = new SecondWindowViewModel("SecondRealTime", _serviceProvider, true);
                _secondRealTimeWindow = new SecondWindow
                {
                    DataContext = _secondRealTimeWindowViewModel,
                    Style = (Style)Application.Current.FindResource(typeof(Window))
                };
                _secondRealTimeWindowViewModel.ActiveView = _secondRealTimeViewModel;
                _secondRealTimeViewModel!.Active = true;
                _secondRealTimeWindow.Show();
            };

            if(_enableMultiThreadedUI)
            {
                // A WPF window needs an STA thread running its own dispatcher loop; Dispatcher.Run
                // blocks until the Closed handler shuts that dispatcher down, which lets the
                // thread end.
                Thread newWindowThread = new Thread(new ThreadStart(() =>
                {
                    showWindow();
                    _secondRealTimeWindow!.Closed += (sender, e) => _secondRealTimeWindow.Dispatcher.InvokeShutdown();
                    System.Windows.Threading.Dispatcher.Run();
                }));

                // Attached on the calling thread so that application exit asks the window on the
                // other thread to close.
                Application.Current.Exit += (sender, e) =>
                {
                    _secondRealTimeWindow?.RequestClose();
                };

                newWindowThread.SetApartmentState(ApartmentState.STA);
                newWindowThread.Start();
            }
            else
            {
                showWindow();
            }
        }
        else
        {
            // Window already exists: clearing ActiveView and restoring the same view model 200 ms
            // later on a thread-pool task lets anything bound to ActiveView see a change, for
            // example after its ViewType was set again.
            Task.Run(async () =>
            {
                _secondRealTimeWindowViewModel!.ActiveView = null!;
                await Task.Delay(200);
                _secondRealTimeWindowViewModel!.ActiveView = _secondRealTimeViewModel;
            });
        }
    }

    /// <summary>
    /// Follows the second real-time window, except that there is no refresh branch: once the live
    /// plot window exists, later calls do nothing.
    /// </summary>
    private void EnableLivePlotView()
    {
        var livePlotEnabled = bool.Parse(_settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.EnableLivePlot, "false"));

        if(!livePlotEnabled)
        {
            return;
        }

        if(_livePlotWindowViewModel == null)
        {
            // Assigned inside showWindow, so the Closed and Exit handlers reach the created window
            // through this captured variable.
            SecondWindow window = null!;
            Action showWindow = () =>
            {
                window = new SecondWindow() { Style = (Style)Application.Current.FindResource(typeof(Window)) };
                _livePlotWindowViewModel = new SecondWindowViewModel("LivePlot", _serviceProvider, true);
                _livePlotViewModel!.Active = true;
                _livePlotWindowViewModel.ActiveView = _livePlotViewModel;
                window.DataContext = _livePlotWindowViewModel;
                window.Show();
            };

            if(_enableMultiThreadedUI)
            {
                Thread newWindowThread = new Thread(new ThreadStart(() =>
                {
                    showWindow();
                    window.Closed += (sender, e) => window.Dispatcher.InvokeShutdown();
                    System.Windows.Threading.Dispatcher.Run();
                }));

                Application.Current.Exit += (sender, e) =>
                {
                    window?.RequestClose();
                };

                newWindowThread.SetApartmentState(ApartmentState.STA);
                newWindowThread.Start();
            }
            else
            {
                showWindow();
            }
        }
    }

    private void SetupIO()
    {
        var messageBus = _serviceProvider.GetRequiredService<MessageBus>();

        // Only these two ActiveIO values set anything up; any other value does nothing here.
        if(_settingsService.Settings.ActiveIO == "DataGenerator")
        {
            var dataSimulatorConnector = new DataReader_SignalR(messageBus);
            dataSimulatorConnector.Connect();

            // Output commands published on the bus reach the connector only through this handler,
            // registered after Connect.
            messageBus.RegisterHandler(typeof(SetOutput), async (msg) => await dataSimulatorConnector.HandleSetOutput((SetOutput)msg), "DynoUI");
        }

        if(_settingsService.Settings.ActiveIO == "SweepGenerator")
        {
            var sweepGenerator = new SweepGenerator(messageBus);
        }
    }
}
