using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Models;
using Dyno.UI.Services;
using System.Windows;

namespace Dyno.UI.Views;

/// <summary>
/// The screen that drives the engine: it starts and stops the chosen test, the manual logging, and
/// sets the brake's control mode; it shows the requested setpoint, the test's state and the
/// indicators panel.
/// Messages receivable:
/// <see cref="StaticPowerTestStarted"/>, <see cref="StaticPowerTestUpdated"/>, <see cref="StaticPowerTestFinished"/> (same for dynamic and transient),
/// <see cref="LossesMeasurementStarted"/>, <see cref="LossesMeasurementStopped"/>, <see cref="LoggingStarted"/>, <see cref="LoggingStopped"/>,
/// <see cref="BrakeControlModeChanged"/>, <see cref="RemoteControlCommandReceived"/>, <see cref="RunInfoChanged"/>,
/// <see cref="UpdateUiChannels"/> while shown
/// Messages publishable:
/// Start/Stop of each test, <see cref="StartLossesMeasurement"/>, <see cref="StopLossesMeasurement"/>, <see cref="StartLogging"/>,
/// <see cref="StopLogging"/>, <see cref="ChangeRunInfo"/>, <see cref="ResetTimeChannel"/>, <see cref="ChangeBrakeControlMode"/>
/// </summary>
public partial class RealTimeViewModel : ViewModelBase
{
    private readonly IApplicationService _applicationService;
    private readonly MessageBus _messageBus;
    private readonly SettingsService _settingsService;
    private bool _showingEngineState;

    [ObservableProperty]
    private IndicatorsPanelViewModel _indicatorsPanelViewModel;

    [ObservableProperty]
    private int _viewType = 1;

    [ObservableProperty]
    private TestType _testType = TestType.Dynamic;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TestIdle))]
    [NotifyCanExecuteChangedFor(nameof(StartTestCommand), nameof(StopTestCommand), nameof(StartLoggingCommand), nameof(StopLoggingCommand))]
    private bool _testRunning;

    [ObservableProperty]
    private string _testStatus = "";

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private string _instructionMessage = "";

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartLoggingCommand), nameof(StopLoggingCommand))]
    private bool _loggingActive;

    [ObservableProperty]
    private string _loggingStatus = "";

    [ObservableProperty]
    private BrakeControlMode _brakeControlMode;

    /// <summary>
    /// The requested setpoint (channel 24, %) the engine uses; it comes from the bench's DAQ
    /// setpoint input, the operator's hand controller, so the screen only shows it.
    /// </summary>
    [ObservableProperty]
    private decimal _setpoint;

    [ObservableProperty]
    private string _runDescription = "";

    [ObservableProperty]
    private int _gear;

    [ObservableProperty]
    private int _tps = 100;

    public RealTimeViewModel()
    {
    }

    /// <summary>
    /// The test, logging, brake and remote events are received from construction on, so the state
    /// stays right while another screen is shown and the remote's button works from any screen.
    /// </summary>
    public RealTimeViewModel(IApplicationService applicationService, MessageBus messageBus, SettingsService settingsService, IndicatorsPanelViewModel indicatorsPanelViewModel)
    {
        _applicationService = applicationService;
        _messageBus = messageBus;
        _settingsService = settingsService;
        IndicatorsPanelViewModel = indicatorsPanelViewModel;
        IndicatorsPanelViewModel.ParentId = nameof(RealTimeViewModel);

        _messageBus.RegisterHandler<StaticPowerTestStarted>(e => OnTestStarted(e.StatusMessage, e.InstructionMessage), this);
        _messageBus.RegisterHandler<DynamicPowerTestStarted>(e => OnTestStarted(e.StatusMessage, e.InstructionMessage), this);
        _messageBus.RegisterHandler<TransientPowerTestStarted>(e => OnTestStarted(e.StatusMessage, e.InstructionMessage), this);
        _messageBus.RegisterHandler<LossesMeasurementStarted>(e => OnTestStarted(e.StatusMessage, e.InstructionMessage), this);
        _messageBus.RegisterHandler<StaticPowerTestUpdated>(OnStaticPowerTestUpdated, this);
        _messageBus.RegisterHandler<DynamicPowerTestUpdated>(e => OnTestUpdated(e.Status.ToString(), e.StatusMessage, e.InstructionMessage), this);
        _messageBus.RegisterHandler<TransientPowerTestUpdated>(e => OnTestUpdated(e.Status.ToString(), e.StatusMessage, e.InstructionMessage), this);
        _messageBus.RegisterHandler<StaticPowerTestFinished>(e => OnTestFinished(e, e.StatusMessage, e.InstructionMessage, e.TestData.Any()), this);
        _messageBus.RegisterHandler<DynamicPowerTestFinished>(e => OnTestFinished(e, e.StatusMessage, e.InstructionMessage, e.TestData.Any()), this);
        _messageBus.RegisterHandler<TransientPowerTestFinished>(e => OnTestFinished(e, e.StatusMessage, e.InstructionMessage, e.TestData?.Any() == true), this);
        _messageBus.RegisterHandler<LossesMeasurementStopped>(e => OnTestFinished(e, "Losses measurement done", "", e.LossesData.Count > 0), this);
        _messageBus.RegisterHandler<LoggingStarted>(_ => OnUi(() => { LoggingActive = true; LoggingStatus = $"Logging since {DateTime.Now:HH:mm:ss}"; }), this);
        _messageBus.RegisterHandler<LoggingStopped>(e => OnUi(() => { LoggingActive = false; LoggingStatus = $"Log saved: {e.LogFileName}"; }), this);
        _messageBus.RegisterHandler<BrakeControlModeChanged>(OnEngineBrakeControlModeChanged, this);
        _messageBus.RegisterHandler<RemoteControlCommandReceived>(OnRemoteControlCommandReceived, this);
        _messageBus.RegisterHandler<RunInfoChanged>(e => OnUi(() => { RunDescription = e.Description ?? ""; Gear = e.Gear; Tps = e.Tps; }), this);
    }

    public class RealTimeViewModelNavigationParameters
    {
        /// <summary>
        /// Null keeps the test chosen on the screen.
        /// </summary>
        public TestType? TestType { get; set; }
        public bool ResetTimeChannel { get; set; } = true;
    }

    public IEnumerable<TestType> TestTypes { get; } = [TestType.Static, TestType.Dynamic, TestType.Transient, TestType.Losses];
    public IEnumerable<BrakeControlMode> BrakeControlModes { get; } = Enum.GetValues<BrakeControlMode>();
    public bool TestIdle => !TestRunning;

    /// <summary>
    /// Takes the test type and the time channel reset that Home and the run result ask for; no
    /// parameter (nav bar, F3) just shows the screen. Refuses, and says why, what the engine
    /// cannot do: another test while one runs, or a test it cannot run or save.
    /// </summary>
    public bool OnNavigating(object? param)
    {
        if (param is not RealTimeViewModelNavigationParameters parameters)
        {
            return true;
        }

        if (parameters.TestType is TestType testType)
        {
            if (TestRunning && testType != TestType)
            {
                Tell($"The {TestType} test runs: stop it before starting another.");
                return false;
            }

            var reason = WhyNot(testType);
            if (reason != null)
            {
                Tell(reason);
                return false;
            }
            TestType = testType;
        }

        if (parameters.ResetTimeChannel && !TestRunning)
        {
            _messageBus.Publish(new ResetTimeChannel());
        }
        return true;
    }

    protected override void OnActivated()
    {
        IndicatorsPanelViewModel.ViewNumber = ViewType;
        IndicatorsPanelViewModel.Active = true;
        _messageBus.RegisterHandler<UpdateUiChannels>(OnUpdateUiChannels, this);
    }

    protected override void OnDeactivated()
    {
        IndicatorsPanelViewModel.Active = false;
        _messageBus.UnregisterHandler<UpdateUiChannels>(this);
    }

    private void OnUpdateUiChannels(UpdateUiChannels evt)
    {
        if (evt.UpdateRate == PresentationUpdateRate.Normal && evt.Dictionary.TryGetValue(ValueChannels.RequestedSetpoint, out var requested))
        {
            OnUi(() => Setpoint = requested.Value);
        }
    }

    partial void OnViewTypeChanged(int value)
    {
        IndicatorsPanelViewModel.ChangeView(value);
    }

    [RelayCommand(CanExecute = nameof(TestIdle))]
    private void StartTest()
    {
        var reason = WhyNot(TestType);
        if (reason != null)
        {
            Tell(reason);
            return;
        }
        if (!PublishRunInfo())
        {
            return;
        }

        TestRunning = true;
        Progress = 0;
        TestStatus = $"{TestType} test starting";
        Message start = TestType switch
        {
            TestType.Static => new StartStaticPowerTest(),
            TestType.Dynamic => new StartDynamicPowerTest(),
            TestType.Transient => new StartTransientPowerTest(),
            _ => new StartLossesMeasurement()
        };
        _messageBus.Publish(start);
    }

    [RelayCommand(CanExecute = nameof(TestRunning))]
    private void StopTest()
    {
        Message stop = TestType switch
        {
            TestType.Static => new StopStaticPowerTest(),
            TestType.Dynamic => new StopDynamicPowerTest(),
            TestType.Transient => new StopTransientPowerTest(),
            _ => new StopLossesMeasurement()
        };
        _messageBus.Publish(stop);
    }

    /// <summary>
    /// A test records its own log, and manual logging started before it runs on after it.
    /// </summary>
    private bool CanStartLogging() => !LoggingActive && !TestRunning;
    private bool CanStopLogging() => LoggingActive && !TestRunning;

    [RelayCommand(CanExecute = nameof(CanStartLogging))]
    private void StartLogging()
    {
        var settings = _settingsService.Settings;
        if (settings.SelectedVehicleId == null || settings.SelectedSessionId == null)
        {
            Tell("Choose a vehicle and a session in the database (F2) first: the log is saved under them.");
            return;
        }
        if (!PublishRunInfo())
        {
            return;
        }
        _messageBus.Publish(new StartLogging());
    }

    [RelayCommand(CanExecute = nameof(CanStopLogging))]
    private void StopLogging()
    {
        _messageBus.Publish(new StopLogging());
    }

    /// <summary>
    /// The user's mode goes to the engine; the engine's own changes (a test taking the brake) are
    /// only shown.
    /// </summary>
    partial void OnBrakeControlModeChanged(BrakeControlMode value)
    {
        if (!_showingEngineState)
        {
            _messageBus.Publish(new ChangeBrakeControlMode { Mode = value });
        }
    }

    /// <summary>
    /// What a test or the engine needs that is missing, or null when the test can run: the run is
    /// saved under the selected vehicle and session, and the static and transient tests hold the
    /// brake in rpm or speed.
    /// </summary>
    private string? WhyNot(TestType testType)
    {
        var settings = _settingsService.Settings;
        if (!TestTypes.Contains(testType))
        {
            return $"{testType} is not a test: start logging instead.";
        }
        if (settings.SelectedVehicleId == null || settings.SelectedSessionId == null)
        {
            return "Choose a vehicle and a session in the database (F2) first: the run is saved under them.";
        }
        var mode = testType == TestType.Static ? settings.StaticTestControlMode : settings.TransientTestControlMode;
        if (testType is TestType.Static or TestType.Transient && mode is not (BrakeControlMode.Rpm or BrakeControlMode.Speed))
        {
            return $"The {testType} test holds the brake in Rpm or Speed mode, not {mode}: change it in the settings.";
        }
        var transient = mode == BrakeControlMode.Rpm ? settings.TransientTestSettingsForRpm : settings.TransientTestSettingsForSpeed;
        if (testType == TestType.Transient && transient.Acceleration == null && !(transient.SweepTime > 0))
        {
            return "The transient test needs an acceleration or a sweep time: set one in the settings.";
        }
        return null;
    }

    /// <summary>
    /// The run is saved with the run info the engine holds when it ends, so a missing description is
    /// asked before the start.
    /// </summary>
    private bool PublishRunInfo()
    {
        if (string.IsNullOrWhiteSpace(RunDescription))
        {
            var dialogViewModel = new MissingRunInfoDialogViewModel(_messageBus)
            {
                ShowRequiredRunInfo = true,
                ShowWarningMessage = true,
                WarningMessage = "The run has no description: it is saved under the one given here."
            };
            new MissingRunInfoDialog { DataContext = dialogViewModel, Owner = Application.Current.MainWindow }.ShowDialog();
            if (!dialogViewModel.Result)
            {
                return false;
            }
            RunDescription = dialogViewModel.RunInfo;
        }

        _messageBus.Publish(new ChangeRunInfo { Description = RunDescription, Gear = Gear, Tps = Tps });
        return true;
    }

    private void OnTestStarted(string? statusMessage, string? instructionMessage)
    {
        OnUi(() =>
        {
            TestRunning = true;
            TestStatus = $"{TestType} test running";
            StatusMessage = statusMessage ?? "";
            InstructionMessage = instructionMessage ?? "";
        });
    }

    private void OnStaticPowerTestUpdated(StaticPowerTestUpdated evt)
    {
        var steps = _settingsService.Settings.StaticTestControlMode == BrakeControlMode.Rpm
            ? _settingsService.Settings.StaticTestSettingsForRpm.NumberOfSteps
            : _settingsService.Settings.StaticTestSettingsForSpeed.NumberOfSteps;
        OnTestUpdated($"Step {evt.CurrentStep} of {steps}", evt.StatusMessage, evt.InstructionMessage);
        OnUi(() => Progress = 100.0 * evt.CurrentStep / steps);
    }

    private void OnTestUpdated(string status, string? statusMessage, string? instructionMessage)
    {
        OnUi(() =>
        {
            TestStatus = status;
            StatusMessage = statusMessage ?? StatusMessage;
            InstructionMessage = instructionMessage ?? InstructionMessage;
        });
    }

    /// <summary>
    /// The engine has saved the run by now; its result is shown when this screen is up and there
    /// is data to show.
    /// </summary>
    private void OnTestFinished(Message finished, string? statusMessage, string? instructionMessage, bool hasData)
    {
        OnUi(() =>
        {
            TestRunning = false;
            Progress = 100;
            TestStatus = $"{TestType} test ended";
            StatusMessage = statusMessage ?? "";
            InstructionMessage = instructionMessage ?? "";
            if (Active && hasData)
            {
                _applicationService.NavigateTo("runresult", finished);
            }
        });
    }

    private void OnEngineBrakeControlModeChanged(BrakeControlModeChanged evt)
    {
        OnUi(() => ShowEngineState(() => BrakeControlMode = evt.Mode));
    }

    /// <summary>
    /// The remote's test button starts the chosen test when none runs, and stops it when one runs.
    /// </summary>
    private void OnRemoteControlCommandReceived(RemoteControlCommandReceived evt)
    {
        if (!evt.TestButtonClicked)
        {
            return;
        }
        OnUi(() =>
        {
            if (TestRunning)
            {
                StopTest();
            }
            else
            {
                StartTest();
            }
        });
    }

    private void ShowEngineState(Action show)
    {
        _showingEngineState = true;
        try
        {
            show();
        }
        finally
        {
            _showingEngineState = false;
        }
    }

    private void Tell(string message)
    {
        OnUi(() =>
        {
            StatusMessage = message;
            MessageBox.Show(message, "Real time", MessageBoxButton.OK, MessageBoxImage.Warning);
        });
    }

    private static void OnUi(Action action) => Application.Current.Dispatcher.Invoke(action);
}
