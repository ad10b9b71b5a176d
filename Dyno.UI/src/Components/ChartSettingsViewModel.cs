/*
 * Edits the chart settings held in a ChartConfiguration. On activation it fills two
 * ChannelsChartPropertiesViewModel instances, one for the main chart and one for the additional
 * chart, with channel lists and axis choices. It then loads run colors, preset names and the
 * selected preset's chart sets. Selecting a different preset reloads both charts from that set and
 * resets change tracking. Property changes from either chart and from each run color are raised
 * again as this view model's own. OnSave writes the edits back and persists them, OnUndo rereads
 * the stored configuration, and AddView/AddViewOk copy the current charts into a named preset.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.UI.Configuration;
using Dyno.Core.Configuration;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Dyno.UI.Helpers;
using Dyno.UI.Views;


namespace Dyno.UI.Components;

public partial class ChartSettingsViewModel : ChangeTrackingViewModel
{
    /// <summary>
    /// Only the three-argument constructor assigns these services; the parameterless constructor
    /// leaves them null.
    /// </summary>
    private readonly HelpInfoService _helpInfoService;
    private readonly ChartConfigurationService _chartConfigurationService;
    private readonly ChannelConfigurationService _channelConfigurationService;

    #region Observable Properties

    [ObservableProperty]
    private string _selectedItem;

    [ObservableProperty]
    private bool _enableAdditionalChart = true;

    [ObservableProperty]
    private bool _lineColorsEnabled;

    [ObservableProperty]
    private string _selectedPreset;

    [ObservableProperty]
    private List<ChannelConfiguration> _channels = new List<ChannelConfiguration>();

    [ObservableProperty]
    private bool _propertiesBoxVisible;

    [ObservableProperty]
    private bool _showPresetSaveAsBox;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddViewOkCommand))]
    private string _presetName;

    [ObservableProperty]
    private ObservableCollection<RunColor> _runColors;

    [ObservableProperty]
    private ObservableCollection<string> _presets = new();

    #endregion

    public ChannelsChartPropertiesViewModel MainChannelsChartProperties { get; set; } = new();
    public ChannelsChartPropertiesViewModel AdditionalChannelsChartProperties { get; set; } = new();


    [ObservableProperty]
    public ObservableCollection<RunDataViewModel> _runs = new ObservableCollection<RunDataViewModel>();


    /// <summary>
    /// Name of the preset whose sets are currently loaded into the two chart editors;
    /// OnSelectedPresetChanged compares against it to skip reloading the same preset.
    /// </summary>
    private string _activeSet;
    public ChartConfiguration ChartConfiguration { get; set; }

    public ChartSettingsViewModel()
    {
    }

    public ChartSettingsViewModel(HelpInfoService helpInfoService, ChartConfigurationService chartConfigurationService, ChannelConfigurationService channelConfigurationService)
    {
        _helpInfoService = helpInfoService;
        _chartConfigurationService = chartConfigurationService;
        _channelConfigurationService = channelConfigurationService;
    }

    /// <summary>
    /// The help buttons pass the help key as the command parameter.
    /// </summary>
    [RelayCommand]
    private void ShowHelpInfo(string key) => _helpInfoService.ShowHelpInfo(key);

    protected override void OnActivated()
    {
        // One name-sorted list instance is handed to both chart editors, so both offer the same
        // channels in the same order.
        Channels = _channelConfigurationService.ChannelsConfiguration.Channels.OrderBy(x => x.Name).ToList();

        MainChannelsChartProperties.FullPropertiesMode = true;
        MainChannelsChartProperties.Channels = Channels;
        // X-axis choices are limited to the speed, engine RPM and time channels.
        MainChannelsChartProperties.XChannels = _channelConfigurationService.ChannelsConfiguration.Channels.Where(x => x.Number == ValueChannels.Speed || x.Number == ValueChannels.EngineRPM || x.Number == ValueChannels.Time).OrderBy(x => x.Name).ToList();
        // Single throws if the configured channels contain no speed channel or more than one.
        MainChannelsChartProperties.SelectedXAxisChannel = MainChannelsChartProperties.XChannels.Single(x => x.Number == ValueChannels.Speed);
        MainChannelsChartProperties.RunLinePatterns = ChartLineConfiguration.DefaultChartLinePatterns;
        MainChannelsChartProperties.YAxesConfiguration = new ObservableCollection<ChartViewerViewModel.ChartYAxisConfiguration>
        {
            new ChartViewerViewModel.ChartYAxisConfiguration { Number = 1, Name = "Left" },
            new ChartViewerViewModel.ChartYAxisConfiguration { Number = 2, Name = "Right" }
        };

        // Only the main chart lets the user pick an X-axis channel.
        AdditionalChannelsChartProperties.CanChangeXAxis = false;
        AdditionalChannelsChartProperties.FullPropertiesMode = true;
        AdditionalChannelsChartProperties.Channels = Channels;
        AdditionalChannelsChartProperties.RunLinePatterns = ChartLineConfiguration.DefaultChartLinePatterns;
        AdditionalChannelsChartProperties.YAxesConfiguration = new ObservableCollection<ChartViewerViewModel.ChartYAxisConfiguration>
        {
            new ChartViewerViewModel.ChartYAxisConfiguration { Number = 1, Name = "Left" },
            new ChartViewerViewModel.ChartYAxisConfiguration { Number = 2, Name = "Right" }
        };


        // The line-color flag is global to the configuration rather than per preset, so the same
        // value is pushed into both chart editors.
        ChartConfiguration = _chartConfigurationService.GetConfiguration();
        LineColorsEnabled = ChartConfiguration.LineColorsEnabled;
        MainChannelsChartProperties.LineColorsEnabled = LineColorsEnabled;
        AdditionalChannelsChartProperties.LineColorsEnabled = LineColorsEnabled;

        LoadAllFromChartConfiguration();
    }

    private void LoadAllFromChartConfiguration()
    {
        RunColors = ChartConfiguration.RunColors.Select(x => new RunColor(x)).ToObservableCollection();

        Presets = ChartConfiguration.Sets.Keys.ToObservableCollection();
        SelectedPreset = ChartConfiguration.SelectedSet;
        // Called explicitly because setting SelectedPreset loads nothing when the name equals
        // _activeSet. On undo the same preset must still be reread from the freshly loaded
        // configuration.
        LoadSetFromConfiguration(ChartConfiguration.SelectedSet);
    }

    private void LoadSetFromConfiguration(string preset)
    {
        // The indexer throws KeyNotFoundException if the preset name is not a key of Sets.
        var configSet = ChartConfiguration.Sets[preset];
        MainChannelsChartProperties.UpdateFromChartConfigurationSet(configSet.MainChart);
        AdditionalChannelsChartProperties.UpdateFromChartConfigurationSet(configSet.AdditionalChart);

        EnableAdditionalChart = configSet.AdditionalChartEnabled;

        // Accepting changes after the values are loaded makes them the baseline, so loading a
        // preset does not itself count as an unsaved edit.
        AcceptChanges();
        MainChannelsChartProperties.AcceptChanges();
        AdditionalChannelsChartProperties.AcceptChanges();

        // Removing the handlers before adding them keeps repeated loads from attaching
        // OnChartPropertiesChanged more than once per chart.
        MainChannelsChartProperties.PropertyChanged -= OnChartPropertiesChanged;
        AdditionalChannelsChartProperties.PropertyChanged -= OnChartPropertiesChanged;
        MainChannelsChartProperties.PropertyChanged += OnChartPropertiesChanged;
        AdditionalChannelsChartProperties.PropertyChanged += OnChartPropertiesChanged;

        _activeSet = preset;
    }

    /// <summary>
    /// Any property change except a selection change marks the settings as modified.
    /// </summary>
    protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SelectedItem))
        {
            return;
        }
        IsChanged = true;
    }

    private void OnChartPropertiesChanged(object sender, PropertyChangedEventArgs e)
    {
        // Raises the chart editor's property name as a change on this view model, so chart edits
        // count as modifications here too.
        OnPropertyChanged(e.PropertyName);
    }

    public void OnSave()
    {
        // Save and undo are ignored while this view model is not active.
        if (!Active)
        {
            return;
        }

        ChartConfiguration.UpdateRunColors(RunColors);
        ChartConfiguration.LineColorsEnabled = LineColorsEnabled;
        ChartConfiguration.SelectedSet = SelectedPreset;
        // The edits are written into the selected preset; Sets must already contain SelectedPreset
        // or the indexer throws.
        ChartConfiguration.Sets[SelectedPreset].MainChart = MainChannelsChartProperties.ToChartConfigurationSet();
        ChartConfiguration.Sets[SelectedPreset].AdditionalChart = AdditionalChannelsChartProperties.ToChartConfigurationSet();
        ChartConfiguration.Sets[SelectedPreset].AdditionalChartEnabled = EnableAdditionalChart;
        // The configuration is stored first and then backed up, both from the same in-memory
        // object.
        _chartConfigurationService.Store(ChartConfiguration);
        _chartConfigurationService.Backup(ChartConfiguration);
    }

    public void OnUndo()
    {
        if (!Active)
        {
            return;
        }
        // Discards unsaved edits by rereading the configuration and rebuilding colors, presets and
        // both charts from it.
        ChartConfiguration = _chartConfigurationService.GetConfiguration();
        LoadAllFromChartConfiguration();
    }


    private void Runs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Attaches RunsItemChanged to every run in Runs each time the collection changes.
        foreach (var r in Runs)
        {
            r.PropertyChanged += RunsItemChanged;
        }
    }

    private void RunsItemChanged(object sender, PropertyChangedEventArgs e)
    {
        if (Runs.Count == 0)
        {
            return;
        }
    }

    private void OnRunColorChanged(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(e.PropertyName);
    }

    /// <summary>
    /// A null selection, as can occur while the Presets collection is replaced, and a reselection
    /// of the loaded preset both leave the charts untouched.
    /// </summary>
    partial void OnSelectedPresetChanged(string value)
    {
        if (value == null || value == _activeSet)
        {
            return;
        }

        LoadSetFromConfiguration(value);
    }

    partial void OnRunColorsChanged(ObservableCollection<RunColor> value)
    {
        // Each RunColor of a newly assigned collection is watched so that color edits are raised
        // again through OnRunColorChanged.
        foreach (var runColor in value)
        {
            runColor.PropertyChanged += OnRunColorChanged;
        }
    }

    [RelayCommand]
    private void AddView()
    {
        // Clearing the name also disables the OK command until a non-blank name is typed.
        PresetName = string.Empty;
        ShowPresetSaveAsBox = true;
    }

    [RelayCommand(CanExecute = nameof(CanAddViewOk))]
    private void AddViewOk()
    {
        // An existing preset with the same name is overwritten with the current chart settings
        // rather than rejected.
        if (!ChartConfiguration.Sets.ContainsKey(PresetName))
        {
            ChartConfiguration.Sets[PresetName] = new ChartsConfigurationSet();
        }

        ChartConfiguration.Sets[PresetName].MainChart = MainChannelsChartProperties.ToChartConfigurationSet();
        ChartConfiguration.Sets[PresetName].AdditionalChart = AdditionalChannelsChartProperties.ToChartConfigurationSet();
        ChartConfiguration.Sets[PresetName].AdditionalChartEnabled = EnableAdditionalChart;

        // Presets is rebuilt from the keys so a new name appears. Selecting it loads the set just
        // written, which resets change tracking, unless it is already the active preset. The
        // preset is kept only in memory until OnSave stores it.
        Presets = ChartConfiguration.Sets.Keys.ToObservableCollection();
        SelectedPreset = PresetName;
        ShowPresetSaveAsBox = false;
    }

    private bool CanAddViewOk()
    {
        // Names that are empty or only whitespace cannot be confirmed.
        return !string.IsNullOrWhiteSpace(PresetName);
    }
}
