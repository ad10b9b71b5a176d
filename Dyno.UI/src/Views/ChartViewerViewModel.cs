/*
 * Shows recorded runs on a main chart and an additional chart, built from per-chart line and axis
 * settings that are kept in named presets. OnActivated sets up the runs, channels, palette and
 * preset, then calls GenerateChartData and RedrawChart. Later changes follow the same two steps:
 * run visibility, palette colours, editor properties, preset choice, recalculation, opening a file
 * and clearing. GenerateChartData picks a path from _lossesMeasurementMode, which is fixed on
 * activation. That path either builds one line per enabled line configuration for each visible
 * run, or plots measured driveline losses with a fitted polynomial. ChartConfiguration is loaded
 * in OnActivated and must be in place before any preset command or chart regeneration runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Wpf.Controls;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Components;
using Dyno.UI.Configuration;
using Dyno.UI.Eventing;
using Dyno.UI.Eventing.Events;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Services;

namespace Dyno.UI.Views
{
    public partial class ChartViewerViewModel : ViewModelBase
    {
        /// <summary>
        /// The service fields are set only by the constructor that takes parameters.
        /// </summary>
        private readonly IApplicationService _applicationService;
        private readonly TestFileService _testFileService;
        private readonly LogFileService _logFileService;
        private readonly RunDataService _runDataService;
        private readonly ChannelConfigurationService _channelConfigurationService;
        private readonly ChannelCalculationService _channelCalculationService;
        private readonly ChartConfigurationService _chartConfigurationService;

        /// <summary>
        /// Holds the user-editable settings for the main chart: channels, X channel, line
        /// configurations and axis settings. MainChartProperties holds what is actually drawn from
        /// them.
        /// </summary>
        public ChannelsChartPropertiesViewModel MainChannelsChartProperties { get; set; } =
            new ChannelsChartPropertiesViewModel();

        /// <summary>
        /// Holds the editor settings for the additional chart. Its X values still come from the
        /// main chart's selected X channel.
        /// </summary>
        public ChannelsChartPropertiesViewModel AdditionalChannelsChartProperties { get; set; } =
            new ChannelsChartPropertiesViewModel();

        /// <summary>
        /// Receives the generated lines and the axis ranges of the main chart on every
        /// GenerateChartData.
        /// </summary>
        public ChartProperties MainChartProperties { get; set; } = new ChartProperties();

        public ChartProperties AdditionalChartProperties { get; set; } = new ChartProperties();


        /// <summary>
        /// Loaded from the selected preset and written back by both save commands.
        /// </summary>
        [ObservableProperty] private bool _enableAdditionalChart = true;

        /// <summary>
        /// When true, each line takes its own configured colour and is drawn solid. When false, a
        /// line takes its run's colour and its line pattern's dashes, so the runs are told apart by
        /// colour.
        /// </summary>
        [ObservableProperty] private bool _lineColorsEnabled;

        /// <summary>
        /// Sorted by name. Line names are looked up by channel number with Single, so each enabled
        /// line's channel number must appear exactly once here.
        /// </summary>
        [ObservableProperty] private List<ChannelConfiguration> _channels = new List<ChannelConfiguration>();

        /// <summary>
        /// Mirrors the keys of ChartConfiguration.Sets and is rebuilt after a Save As.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _presets = new ObservableCollection<string>();
        /// <summary>
        /// Assigning this runs OnSelectedPresetChanged.
        /// </summary>
        [ObservableProperty] private string _selectedPreset;

        [ObservableProperty] private bool _propertiesBoxVisible;
        [ObservableProperty] private bool _showPresetSaveAsBox;
        /// <summary>
        /// Each keystroke re-evaluates CanSavePresetOk, so OK stays disabled until a non-blank name
        /// is typed.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SavePresetOkCommand))] private string _presetName;

        /// <summary>
        /// The whole collection can be replaced (see OnRunColorChanged); OnRunsChanged hooks the
        /// replacement.
        /// </summary>
        [ObservableProperty] public ObservableCollection<RunDataViewModel> _runs = new ObservableCollection<RunDataViewModel>();

        /// <summary>
        /// The palette that runs take their colours from. Setting it hooks every entry's
        /// ColorChanged event in OnRunColorsChanged.
        /// </summary>
        [ObservableProperty] private ObservableCollection<RunColor> _runColors;

        /// <summary>
        /// True while the main chart's line configurations are the built-in losses pair, so
        /// SetLinesConfigurationForLosses does not rebuild them each time.
        /// </summary>
        private bool _linesConfigurationForLosses = false;
        /// <summary>
        /// Fixed on each activation. It selects the losses paths for line configurations, axes and
        /// chart generation.
        /// </summary>
        private bool _lossesMeasurementMode = false;
        /// <summary>
        /// Holds the curve of the run being drawn in losses mode and is replaced for each visible
        /// run.
        /// </summary>
        private Polynomial _polynomial;

        /// <summary>
        /// Leaves every service field null, so members that call a service need the other
        /// constructor.
        /// </summary>
        public ChartViewerViewModel()
        {
        }

        /// <summary>
        /// Both charts start with the legend box and measurement turned on and one Y axis each.
        /// </summary>
        public ChartViewerViewModel(IApplicationService applicationService,
            TestFileService testFileService,
            LogFileService logFileService, RunDataService runDataService,
            ChannelConfigurationService channelConfigurationService,
            ChannelCalculationService channelCalculationService,
            ChartConfigurationService chartConfigurationService,
            SettingsService settingsService, MessageBus messageBus)
        {
            _applicationService = applicationService;
            _testFileService = testFileService;
            _logFileService = logFileService;
            _runDataService = runDataService;
            _channelConfigurationService = channelConfigurationService;
            _channelCalculationService = channelCalculationService;
            _chartConfigurationService = chartConfigurationService;

            MainChartProperties.ShowLegendsBox = true;
            MainChartProperties.EnableMeasurement = true;
            MainChartProperties.YAxes.Add(new ChartYAxis(2, 0, 100));

            AdditionalChartProperties.ShowLegendsBox = true;
            AdditionalChartProperties.EnableMeasurement = true;
            AdditionalChartProperties.YAxes.Add(new ChartYAxis(2, 0, 100));

            // This hooks only the initial collection; a collection assigned later is hooked in
            // OnRunsChanged.
            Runs.CollectionChanged += Runs_CollectionChanged;

            // Run lists published on the message bus replace the current runs; see
            // OnRunListUpdated.
            messageBus.RegisterHandler<RunListUpdated>(OnRunListUpdated, this);
        }

        protected override void OnActivated()
        {
            // Runs opened from the database (a base run and the run compared to it) replace the
            // list; navigating without them keeps the runs shown last.
            if (NavigationParameters != null)
            {
                Runs.Clear();
                // The base run comes before the compare run, and a missing one is skipped, so one
                // run can arrive alone.
                foreach (RunViewModel run in new[] { NavigationParameters.BaseRun, NavigationParameters.CompareRun }.Where(x => x != null))
                {
                    Runs.Add(new RunDataViewModel(run));
                }
            }

            // Runs opened from a file have no run entity; their data was read when opened.
            foreach (RunDataViewModel run in Runs.Where(x => x.RunEntity != null))
            {
                // Database runs are re-read on every activation, so their calculated data, losses
                // data and coefficients reflect the stored run.
                RunData runData = _runDataService.GetRunData(run.RunEntity);
                run.CalculatedData = runData.CalculatedData;
                run.LossesData = runData.LossesData;
                run.LossesCoefficients = runData.LossesCoefficients;
            }

            // For example, two Losses runs give true, while one Losses run with one Dynamic run
            // gives false. An empty list also gives false.
            _lossesMeasurementMode = Runs.Count > 0 && Runs.All(x => x.TestType == TestType.Losses.ToString());

            Channels = _channelConfigurationService.ChannelsConfiguration.Channels
                .OrderBy(x => x.Name).ToList();

            MainChannelsChartProperties.Channels = Channels;
            // Only speed, engine RPM and time can serve as the X axis.
            MainChannelsChartProperties.XChannels = _channelConfigurationService.ChannelsConfiguration.Channels
                .Where(x => x.Number == ValueChannels.Speed ||
                            x.Number == ValueChannels.EngineRPM ||
                            x.Number == ValueChannels.Time)
                .OrderBy(x => x.Name).ToList();
            // Single needs exactly one Speed channel in the configuration, otherwise it throws.
            MainChannelsChartProperties.SelectedXAxisChannel = MainChannelsChartProperties.XChannels
                .Single(x => x.Number == ValueChannels.Speed);
            MainChannelsChartProperties.RunLinePatterns = ChartLineConfiguration.DefaultChartLinePatterns;

            // The additional chart keeps the main chart's X channel, because
            // GenerateDefaultChartData takes X from MainChannelsChartProperties for both charts.
            AdditionalChannelsChartProperties.CanChangeXAxis = false;
            AdditionalChannelsChartProperties.Channels = Channels;
            AdditionalChannelsChartProperties.RunLinePatterns = ChartLineConfiguration.DefaultChartLinePatterns;

            // Reloaded on each activation, so changes made on the settings page take effect when
            // the viewer is shown again.
            ChartConfiguration = _chartConfigurationService.GetConfiguration();
            LineColorsEnabled = ChartConfiguration.LineColorsEnabled;
            // Both editors copy the flag so their own views can follow it.
            MainChannelsChartProperties.LineColorsEnabled = LineColorsEnabled;
            AdditionalChannelsChartProperties.LineColorsEnabled = LineColorsEnabled;

            // The palette entries are new objects on each activation; OnRunColorsChanged hooks
            // their ColorChanged events.
            RunColors = ChartConfiguration.RunColors.Select(x => new RunColor(x)).ToObservableCollection();
            // Runs that came without a colour get the first run colour that no other run uses.
            foreach (RunDataViewModel run in Runs.Where(x => x.Color == default))
            {
                // The check runs against the live list, so each colour handed out is excluded for
                // the next run. For example, with the palette red, green, blue and runs colored
                // red, default, default, the two runs get green and then blue. When the palette is
                // used up, FirstOrDefault returns default and the run keeps no colour.
                run.Color = RunColors.Select(x => x.Color).FirstOrDefault(x => Runs.All(y => y.Color != x));
            }

            // SetAxesConfiguration and SetLinesConfiguration read ChartConfiguration.SelectedSet
            // directly, not SelectedPreset, so they work before SelectedPreset is assigned below.
            Presets = ChartConfiguration.Sets.Keys.ToObservableCollection();
            SetAxesConfiguration();
            SetLinesConfiguration();

            // OnSelectedPresetChanged does its work only when Active is true.
            SelectedPreset = ChartConfiguration.SelectedSet;

            MainChannelsChartProperties.UpdateFromChartConfigurationSet(
                ChartConfiguration.Sets[SelectedPreset].MainChart);

            AdditionalChannelsChartProperties.UpdateFromChartConfigurationSet(
                ChartConfiguration.Sets[SelectedPreset].AdditionalChart);

            // The selected preset decides whether the additional chart is shown.
            EnableAdditionalChart = ChartConfiguration.Sets[SelectedPreset].AdditionalChartEnabled;

            // Data is generated before the editor handlers are attached below, so the property
            // changes made during activation don't each trigger a regeneration.
            GenerateChartData();

            RedrawChart?.Invoke();

            // These handlers are attached on every activation and removed in OnDeactivated, so
            // they are never attached twice.
            MainChannelsChartProperties.PropertyChanged += ChartProperties_PropertyChanged;
            AdditionalChannelsChartProperties.PropertyChanged += ChartProperties_PropertyChanged;
        }

        protected override void OnDeactivated()
        {
            MainChannelsChartProperties.PropertyChanged -= ChartProperties_PropertyChanged;
            AdditionalChannelsChartProperties.PropertyChanged -= ChartProperties_PropertyChanged;
        }

        /// <summary>
        /// Set by the view. Every caller uses ?.Invoke, so nothing is redrawn while it is unset.
        /// </summary>
        public Action RedrawChart { get; set; }

        /// <summary>
        /// OnActivated reads this. When it is null, the current runs are kept.
        /// </summary>
        public ChartViewerNavigationParameters NavigationParameters { get; set; }

        public ChartConfiguration ChartConfiguration { get; set; }

        /// <summary>
        /// Each change to the collection hooks every run in the list, not only the added ones.
        /// </summary>
        private void Runs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (RunDataViewModel runDataViewModel in Runs)
            {
                runDataViewModel.PropertyChanged += RunsItemChanged;
            }
        }

        /// <summary>
        /// Only a change to Visible regenerates the charts; other run property changes are ignored.
        /// </summary>
        private void RunsItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Runs.Count == 0 || e.PropertyName != nameof(RunDataViewModel.Visible))
            {
                return;
            }

            GenerateChartData();
            RedrawChart?.Invoke();
        }

        /// <summary>
        /// Called when a palette entry changes colour. The first run that had the old colour takes
        /// the new one, for example blue becoming orange recolours the blue run.
        /// </summary>
        private void OnRunColorChanged(System.Windows.Media.Color oldColor, System.Windows.Media.Color newColor)
        {
            if (Runs.Count == 0)
            {
                return;
            }

            RunDataViewModel? runDataViewModel = Runs.FirstOrDefault(x => x.Color == oldColor);
            if (runDataViewModel == null)
            {
                return;
            }

            runDataViewModel.Color = newColor;

            // Assigning a new collection raises a Runs property change so that bindings re-read
            // the list. OnRunsChanged then hooks the new collection.
            Runs = Runs.ToObservableCollection();

            GenerateChartData();
            RedrawChart?.Invoke();
        }

        [RelayCommand]
        private void OpenFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            // The run is created from its file name alone; its data is read below.
            RunDataViewModel runDataViewModel = new RunDataViewModel(openFileDialog.FileName);

            // It is added before its data is read, so CollectionChanged hooks it straight away.
            Runs.Add(runDataViewModel);

            // Files ending in log.json are read as channel logs, and anything else as a test file.
            if (runDataViewModel.FileName.EndsWith("log.json"))
            {
                ChannelLogData channelLogData = _logFileService.ReadChannelLogData(openFileDialog.FileName);
                runDataViewModel.Description = "log";
                runDataViewModel.CalculatedData = channelLogData.CalculatedData;
            }
            else
            {
                TestResultData testResultData = _testFileService.ReadTestFile(openFileDialog.FileName);
                runDataViewModel.Description = testResultData.Run.Description;
                runDataViewModel.Number = testResultData.Run.Number;
                runDataViewModel.CalculatedData = testResultData.CalculatedData;
            }

            // First needs a palette colour that no run uses yet; when every colour is taken it
            // throws.
            runDataViewModel.Color = RunColors.Select(x => x.Color)
                .First(x => Runs.Select(d => d.Color).All(y => y != x));

            // The maximum includes this run's own number from the test file. For example, existing
            // runs 3 and 5 with a file run numbered 7 give 8, while a log file whose number stays
            // 0 beside runs 3 and 5 gives 6.
            runDataViewModel.Number = Runs.Max(x => x.Number) + 1;

            // This overwrites the description set above, so an opened run is always labelled with
            // its file name.
            runDataViewModel.Description = runDataViewModel.FileName;

            GenerateChartData();
            RedrawChart?.Invoke();
        }

        [RelayCommand]
        private void ClearRuns()
        {
            // With no runs left, GenerateChartData empties both charts.
            Runs.Clear();
            GenerateChartData();
            RedrawChart?.Invoke();
        }

        [RelayCommand]
        private void ToggleProperties()
        {
            PropertiesBoxVisible = !PropertiesBoxVisible;
        }

        [RelayCommand]
        private void CloseProperties()
        {
            // Closing also hides an open Save As box, so it doesn't reappear with the properties.
            PropertiesBoxVisible = false;
            ShowPresetSaveAsBox = false;
        }

        [RelayCommand]
        private void SavePreset()
        {
            // The current editor state and palette go into the selected preset before the
            // configuration is stored and backed up.
            ChartConfiguration.UpdateRunColors(RunColors);
            ChartConfiguration.Sets[SelectedPreset].MainChart = MainChannelsChartProperties.ToChartConfigurationSet();
            ChartConfiguration.Sets[SelectedPreset].AdditionalChart =
                AdditionalChannelsChartProperties.ToChartConfigurationSet();
            ChartConfiguration.Sets[SelectedPreset].AdditionalChartEnabled = EnableAdditionalChart;

            _chartConfigurationService.Store(ChartConfiguration);
            _chartConfigurationService.Backup(ChartConfiguration);
        }

        [RelayCommand]
        private void SavePresetAs()
        {
            // An empty name keeps OK disabled through CanSavePresetOk until a name is typed.
            PresetName = string.Empty;
            ShowPresetSaveAsBox = true;
        }

        [RelayCommand(CanExecute = nameof(CanSavePresetOk))]
        private void SavePresetOk()
        {
            // An existing name is overwritten in place; a new name first gets an empty set to
            // fill.
            if (!ChartConfiguration.Sets.ContainsKey(PresetName))
            {
                ChartConfiguration.Sets[PresetName] = new ChartsConfigurationSet();
            }

            ChartConfiguration.Sets[PresetName].MainChart = MainChannelsChartProperties.ToChartConfigurationSet();
            ChartConfiguration.Sets[PresetName].AdditionalChart =
                AdditionalChannelsChartProperties.ToChartConfigurationSet();
            ChartConfiguration.Sets[PresetName].AdditionalChartEnabled = EnableAdditionalChart;
            // Making the new set the selected one before storing means the stored configuration
            // reopens on it.
            ChartConfiguration.SelectedSet = PresetName;


            _chartConfigurationService.Store(ChartConfiguration);
            _chartConfigurationService.Backup(ChartConfiguration);

            // Rebuilds the line configurations from the set that was just written, which now holds
            // the current editor lines.
            SetLinesConfiguration();

            // The new preset is listed and chosen, so the next Save writes to it.
            Presets = ChartConfiguration.Sets.Keys.ToObservableCollection();
            SelectedPreset = PresetName;

            ShowPresetSaveAsBox = false;
        }

        private bool CanSavePresetOk()
        {
            // Blank and whitespace-only names are refused.
            return !string.IsNullOrWhiteSpace(PresetName);
        }


        [RelayCommand(CanExecute = nameof(CanRecalculateRun))]
        private void RecalculateRun(RunDataViewModel runDataViewModel)
        {
            // Repeats the CanExecute rule, since the command can still run with a run of another
            // type. Only Dynamic and Transient runs store source events to recompute from.
            if (runDataViewModel.TestType != TestType.Dynamic.ToString() &&
                runDataViewModel.TestType != TestType.Transient.ToString())
            {
                return;
            }

            // Only this run's in-memory CalculatedData is replaced with values recomputed from the
            // stored source events.
            RunData runData = _runDataService.GetRunData(runDataViewModel.RunEntity);
            runDataViewModel.CalculatedData =
                _channelCalculationService.CalculateFromSourceEvents(runData.SourceData);

            GenerateChartData();
            RedrawChart?.Invoke();
        }

        /// <summary>
        /// A null parameter, such as no selected run, disables the command.
        /// </summary>
        private bool CanRecalculateRun(RunDataViewModel runDataViewModel)
        {
            if (runDataViewModel == null)
            {
                return false;
            }

            return runDataViewModel.TestType == TestType.Dynamic.ToString() ||
                   runDataViewModel.TestType == TestType.Transient.ToString();
        }

        [RelayCommand]
        private void OpenAsTable(RunDataViewModel runDataViewModel)
        {
            // The run view model itself is passed as the navigation parameter to the table viewer.
            _applicationService.NavigateTo("rundatatableviewer", runDataViewModel);
        }

        [RelayCommand]
        private void NavigateToSettings()
        {
            // Opens the settings page at its chart settings sub menu.
            SettingsViewModel.SettingsNavigationParameters settingsNavigationParameters =
                new SettingsViewModel.SettingsNavigationParameters
                {
                    SubMenu = "ChartSettings"
                };

            _applicationService.NavigateTo("settings", settingsNavigationParameters);
        }

        /// <summary>
        /// Any property change in either chart editor regenerates and redraws both charts. It is
        /// skipped with no runs, since there is nothing to draw.
        /// </summary>
        private void ChartProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Runs.Count == 0)
            {
                return;
            }

            GenerateChartData();
            RedrawChart?.Invoke();
        }

        private void GenerateChartData()
        {
            // With no runs, the previous chart lines are removed and nothing is drawn.
            if (Runs.Count == 0)
            {
                MainChartProperties.ChartLines = new List<ChartLine>();
                AdditionalChartProperties.ChartLines = new List<ChartLine>();
                return;
            }

            // The losses path leaves the additional chart's lines as they were.
            if (_lossesMeasurementMode)
            {
                GenerateChartDataForLosses();
                return;
            }

            GenerateDefaultChartData();
        }

        private void GenerateDefaultChartData()
        {
            // New lists on each call mean lines from the previous generation are dropped.
            MainChartProperties.ChartLines = new List<ChartLine>();
            AdditionalChartProperties.ChartLines = new List<ChartLine>();

            // Each visible run gets its own copy of every enabled line. For example, two visible
            // runs and three enabled main lines give six main chart lines.
            foreach (RunDataViewModel run in Runs.Where(x => x.Visible))
            {
                // Filter stays with the main lines for the smoothing pass below; ChannelNumber is
                // used to pick values out of each sample.
                List<(int ChannelNumber, ChartLine ChartLine, int Filter)> selectedMainLines =
                    MainChannelsChartProperties.LinesConfiguration.Where(x => x.Enabled)
                        .Select(x => (x.ChannelNumber, new ChartLine
                        {
                            Name = Channels.Single(y => y.Number == x.ChannelNumber).Name,
                            Color = LineColorsEnabled ? x.Color : run.Color,
                            YAxisNumber = x.YAxisNumber,
                            LineDashPattern = LineColorsEnabled ? null : x.LinePattern.DashPattern,
                            Thickness = x.Thickness,
                        }, x.Filter))
                        .ToList();


                // Additional lines carry no filter, so they are always drawn unsmoothed.
                List<(int ChannelNumber, ChartLine ChartLine)> selectedAdditionalLines =
                    AdditionalChannelsChartProperties.LinesConfiguration.Where(x => x.Enabled)
                        .Select(x =>
                            (x.ChannelNumber, new ChartLine
                            {
                                Name = Channels.Single(y => y.Number == x.ChannelNumber).Name,
                                Color = LineColorsEnabled ? x.Color : run.Color,
                                YAxisNumber = x.YAxisNumber,
                                LineDashPattern = LineColorsEnabled ? null : x.LinePattern.DashPattern,
                                Thickness = x.Thickness,
                            }))
                        .ToList();

                // Each sample is one row of channel values at one instant.
                foreach (IEnumerable<ChannelValue>
                         sample in run.CalculatedData)
                {
                    // Single needs every sample to hold exactly one value for the selected X
                    // channel, otherwise it throws.
                    decimal xAxisValue = sample
                        .Single(x => x.Number == MainChannelsChartProperties.SelectedXAxisChannel.Number).Value;

                    foreach ((int channelNumber, ChartLine chartLine, var filter) in selectedMainLines)
                    {
                        // A sample without this channel adds no point, so lines can have fewer
                        // points than the run has samples.
                        decimal? value = sample.SingleOrDefault(x => x.Number == channelNumber)?.Value;
                        if (value != null)
                        {
                            chartLine.ChartPoints.Enqueue(new ChartPoint(xAxisValue, value.Value));
                        }
                    }

                    foreach ((int channelNumber, ChartLine chartLine) in selectedAdditionalLines)
                    {
                        decimal? value = sample.SingleOrDefault(x => x.Number == channelNumber)?.Value;
                        if (value != null)
                        {
                            chartLine.ChartPoints.Enqueue(new ChartPoint(xAxisValue, value.Value));
                        }
                    }
                }

                foreach ((int channelNumber, ChartLine chartLine, var filter) in selectedMainLines)
                {
                    // Only a filter above zero smooths; zero or a negative value keeps the raw
                    // points.
                    if (filter > 0)
                    {
                        ConcurrentQueue<ChartPoint> points = chartLine.ChartPoints;
                        SmoothBidirectional sb = new SmoothBidirectional(filter);
                        // Only the Y values are smoothed; each X stays as recorded.
                        IEnumerable<double> data = points.Select(x => x.Y);
                        double[] filteredValues = sb.Filter(data);
                        ConcurrentQueue<ChartPoint> resultingPoints = new ConcurrentQueue<ChartPoint>();
                        // The filtered value at index i is paired with the X of point i, so Filter
                        // must return at least as many values as there are points.
                        for (int i = 0; i < points.Count; i++)
                        {
                            resultingPoints.Enqueue(new ChartPoint(points.ElementAt(i).X, filteredValues[i]));
                        }

                        chartLine.ChartPoints = resultingPoints;
                    }
                }

                // Lines are added only after every sample and the smoothing pass are done, so each
                // line arrives complete.
                foreach ((int channelNumber, ChartLine chartLine, int _) in selectedMainLines)
                {
                    MainChartProperties.ChartLines.Add(chartLine);
                }

                foreach ((int channelNumber, ChartLine chartLine) in selectedAdditionalLines)
                {
                    AdditionalChartProperties.ChartLines.Add(chartLine);
                }
            }

            // Scaling runs once, after the lines of every visible run are in place.
            ApplyScaling();
        }

        /// <summary>
        /// Each axis uses auto scaling or the manual limits from its editor. The main and
        /// additional charts are handled the same way.
        /// </summary>
        private void ApplyScaling()
        {
            if (MainChannelsChartProperties.AutoScaleXAxis)
            {
                MainChartProperties.AutoScaleX(true, true, true);
            }
            else
            {
                MainChartProperties.XMin = MainChannelsChartProperties.XAxisManualMin;
                MainChartProperties.XMax = MainChannelsChartProperties.XAxisManualMax;
            }

            foreach (ChartYAxisConfiguration yAxis in MainChannelsChartProperties.YAxesConfiguration)
            {
                if (yAxis.AutoScale)
                {
                    MainChartProperties.AutoScaleY(yAxis.Number, true, true, true);
                }
                else
                {
                    // Manual limits need exactly one chart Y axis with this number, otherwise
                    // Single throws.
                    MainChartProperties.YAxes.Single(x => x.Number == yAxis.Number).Min = yAxis.ManualMin;
                    MainChartProperties.YAxes.Single(x => x.Number == yAxis.Number).Max = yAxis.ManualMax;
                }
            }

            if (AdditionalChannelsChartProperties.AutoScaleXAxis)
            {
                AdditionalChartProperties.AutoScaleX(true, true, true);
            }
            else
            {
                AdditionalChartProperties.XMin = AdditionalChannelsChartProperties.XAxisManualMin;
                AdditionalChartProperties.XMax = AdditionalChannelsChartProperties.XAxisManualMax;
            }


            foreach (ChartYAxisConfiguration yAxis in AdditionalChannelsChartProperties.YAxesConfiguration)
            {
                if (yAxis.AutoScale)
                {
                    AdditionalChartProperties.AutoScaleY(yAxis.Number, true, true, true);
                }
                else
                {
                    AdditionalChartProperties.YAxes.Single(x => x.Number == yAxis.Number).Min = yAxis.ManualMin;
                    AdditionalChartProperties.YAxes.Single(x => x.Number == yAxis.Number).Max = yAxis.ManualMax;
                }
            }
        }

        /// <summary>
        /// Draws each visible Losses run as measured driveline losses and a fitted curve on the
        /// main chart.
        /// </summary>
        private void GenerateChartDataForLosses()
        {
            MainChartProperties.ChartLines = new List<ChartLine>();

            foreach (RunDataViewModel run in Runs.Where(x => x.Visible))
            {
                if (_lossesMeasurementMode)
                {
                    // Stored coefficients are used as they are. Without them, a third-degree
                    // polynomial is fitted to the run's losses points by least squares with QR
                    // decomposition, and MathNet's coefficient order is the one Polynomial
                    // expects.
                    if (run.LossesCoefficients != null)
                    {
                        _polynomial = new Polynomial(run.LossesCoefficients.ToArray());
                    }
                    else
                    {
                        double[] x = run.LossesData.Select(x => (double)x.X).ToArray();
                        double[] y = run.LossesData.Select(x => (double)x.Y).ToArray();
                        _polynomial = new Polynomial(Fit.Polynomial(x, y, 3, DirectRegressionMethod.QR));
                    }
                }

                // Line configuration 2 is named Poly and is drawn as the curve; the other line is
                // drawn from the measured points.
                List<(int channelNumber, ChartLine chartLine)> selectedMainLines =
                    MainChannelsChartProperties.LinesConfiguration.Where(x => x.Enabled)
                        .Select(x => (x.ChannelNumber, new ChartLine
                        {
                            Name = x.Number == 2 ? "Poly" : Channels.Single(y => y.Number == x.ChannelNumber).Name,
                            Color = run.Color,
                            YAxisNumber = x.YAxisNumber,
                            LineDashPattern = x.LinePattern.DashPattern
                        }))
                        .ToList();

                // Each losses point adds one point to each line at the same X. For example, at X =
                // 50 the measured line gets the recorded Y and the Poly line gets the polynomial
                // evaluated at 50.
                foreach (DataPoint dataPoint in run.LossesData)
                {
                    foreach ((int channelNumber, ChartLine chartLine) in selectedMainLines)
                    {
                        // The name given above is what marks the curve line here.
                        if (chartLine.Name == "Poly")
                        {
                            // The decimal values go through double for the polynomial and back to
                            // decimal for the chart point.
                            chartLine.ChartPoints.Enqueue(new ChartPoint(dataPoint.X,
                                (decimal)_polynomial.Evaluate((double)dataPoint.X)));
                        }
                        else
                        {
                            chartLine.ChartPoints.Enqueue(new ChartPoint(dataPoint.X, dataPoint.Y));
                        }
                    }
                }

                foreach ((int channelNumber, ChartLine chartLine) in selectedMainLines)
                {
                    MainChartProperties.ChartLines.Add(chartLine);
                }
            }

            ApplyScaling();
        }

        /// <summary>
        /// Picks the built-in losses lines or the selected preset's lines, following the mode fixed
        /// on activation.
        /// </summary>
        private void SetLinesConfiguration()
        {
            if (_lossesMeasurementMode)
            {
                SetLinesConfigurationForLosses();
                return;
            }

            SetDefaultLinesConfiguration();
        }

        private void SetDefaultLinesConfiguration()
        {
            // Clearing the flag makes the next switch to losses mode rebuild the losses pair.
            _linesConfigurationForLosses = false;

            // Each call builds new line view models from the stored preset, so edits that were not
            // saved are discarded.
            MainChannelsChartProperties.LinesConfiguration =
                ChartConfiguration.Sets[ChartConfiguration.SelectedSet].MainChart
                    .Lines.Select(x => x.ToVm()).ToObservableCollection();

            AdditionalChannelsChartProperties.LinesConfiguration = ChartConfiguration
                .Sets[ChartConfiguration.SelectedSet].AdditionalChart
                .Lines.Select(x => x.ToVm()).ToObservableCollection();
        }

        private void SetLinesConfigurationForLosses()
        {
            // Kept as it is, unless the collection was emptied in the meantime.
            if (_linesConfigurationForLosses && MainChannelsChartProperties.LinesConfiguration.Any())
            {
                return;
            }

            _linesConfigurationForLosses = true;

            MainChannelsChartProperties.LinesConfiguration = new ObservableCollection<ChartLineConfigurationVm>
            {
                new ChartLineConfigurationVm()
                {
                    // Both lines plot the driveline loss channel on axis 1. Patterns 0 and 1 tell
                    // the measured line from the curve, so RunLinePatterns needs at least two
                    // entries. Number 2 is the one GenerateChartDataForLosses turns into the Poly
                    // curve.
                    Number = 1,
                    Enabled = true,
                    ChannelNumber = ValueChannels.DriveLineLoss,
                    LinePattern = MainChannelsChartProperties.RunLinePatterns[0],
                    YAxisNumber = 1,
                },
                new ChartLineConfigurationVm()
                {
                    Number = 2,
                    Enabled = true,
                    ChannelNumber = ValueChannels.DriveLineLoss,
                    LinePattern = MainChannelsChartProperties.RunLinePatterns[1],
                    YAxisNumber = 1,
                },
            };
        }

        /// <summary>
        /// Copies the X settings of both charts from the selected preset. The main chart gets only
        /// an auto-scaled left axis in losses mode, and left and right axes with their preset
        /// limits otherwise; the additional chart always gets both axes.
        /// </summary>
        private void SetAxesConfiguration()
        {
            ChartConfigurationSet mainChartConfig = ChartConfiguration.Sets[ChartConfiguration.SelectedSet].MainChart;

            MainChannelsChartProperties.AutoScaleXAxis = mainChartConfig.AutoScaleX;
            MainChannelsChartProperties.XAxisManualMin = mainChartConfig.ManualXMin;
            MainChannelsChartProperties.XAxisManualMax = mainChartConfig.ManualXMax;

            if (_lossesMeasurementMode)
            {
                MainChannelsChartProperties.YAxesConfiguration = new ObservableCollection<ChartYAxisConfiguration>
                {
                    new ChartYAxisConfiguration
                    {
                        Number = 1,
                        Name = "Left",
                        AutoScale = true
                    },
                };
            }
            else
            {
                MainChannelsChartProperties.YAxesConfiguration = new ObservableCollection<ChartYAxisConfiguration>
                {
                    new ChartYAxisConfiguration
                    {
                        Number = 1,
                        Name = "Left",
                        AutoScale = mainChartConfig.AutoScaleY1,
                        ManualMin = mainChartConfig.ManualY1Min,
                        ManualMax = mainChartConfig.ManualY1Max,
                    },
                    new ChartYAxisConfiguration
                    {
                        Number = 2,
                        Name = "Right",
                        AutoScale = mainChartConfig.AutoScaleY2,
                        ManualMin = mainChartConfig.ManualY2Min,
                        ManualMax = mainChartConfig.ManualY2Max,
                    },
                };
            }


            ChartConfigurationSet additionalChartConfig =
                ChartConfiguration.Sets[ChartConfiguration.SelectedSet].AdditionalChart;

            AdditionalChannelsChartProperties.AutoScaleXAxis = additionalChartConfig.AutoScaleX;
            AdditionalChannelsChartProperties.XAxisManualMin = additionalChartConfig.ManualXMin;
            AdditionalChannelsChartProperties.XAxisManualMax = additionalChartConfig.ManualXMax;

            AdditionalChannelsChartProperties.YAxesConfiguration = new ObservableCollection<ChartYAxisConfiguration>
            {
                new ChartYAxisConfiguration
                {
                    Number = 1,
                    Name = "Left",
                    AutoScale = additionalChartConfig.AutoScaleY1,
                    ManualMin = additionalChartConfig.ManualY1Min,
                    ManualMax = additionalChartConfig.ManualY1Max,
                },
                new ChartYAxisConfiguration
                {
                    Number = 2,
                    Name = "Right",
                    AutoScale = additionalChartConfig.AutoScaleY2,
                    ManualMin = additionalChartConfig.ManualY2Min,
                    ManualMax = additionalChartConfig.ManualY2Max,
                },
            };
        }

        private void OnRunListUpdated(RunListUpdated evt)
        {
            // Invoke runs the update on the UI thread, because the message can come from another
            // thread and Runs is bound to the view.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Runs.Clear();
                foreach (RunDataViewModel runViewModel in evt.RunList)
                {
                    Runs.Add(runViewModel);
                }

                // A list published just before navigating here arrives once the viewer is shown;
                // its runs are then read and drawn as on activation.
                if (Active)
                {
                    Active = false;
                    Active = true;
                }
            });
        }

        partial void OnSelectedPresetChanged(string value)
        {
            // Ignored while the viewer is inactive.
            if (!Active)
            {
                return;
            }

            MainChannelsChartProperties.UpdateFromChartConfigurationSet(
                ChartConfiguration.Sets[value].MainChart);

            AdditionalChannelsChartProperties.UpdateFromChartConfigurationSet(
                ChartConfiguration.Sets[value].AdditionalChart);

            EnableAdditionalChart = ChartConfiguration.Sets[value].AdditionalChartEnabled;

            GenerateChartData();
            RedrawChart?.Invoke();

            // The selection is stored only after the charts are redrawn. Only Store is called
            // here, with no backup, unlike the save commands.
            ChartConfiguration.SelectedSet = value;
            _chartConfigurationService.Store(ChartConfiguration);
        }

        /// <summary>
        /// A replaced run list (OnRunColorChanged) is watched like the first one.
        /// </summary>
        partial void OnRunsChanged(ObservableCollection<RunDataViewModel> value)
        {
            value.CollectionChanged += Runs_CollectionChanged;
        }

        partial void OnRunColorsChanged(ObservableCollection<RunColor> value)
        {
            // Each entry of the new palette is hooked, so recolouring it recolours the matching
            // run through OnRunColorChanged.
            foreach (RunColor runColor in value)
            {
                runColor.ColorChanged += this.OnRunColorChanged;
            }
        }

        public partial class ChartLineConfigurationVm : ObservableObject
        {
            /// <summary>
            /// Number identifies the line within its chart, and in losses mode number 2 marks the
            /// curve. Filter above zero smooths main chart lines only. Color or LinePattern is used
            /// depending on LineColorsEnabled.
            /// </summary>
            [ObservableProperty] private int _number;
            [ObservableProperty] private bool _enabled;
            [ObservableProperty] private int _channelNumber;
            [ObservableProperty] private ChartLinePattern _linePattern;
            [ObservableProperty] private int _yAxisNumber;
            [ObservableProperty] private int _thickness;
            [ObservableProperty] private System.Windows.Media.Color _color;
            [ObservableProperty] private int _filter;
        }

        public partial class ChartYAxisConfiguration : ObservableObject
        {
            /// <summary>
            /// Number matches a Y axis in the chart properties, where 1 is the left axis and 2 the
            /// right. ManualMin and ManualMax apply only while AutoScale is false.
            /// </summary>
            [ObservableProperty] private int _number;
            [ObservableProperty] private string _name;

            [ObservableProperty] private bool _autoScale;

            [ObservableProperty] private double _manualMin;
            [ObservableProperty] private double _manualMax;
        }

        public class ChartViewerNavigationParameters
        {
            /// <summary>
            /// Either run can be null; OnActivated skips a missing one.
            /// </summary>
            public RunViewModel BaseRun { get; set; }
            public RunViewModel CompareRun { get; set; }
        }

        /// <summary>
        /// A line pattern that is known by its number. A null DashPattern draws a solid line.
        /// </summary>
        public class ChartLinePattern : IEquatable<ChartLinePattern>
        {
            public ChartLinePattern(int number, DoubleCollection? dashPattern)
            {
                Number = number;
                DashPattern = dashPattern;
            }

            public int Number { get; set; }
            public DoubleCollection? DashPattern { get; set; }

            public bool Equals(ChartLinePattern other)
            {
                // Two patterns are equal when their numbers match, whatever their dash patterns
                // are.
                return other.Number == Number;
            }
        }
    }
}
