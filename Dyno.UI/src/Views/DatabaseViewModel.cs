using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;
using Dyno.UI.Eventing.Events;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Wpf.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Where the vehicle and session that every test is saved under are created and chosen, and runs
/// are picked for the chart viewer.
/// Messages receivable:
/// <see cref="VehicleChanged"/>, <see cref="SessionChanged"/>, <see cref="TestDataChanged"/>,
/// <see cref="DrivelineLossesDataChanged"/>
/// Messages publishable:
/// <see cref="ChangeVehicle"/>, <see cref="ChangeSession"/>, <see cref="ChangeRunInfo"/>,
/// <see cref="SetDriveLineLossesData"/>, <see cref="RunListUpdated"/>, <see cref="BaseRunSelected"/>
/// </summary>
public partial class DatabaseViewModel : ViewModelBase
{
    private readonly IApplicationService _applicationService;
    private readonly MessageBus _messageBus;
    private readonly IVehicleRepository _vehicleRepository;
    private readonly RunDataService _runDataService;
    private readonly SettingsService _settingsService;

    private readonly Request _vehiclesRequest = new Request { OrderBy = "Brand" };
    private readonly Request _runsRequest = new Request { OrderBy = "Date", Descending = true };
    private int _vehiclesPages = 1;
    private int _runsPages = 1;
    private RunViewModel? _baseRun;
    /// <summary>
    /// Set while the session list follows the engine's choice, so only the user's choices are sent.
    /// </summary>
    private bool _followingEngine;

    [ObservableProperty] private ObservableCollection<VehicleViewModel> _vehicles = new();
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddSessionCommand))] private VehicleViewModel? _selectedVehicle;
    [ObservableProperty] private string _vehiclesPage = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(VehicleEditorVisible))] private VehicleViewModel? _editedVehicle;
    [ObservableProperty] private ObservableCollection<SessionViewModel> _sessions = new();
    [ObservableProperty] private SessionViewModel? _selectedSession;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddSessionCommand))] private string _newSessionName = "";
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddSessionCommand))] private string _newSessionDescription = "";
    [ObservableProperty] private ObservableCollection<RunViewModel> _runs = new();
    [ObservableProperty] private string _runsPage = "";
    [ObservableProperty] private ObservableCollection<RunDataViewModel> _runList = new();
    [ObservableProperty] private string _driveLineLosses = "None";

    public DatabaseViewModel()
    {
    }

    public DatabaseViewModel(IApplicationService applicationService, MessageBus messageBus,
        IVehicleRepository vehicleRepository, RunDataService runDataService, SettingsService settingsService)
    {
        _applicationService = applicationService;
        _messageBus = messageBus;
        _vehicleRepository = vehicleRepository;
        _runDataService = runDataService;
        _settingsService = settingsService;

        // Registered here, like Home's labels, so the losses applied at start-up are shown too.
        _messageBus.RegisterHandler<DrivelineLossesDataChanged>(OnDrivelineLossesDataChanged, this);
    }

    public DatabaseNavigationParameters? NavigationParameters { get; set; }

    /// <summary>
    /// Set by the view once it is loaded.
    /// </summary>
    public Action? DrawPreviewChart { get; set; }

    public ChartProperties PreviewChartProperties { get; set; } = new ChartProperties();

    public bool VehicleEditorVisible => EditedVehicle != null;

    /// <summary>
    /// Lists and selection are read again on each visit; the chosen vehicle and session come from
    /// the settings, where TestDataProcessManager keeps them.
    /// </summary>
    protected override void OnActivated()
    {
        _messageBus.RegisterHandler<VehicleChanged>(OnVehicleChanged, this);
        _messageBus.RegisterHandler<SessionChanged>(OnSessionChanged, this);
        _messageBus.RegisterHandler<TestDataChanged>(OnTestDataChanged, this);

        LoadVehicles();
        LoadSelection();
    }

    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<VehicleChanged>(this);
        _messageBus.UnregisterHandler<SessionChanged>(this);
        _messageBus.UnregisterHandler<TestDataChanged>(this);
    }

    private void LoadVehicles()
    {
        PagedResponse<Vehicle> page = _vehicleRepository.GetVehicles(_vehiclesRequest);
        Vehicles = page.Data.Select(x => new VehicleViewModel(x)).ToObservableCollection();
        _vehiclesPages = Math.Max(1, page.NumberOfPages);
        VehiclesPage = $"{page.Page} / {_vehiclesPages}";
        // The table highlights the chosen vehicle only when it is the instance on this page.
        SelectedVehicle = Vehicles.FirstOrDefault(x => x.Id == SelectedVehicle?.Id) ?? SelectedVehicle;
    }

    private void LoadSelection()
    {
        int? vehicleId = _settingsService.Settings.SelectedVehicleId;
        Vehicle? vehicle = vehicleId == null ? null : _vehicleRepository.GetVehicle(vehicleId.Value);
        SelectedVehicle = vehicle == null ? null : Vehicles.FirstOrDefault(x => x.Id == vehicle.Id) ?? new VehicleViewModel(vehicle);
        LoadSessions();
        _runsRequest.Page = 1;
        LoadRuns();
        SelectedRunChanged(null);
    }

    /// <summary>
    /// All sessions of the chosen vehicle, newest first.
    /// </summary>
    private void LoadSessions()
    {
        _followingEngine = true;
        Sessions = SelectedVehicle == null
            ? new ObservableCollection<SessionViewModel>()
            : _vehicleRepository.GetSessions(SelectedVehicle.Id, new Request { OrderBy = "Number", Descending = true, PageSize = int.MaxValue })
                .Data.Select(x => new SessionViewModel(x)).ToObservableCollection();
        SelectedSession = Sessions.FirstOrDefault(x => x.Id == _settingsService.Settings.SelectedSessionId);
        _followingEngine = false;
    }

    private void LoadRuns()
    {
        if (SelectedVehicle == null)
        {
            Runs = new ObservableCollection<RunViewModel>();
            RunsPage = "";
            return;
        }

        PagedResponse<Run> page = _vehicleRepository.GetRuns(SelectedVehicle.Id, _runsRequest);
        Runs = page.Data.Select(x => new RunViewModel(x, x.Session)).ToObservableCollection();
        _runsPages = Math.Max(1, page.NumberOfPages);
        RunsPage = $"{page.Page} / {_runsPages}";
    }

    private void OnVehicleChanged(VehicleChanged evt)
    {
        Application.Current.Dispatcher.Invoke(LoadSelection);
    }

    private void OnSessionChanged(SessionChanged evt)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            _followingEngine = true;
            SelectedSession = Sessions.FirstOrDefault(x => x.Id == evt.Session?.Id);
            _followingEngine = false;
        });
    }

    private void OnTestDataChanged(TestDataChanged evt)
    {
        Application.Current.Dispatcher.Invoke(LoadRuns);
    }

    private void OnDrivelineLossesDataChanged(DrivelineLossesDataChanged evt)
    {
        DriveLineLosses = evt.Cleared ? "None" : evt.Description;
    }

    #region Vehicles

    [RelayCommand]
    private void SelectVehicle(VehicleViewModel vehicle)
    {
        // SelectedVehicle follows when VehicleChanged comes back.
        _messageBus.Publish(new ChangeVehicle { VehicleId = vehicle.Id });
    }

    [RelayCommand]
    private void SortVehicles(string column)
    {
        // The same column again flips the order.
        _vehiclesRequest.Descending = _vehiclesRequest.OrderBy == column && !_vehiclesRequest.Descending;
        _vehiclesRequest.OrderBy = column;
        _vehiclesRequest.Page = 1;
        LoadVehicles();
    }

    [RelayCommand]
    private void PreviousVehiclesPage()
    {
        _vehiclesRequest.Page = Math.Max(1, _vehiclesRequest.Page - 1);
        LoadVehicles();
    }

    [RelayCommand]
    private void NextVehiclesPage()
    {
        _vehiclesRequest.Page = Math.Min(_vehiclesPages, _vehiclesRequest.Page + 1);
        LoadVehicles();
    }

    [RelayCommand]
    private void NewVehicle()
    {
        EditedVehicle = new VehicleViewModel();
    }

    /// <summary>
    /// Edits a copy of the stored vehicle, so Cancel leaves the listed vehicle as it was and Save
    /// keeps what the engine stored since the list was read, such as its drive line losses run.
    /// </summary>
    [RelayCommand]
    private void EditVehicle()
    {
        if (SelectedVehicle != null)
        {
            EditedVehicle = new VehicleViewModel(_vehicleRepository.GetVehicle(SelectedVehicle.Id));
        }
    }

    [RelayCommand]
    private void CancelVehicleEdit()
    {
        EditedVehicle = null;
    }

    /// <summary>
    /// The saved vehicle is chosen; choosing the edited chosen vehicle again keeps its session and
    /// brings its new inertia and rpm source into the settings.
    /// </summary>
    [RelayCommand]
    private void SaveVehicle()
    {
        Vehicle entity = EditedVehicle!.ToEntity();
        _vehicleRepository.SaveVehicle(entity);
        EditedVehicle = null;
        LoadVehicles();
        _messageBus.Publish(new ChangeVehicle { VehicleId = entity.Id });
    }

    #endregion

    #region Sessions

    partial void OnSelectedSessionChanged(SessionViewModel? value)
    {
        if (!_followingEngine && value != null && SelectedVehicle != null)
        {
            _messageBus.Publish(new ChangeSession { Session = _vehicleRepository.GetSession(SelectedVehicle.Id, value.Id) });
        }
    }

    [RelayCommand(CanExecute = nameof(CanAddSession))]
    private void AddSession()
    {
        Session entity = new SessionViewModel { Name = NewSessionName, Description = NewSessionDescription }.ToEntity();
        _vehicleRepository.SaveSession(SelectedVehicle!.Id, entity);
        NewSessionName = "";
        NewSessionDescription = "";
        LoadSessions();
        _messageBus.Publish(new ChangeSession { Session = entity });
    }

    private bool CanAddSession() =>
        SelectedVehicle != null && new SessionViewModel { Name = NewSessionName, Description = NewSessionDescription }.IsValid();

    #endregion

    #region Runs

    [RelayCommand]
    private void SortRuns(string column)
    {
        _runsRequest.Descending = _runsRequest.OrderBy == column && !_runsRequest.Descending;
        _runsRequest.OrderBy = column;
        _runsRequest.Page = 1;
        LoadRuns();
    }

    [RelayCommand]
    private void PreviousRunsPage()
    {
        _runsRequest.Page = Math.Max(1, _runsRequest.Page - 1);
        LoadRuns();
    }

    [RelayCommand]
    private void NextRunsPage()
    {
        _runsRequest.Page = Math.Min(_runsPages, _runsRequest.Page + 1);
        LoadRuns();
    }

    /// <summary>
    /// Losses runs show their losses curve, other runs power and torque over speed.
    /// </summary>
    [RelayCommand]
    private void SelectedRunChanged(RunViewModel? run)
    {
        PreviewChartProperties = new ChartProperties { XAxisLegend = "Speed km/h", ShowLegendsBox = true };
        if (run != null)
        {
            RunData data = _runDataService.GetRunData(run.Entity);
            if (data.LossesData != null)
            {
                AddPreviewLine("Losses", Colors.Pink, data.LossesData.Select(x => new ChartPoint(x.X, x.Y)));
            }
            else if (data.CalculatedData != null)
            {
                AddPreviewLine("Power", Colors.Yellow, SpeedPoints(data.CalculatedData, ValueChannels.EnginePower));
                AddPreviewLine("Torque", Colors.Green, SpeedPoints(data.CalculatedData, ValueChannels.EngineTorque));
            }

            PreviewChartProperties.AutoScaleX(true, true, true);
            PreviewChartProperties.AutoScaleY(1, true, true, true);
        }

        DrawPreviewChart?.Invoke();
    }

    private void AddPreviewLine(string name, Color color, IEnumerable<ChartPoint> points)
    {
        PreviewChartProperties.ChartLines.Add(new ChartLine
        {
            Name = name,
            Color = color,
            ChartPoints = new System.Collections.Concurrent.ConcurrentQueue<ChartPoint>(points)
        });
    }

    /// <summary>
    /// The channel over speed (109), from the samples that hold both.
    /// </summary>
    private static IEnumerable<ChartPoint> SpeedPoints(IEnumerable<IEnumerable<ChannelValue>> samples, int channel)
    {
        return samples
            .Select(x => (speed: x.FirstOrDefault(c => c.Number == ValueChannels.Speed), value: x.FirstOrDefault(c => c.Number == channel)))
            .Where(x => x.speed != null && x.value != null)
            .Select(x => new ChartPoint(x.speed!.Value, x.value!.Value));
    }

    /// <summary>
    /// A double-clicked run joins the list that the chart viewer opens.
    /// </summary>
    [RelayCommand]
    private void AddRunToList(RunViewModel run)
    {
        if (RunList.Any(x => x.FileName == run.FileName))
        {
            return;
        }

        RunList.Add(new RunDataViewModel(run));
        PublishRunList();
    }

    [RelayCommand]
    private void RemoveRunFromList(int index)
    {
        if (index < 0)
        {
            return;
        }

        RunList.RemoveAt(index);
        PublishRunList();
    }

    /// <summary>
    /// Sent on every change, so the chart viewer holds the list before it is opened.
    /// </summary>
    private void PublishRunList()
    {
        _messageBus.Publish(new RunListUpdated { RunList = RunList.ToList() });
    }

    [RelayCommand]
    private void OpenRunList()
    {
        // Sent again, since opening a base run in the viewer has replaced its runs since.
        PublishRunList();
        _applicationService.NavigateTo("chartviewer");
    }

    /// <summary>
    /// The base run is also the reference the run result draws under the next test.
    /// </summary>
    [RelayCommand]
    private void OpenAsBaseRun(RunViewModel run)
    {
        _baseRun = run;
        CompareToBaseRunCommand.NotifyCanExecuteChanged();
        _messageBus.Publish(new BaseRunSelected { BaseRun = run });
        _applicationService.NavigateTo("chartviewer", new ChartViewerViewModel.ChartViewerNavigationParameters { BaseRun = run });
    }

    [RelayCommand(CanExecute = nameof(CanCompareToBaseRun))]
    private void CompareToBaseRun(RunViewModel run)
    {
        _applicationService.NavigateTo("chartviewer", new ChartViewerViewModel.ChartViewerNavigationParameters { BaseRun = _baseRun!, CompareRun = run });
    }

    private bool CanCompareToBaseRun(RunViewModel run) => _baseRun != null;

    [RelayCommand]
    private void OpenAsTable(RunViewModel run)
    {
        RunDataViewModel runData = new RunDataViewModel(run);
        runData.CalculatedData = _runDataService.GetRunData(run.Entity).CalculatedData;
        _applicationService.NavigateTo("rundatatableviewer", runData);
    }

    /// <summary>
    /// The run's description, gear and TPS become the run info of the next test.
    /// </summary>
    [RelayCommand]
    private void CopyDescription(RunViewModel run)
    {
        _messageBus.Publish(new ChangeRunInfo { Description = run.Description, InternalDescription = run.InternalDescription, Gear = run.Gear, Tps = run.Tps });
    }

    [RelayCommand]
    private void UseAsDrivelineLosses(RunViewModel run)
    {
        _messageBus.Publish(new SetDriveLineLossesData { VehicleId = run.VehicleId, RunId = run.Id });
    }

    #endregion

    /// <summary>
    /// F2, Home and the nav bar open the screen with no parameters; it shows the chosen vehicle.
    /// </summary>
    public class DatabaseNavigationParameters
    {
    }
}
