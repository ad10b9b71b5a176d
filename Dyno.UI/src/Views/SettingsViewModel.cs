/*
 * Backs the settings screen by copying stored settings into section view models, tracking whether
 * any of them has edits, and writing everything back when the user saves. The constructor builds
 * or receives the section view models, fills them through LoadFromSettings, and only then
 * subscribes to their changes, so loading never counts as an edit. SelectedType picks the visible
 * section; its change hook and the activation hooks turn the calibration and chart sections'
 * Active flags on and off. Save writes the settings, persists them, saves the channel list,
 * publishes an event and resets every section's baseline, while UndoAll reloads from the stored
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using Notifications.Wpf.Core;
using Notifications.Wpf.Core.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.UI.Components;
using Dyno.UI.Components.Settings;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Dyno.Core;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;

namespace Dyno.UI.Views;

public partial class SettingsViewModel : ViewModelBase
{
    /// <summary>
    /// Services are injected once and kept for the page's lifetime; _settingsService.Settings is
    /// the shared object that both LoadFromSettings reads and SaveToSettings mutates.
    /// </summary>
    private readonly IApplicationService _applicationService;
    private readonly SettingsService _settingsService;
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly IPublisher _publisher;
    private readonly NotificationManager _notificationManager;

    /// <summary>
    /// The toolkit generates public observable properties from these fields, such as
    /// LoadcellCalibrationViewModel, keeping the field's lowercase "c" in the name.
    /// </summary>
    [ObservableProperty] private LoadCellCalibrationViewModel _loadcellCalibrationViewModel;
    [ObservableProperty] private RpmCalibrationViewModel _rpmCalibrationViewModel;
    [ObservableProperty] private SensorSettingsViewModel _sensorSettingsViewModel;
    [ObservableProperty] private ChannelConfigPanelViewModel _channelConfigPanelViewModel;
    /// <summary>
    /// Selects the visible section by exact, case-sensitive name. Each change raises
    /// PropertyChanged for all the derived *Selected flags and runs OnSelectedTypeChanged. The
    /// field initializer does not run that hook, so the starting "General" tab gets no Active or
    /// subscription changes from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GeneralSelected))]
    [NotifyPropertyChangedFor(nameof(StaticSettingsSelected))]
    [NotifyPropertyChangedFor(nameof(TransientSettingsSelected))]
    [NotifyPropertyChangedFor(nameof(DynamicSettingsSelected))]
    [NotifyPropertyChangedFor(nameof(BrakeControlSelected))]
    [NotifyPropertyChangedFor(nameof(LoadCellSelected))]
    [NotifyPropertyChangedFor(nameof(SaveCancelButtonsVisible))]
    [NotifyPropertyChangedFor(nameof(SensorsSelected))]
    [NotifyPropertyChangedFor(nameof(EngineRpmSelected))]
    [NotifyPropertyChangedFor(nameof(ServiceSelected))]
    [NotifyPropertyChangedFor(nameof(DynoSelected))]
    [NotifyPropertyChangedFor(nameof(AboutSelected))]
    [NotifyPropertyChangedFor(nameof(ChannelsConfigSelected))]
    [NotifyPropertyChangedFor(nameof(ChartSettingsSelected))]
    [NotifyPropertyChangedFor(nameof(TpsSelected))]
    private string _selectedType="General";
    /// <summary>
    /// Recomputed from the sections' IsChanged flags on each sub view model property change, and
    /// cleared after Save or UndoAll.
    /// </summary>
    [ObservableProperty] private bool _enableSaveButton;
    /// <summary>
    /// Starts true to match the initial "General" tab; OnSelectedTypeChanged recomputes it on every
    /// later tab switch.
    /// </summary>
    [ObservableProperty] private bool _saveCancelButtonsVisible = true;

    public SettingsViewModel(IApplicationService applicationService,
                             SettingsService settingsService,
                             LoadCellCalibrationViewModel loadCellCalibrationViewModel,
                             RpmCalibrationViewModel rpmCalibrationViewModel,
                             SensorSettingsViewModel sensorSettingsViewModel,
                             TpsCalibrationViewModel tpsCalibrationViewModel,
                             ChartSettingsViewModel chartSettingsViewModel,
                             AboutViewModel aboutViewModel,
                             ChannelConfigurationService channelConfigurationService,
                             HelpInfoService helpInfoService,
                             IPublisher publisher)
    {
        // The calibration, sensor, chart and about sections come from the container, while the
        // other sections are created here and are owned by this view model.
        _applicationService = applicationService;
        _settingsService = settingsService;
        this.LoadcellCalibrationViewModel = loadCellCalibrationViewModel;
        this.RpmCalibrationViewModel = rpmCalibrationViewModel;
        this.SensorSettingsViewModel = sensorSettingsViewModel;
        this.TpsCalibrationViewModel = tpsCalibrationViewModel;
        this.ChartSettingsViewModel = chartSettingsViewModel;
        this.AboutViewModel = aboutViewModel;
        this.GeneralViewModel = new GeneralViewModel();
        // Models are sorted by Code so the list is ordered and LoadFromSettings' fallback to
        // First() picks the lowest code.
        this.DynoViewModel = new DynoViewModel
        {
            DynoModels = _settingsService.DynoModels.OrderBy(x => x.Code).ToObservableCollection()
        };
        this.BrakeControlViewModel = new BrakeControlViewModel();
        this.StaticTestViewModel = new StaticTestViewModel();
        this.TransientTestViewModel = new TransientTestViewModel();
        // Only the dynamic test section needs the help service.
        this.DynamicTestViewModel = new DynamicTestViewModel(helpInfoService);
        _channelConfigurationService = channelConfigurationService;
        _publisher = publisher;

        // Toasts shown after saving appear in the top-right corner.
        _notificationManager = new(NotificationPosition.TopRight);

        ChannelConfigPanelViewModel = new();

        // Must run after all sections exist and before the handlers below are attached; otherwise
        // loading would call OnSubViewModelsPropertyChanged while some sections are still
        // unassigned.
        LoadFromSettings();

        // ChartSettingsViewModel is absent here on purpose of timing: it is subscribed only while
        // its tab is selected, in OnSelectedTypeChanged.
        GeneralViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;
        DynoViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;
        BrakeControlViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;
        StaticTestViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;
        TransientTestViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;
        DynamicTestViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;

        // The panel gets a new collection sorted by channel Number; SaveChannelConfiguration later
        // reads the same collection back.
        this.ChannelConfigPanelViewModel.Channels = _channelConfigurationService.ChannelsConfiguration.Channels.OrderBy(x=>x.Number).ToObservableCollection();
    }

    /// <summary>
    /// Ignores the sender and property name and rebuilds the flag from every section, so an edit in
    /// one section cannot hide pending edits in another. ChartSettingsViewModel.IsChanged is still
    /// checked even when this handler is not attached to it.
    /// </summary>
    private void OnSubViewModelsPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        EnableSaveButton = GeneralViewModel.IsChanged ||
                           DynoViewModel.IsChanged ||
                           BrakeControlViewModel.IsChanged ||
                           StaticTestViewModel.IsChanged ||
                           TransientTestViewModel.IsChanged ||
                           DynamicTestViewModel.IsChanged||
                           ChartSettingsViewModel.IsChanged ;
    }

    /// <summary>
    /// Called when the page is shown. Sensor-reading sections start listening, while TPS follows
    /// the current tab, so returning to a page left on "Tps" resumes it.
    /// </summary>
    protected override void OnActivated()
    {
        LoadcellCalibrationViewModel.Active = true;
        RpmCalibrationViewModel.Active = true;
        SensorSettingsViewModel.Active = true;
        TpsCalibrationViewModel.Active = TpsSelected;

        // NavigationParameters is set by whoever opens the page. "RpmCalibration" maps to the
        // "EngineRpm" tab; any other SubMenu, or none, keeps the current tab.
        if (NavigationParameters is not null)
        {
            switch (NavigationParameters.SubMenu)
            {
                case "RpmCalibration":
                    SelectedType = "EngineRpm";
                    break;
                case "ChartSettings":
                    SelectedType = "ChartSettings";
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Stops the live sections when the page is hidden. ChartSettingsViewModel keeps its Active
    /// state and subscription until the tab changes.
    /// </summary>
    protected override void OnDeactivated()
    {
        LoadcellCalibrationViewModel.Active = false;
        RpmCalibrationViewModel.Active = false;
        SensorSettingsViewModel.Active = false;
        TpsCalibrationViewModel.Active = false;
    }

    /// <summary>
    /// Read only in OnActivated, so it must be assigned before activation to take effect.
    /// </summary>
    public SettingsNavigationParameters? NavigationParameters { get; set; }
    public GeneralViewModel GeneralViewModel { get; set; }
    public DynoViewModel DynoViewModel { get; set; }
    public BrakeControlViewModel BrakeControlViewModel { get; set; }
    public StaticTestViewModel StaticTestViewModel { get; set; }
    public TransientTestViewModel TransientTestViewModel { get; set; }
    public DynamicTestViewModel DynamicTestViewModel { get; set; }
    public ChartSettingsViewModel ChartSettingsViewModel { get; set; }
    public AboutViewModel AboutViewModel { get; set; }
    public TpsCalibrationViewModel TpsCalibrationViewModel { get; set; }
    /// <summary>
    /// The null checks only guard the comparison. When SelectedType holds one of the fourteen known
    /// names exactly one flag is true; any other text leaves all false.
    /// </summary>
    public bool GeneralSelected => (SelectedType != null) && SelectedType == "General";
    public bool BrakeControlSelected => (SelectedType != null) && SelectedType == "BrakeControl";
    public bool StaticSettingsSelected => (SelectedType != null) && SelectedType == "StaticTest";
    public bool TransientSettingsSelected => (SelectedType != null) && SelectedType == "TransientTest";
    public bool DynamicSettingsSelected => (SelectedType != null) && SelectedType == "DynamicTest";
    public bool LoadCellSelected => (SelectedType != null) && SelectedType == "LoadCell";
    public bool SensorsSelected => (SelectedType != null) && SelectedType == "Sensors";
    public bool EngineRpmSelected => (SelectedType != null) && SelectedType == "EngineRpm";
    public bool ServiceSelected => (SelectedType != null) && SelectedType == "Service";
    public bool DynoSelected => (SelectedType != null) && SelectedType == "Dyno";
    public bool AboutSelected => (SelectedType != null) && SelectedType == "About";
    public bool ChannelsConfigSelected => (SelectedType != null) && SelectedType == "ChannelsConfig";
    public bool ChartSettingsSelected => (SelectedType != null) && SelectedType == "ChartSettings";
    public bool TpsSelected => (SelectedType != null) && SelectedType == "Tps";

    /// <summary>
    /// Attached string property that markup can set on any DependencyObject; GetKey and SetKey are
    /// the static accessor pair WPF looks up by name for attached properties.
    /// </summary>
    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
            name: "Key",
            propertyType: typeof(string),
            ownerType: typeof(SettingsViewModel),
            defaultMetadata: new PropertyMetadata(""));

    /// <summary>
    /// The cast assumes the stored value is a string, which registration enforces through
    /// propertyType.
    /// </summary>
    public static string GetKey(DependencyObject obj) => (string)obj.GetValue(KeyProperty);

    public static void SetKey(DependencyObject obj, string value) => obj.SetValue(KeyProperty, value);

    /// <summary>
    /// Generated partial hook, run by the SelectedType setter only when the value actually differs.
    /// Example: "Sensors" gives SaveCancelButtonsVisible true, while "Tps" or "About" gives false,
    /// since those sections do not take part in Save.
    /// </summary>
    partial void OnSelectedTypeChanged(string value)
    {
        SaveCancelButtonsVisible = value != "LoadCell" && value != "About" && value != "Service"  && value != "EngineRpm" && value != "Tps";
        // The TPS calibration listens to the live channels only while its tab is open.
        TpsCalibrationViewModel.Active = value == "Tps";
        // Entering the chart tab attaches the change handler once, and leaving removes it; because
        // the hook fires only on a real change, a repeated assignment of "ChartSettings" does not
        // attach it twice.
        if (value == "ChartSettings") {
            ChartSettingsViewModel.Active = true;
            ChartSettingsViewModel.PropertyChanged += OnSubViewModelsPropertyChanged;
        } else {
            ChartSettingsViewModel.PropertyChanged -= OnSubViewModelsPropertyChanged;
            ChartSettingsViewModel.Active = false;
        }
    }

    /// <summary>
    /// The toolkit generates SaveCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    private void Save()
    {
        // Settings are written and stored first, so OnSettingsChanged and the later event see the
        // new values.
        SaveToSettings();
        _applicationService.OnSettingsChanged();

        // These two sections save through their own methods rather than through SaveToSettings.
        SensorSettingsViewModel.OnSave();
        ChartSettingsViewModel.OnSave();
        SaveChannelConfiguration();

        // Published after the channel list is written, so subscribers see settings and channels
        // together.
        _publisher.Publish(new SettingsChangedByUser());

        // The saved values become the baseline, so the next property change enables Save only
        // for a new edit.
        GeneralViewModel.AcceptChanges();
        DynoViewModel.AcceptChanges();
        BrakeControlViewModel.AcceptChanges();
        StaticTestViewModel.AcceptChanges();
        TransientTestViewModel.AcceptChanges();
        DynamicTestViewModel.AcceptChanges();
        ChartSettingsViewModel.AcceptChanges();
        EnableSaveButton = false;
    }

    /// <summary>
    /// LoadFromSettings overwrites each section with the stored values and calls AcceptChanges on
    /// each, so their IsChanged flags drop back before the button is cleared.
    /// </summary>
    [RelayCommand]
    private void UndoAll()
    {
        LoadFromSettings();
        ChartSettingsViewModel.OnUndo();
        EnableSaveButton = false;
    }

    [RelayCommand]
    private void OpenLossesViewer()
    {
        // Navigation goes through the application service by route key; these commands change no
        // settings.
        _applicationService.NavigateTo("lossesviewer");
    }

    [RelayCommand]
    private void OpenAllChannelsData()
    {
        _applicationService.NavigateTo("allchannelsdata");
    }

    /// <summary>
    /// Each section is filled and then given AcceptChanges, which makes the loaded values the
    /// baseline that IsChanged compares against. Used by both the constructor and UndoAll.
    /// </summary>
    private void LoadFromSettings()
    {
        var settings = _settingsService.Settings;

        //====================================================  GENERAL  ====================================================
        GeneralViewModel.Theme = settings.ApplicationSettings.GetValueOrDefault(Constants.Theme, Constants.Dark);
        // Missing keys fall back to the literal defaults shown, so a settings file without these
        // entries still loads.
        GeneralViewModel.RealTimeView = settings.ApplicationSettings.GetValueOrDefault(Constants.RealTimeView, "1");
        // bool.Parse accepts only "true" or "false", ignoring case and surrounding spaces; any
        // other stored text throws here and stops the load.
        GeneralViewModel.EnableSecondWindow = bool.Parse(settings.ApplicationSettings.GetValueOrDefault(Constants.EnableSecondWindow, "false"));
        GeneralViewModel.RealTimeView2 = settings.ApplicationSettings.GetValueOrDefault(Constants.RealTimeView2, "1");
        GeneralViewModel.EnableLivePlotWindow = bool.Parse(settings.ApplicationSettings.GetValueOrDefault(Constants.EnableLivePlot, "false"));
        GeneralViewModel.AcceptChanges();

        //====================================================  DYNO  ====================================================
        var dynoModel = DynoViewModel.DynoModels.SingleOrDefault(x => x.Code == settings.DynoModel);
        if (dynoModel is not null)
        {
            DynoViewModel.SelectedDynoModel = dynoModel;
        }
        else
        {
            DynoViewModel.SelectedDynoModel = DynoViewModel.DynoModels.First();
        }
        DynoViewModel.RollerDiameter = settings.RollerDiameter;
        DynoViewModel.DynoInertia = settings.DynoInertia;
        DynoViewModel.AcceptChanges();

        //====================================================  BRAKECONTROL  ====================================================
        BrakeControlViewModel.BrakeControlMaxRpm = settings.BrakeControlMaxRpm;
        BrakeControlViewModel.BrakeControlMaxSpeed = settings.BrakeControlMaxSpeed;
        BrakeControlViewModel.BrakeControlMaxTorque = settings.BrakeControlMaxTorque;
        BrakeControlViewModel.BrakeControlMaxSlope = settings.BrakeControlMaxSlope;
        BrakeControlViewModel.AcceptChanges();

        //====================================================  STATIC TEST  ====================================================
        StaticTestViewModel.SettingsForSpeed = new StaticTestViewModel.StaticTestSettingsViewModel(settings.StaticTestSettingsForSpeed);
        StaticTestViewModel.SettingsForRpm = new StaticTestViewModel.StaticTestSettingsViewModel(settings.StaticTestSettingsForRpm);
        StaticTestViewModel.SelectedStaticControlMode = settings.StaticTestControlMode;
        // The mode must be set before this call, since it picks the speed or rpm
        // settings for that mode. AcceptChanges comes last so the switch itself is not counted as
        // a user change.
        StaticTestViewModel.SetCurrentTestSettings();
        StaticTestViewModel.AcceptChanges();

        //====================================================  TRANSIENT TEST  ====================================================
        TransientTestViewModel.SettingsForSpeed = new TransientTestViewModel.TransientTestSettingsViewModel(settings.TransientTestSettingsForSpeed);
        TransientTestViewModel.SettingsForRpm = new TransientTestViewModel.TransientTestSettingsViewModel(settings.TransientTestSettingsForRpm);
        TransientTestViewModel.SelectedTransientControlMode = settings.TransientTestControlMode;
        TransientTestViewModel.SetCurrentTestSettings();
        TransientTestViewModel.AcceptChanges();

        //====================================================  DYNAMIC TEST  ====================================================
        DynamicTestViewModel.DynamicTestSettings = new DynamicTestViewModel.DynamicTestSettingsViewModel(settings.DynamicTestSettings);
        DynamicTestViewModel.AcceptChanges();
    }

    /// <summary>
    /// Copies each section back into the shared settings object, then persists it. Booleans are
    /// written with ToString, giving "True" or "False", which bool.Parse in LoadFromSettings reads
    /// back.
    /// </summary>
    private void SaveToSettings()
    {
        //====================================================  GENERAL  ====================================================
        _settingsService.Settings.ApplicationSettings[Constants.Theme] = GeneralViewModel.Theme;
        _settingsService.Settings.ApplicationSettings[Constants.RealTimeView] = GeneralViewModel.RealTimeView;
        _settingsService.Settings.ApplicationSettings[Constants.EnableSecondWindow] = GeneralViewModel.EnableSecondWindow.ToString();
        _settingsService.Settings.ApplicationSettings[Constants.RealTimeView2] = GeneralViewModel.RealTimeView2;
        _settingsService.Settings.ApplicationSettings[Constants.EnableLivePlot] = GeneralViewModel.EnableLivePlotWindow.ToString();

        //====================================================  DYNO  ====================================================
        _settingsService.Settings.DynoModel = DynoViewModel.SelectedDynoModel.Code;
        _settingsService.Settings.RollerDiameter = DynoViewModel.RollerDiameter;
        _settingsService.Settings.DynoInertia = DynoViewModel.DynoInertia;
        // Loss coefficients are not edited directly; they are copied from the selected dyno model
        // whenever settings are saved.
        _settingsService.Settings.LossesCoefficients = DynoViewModel.SelectedDynoModel.LossesCoefficients;

        //====================================================  BRAKECONTROL  ====================================================
        _settingsService.Settings.BrakeControlMaxRpm = BrakeControlViewModel.BrakeControlMaxRpm;
        _settingsService.Settings.BrakeControlMaxSpeed = BrakeControlViewModel.BrakeControlMaxSpeed;
        _settingsService.Settings.BrakeControlMaxTorque = BrakeControlViewModel.BrakeControlMaxTorque;
        _settingsService.Settings.BrakeControlMaxSlope = BrakeControlViewModel.BrakeControlMaxSlope;

        //====================================================  STATIC TEST  ====================================================
        _settingsService.Settings.StaticTestSettingsForSpeed = StaticTestViewModel.SettingsForSpeed.ToStaticTestSettings();
        _settingsService.Settings.StaticTestSettingsForRpm = StaticTestViewModel.SettingsForRpm.ToStaticTestSettings();
        _settingsService.Settings.StaticTestControlMode = StaticTestViewModel.SelectedStaticControlMode;

        //====================================================  TRANSIENT TEST  ====================================================
        _settingsService.Settings.TransientTestSettingsForSpeed = TransientTestViewModel.SettingsForSpeed.ToTransientTestSettings();
        _settingsService.Settings.TransientTestSettingsForRpm = TransientTestViewModel.SettingsForRpm.ToTransientTestSettings();
        _settingsService.Settings.TransientTestControlMode = TransientTestViewModel.SelectedTransientControlMode;

        //====================================================  DYNAMIC TEST  ====================================================
        _settingsService.Settings.DynamicTestSettings = DynamicTestViewModel.DynamicTestSettings.ToDynamicTestSettings();

        // Persists only after every section has been copied, so the stored file holds one
        // consistent snapshot.
        _settingsService.StoreSettings();

        // ShowAsync is not awaited, so the toast appears while Save continues with the remaining
        // steps.
        _notificationManager.ShowAsync(new NotificationContent
        {
            Title = "Settings",
            Message = "Settings saved",
            Type= NotificationType.Success,
        });
    }

    private void SaveChannelConfiguration()
    {
        // Passes a List copy of the panel's current collection, in the channel-number order set
        // when it was loaded.
        _channelConfigurationService.UpdateChannelsConfiguration(this.ChannelConfigPanelViewModel.Channels.ToList());
    }

    /// <summary>
    /// Carries the sub-page request that OnActivated reads when the page is opened.
    /// </summary>
    public class SettingsNavigationParameters
    {
        /// <summary>
        /// Compared against "RpmCalibration" and "ChartSettings"; other values select no tab.
        /// </summary>
        public string SubMenu { get; set; }
    }
}
