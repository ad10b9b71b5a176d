/*
 * Backs a dynamic test settings page: it offers the speed types to choose from and holds an
 * editable copy of a DynamicTestSettings model in a nested view model. Each property change on
 * that nested copy is raised again on the outer view model under the same property name, so
 * listeners of the outer model see edits to the nested settings. The nested class copies every
 * field in from a model in its constructor and builds a new model from its current values in
 * ToDynamicTestSettings.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Dyno.Core.Models;
using Dyno.Core.Models.Tests;
using Dyno.Core.Models.Enums;

namespace Dyno.UI.Components.Settings;

public partial class DynamicTestViewModel : ChangeTrackingViewModel
{
    /// <summary>
    /// Set only by the constructor that takes a HelpInfoService; the parameterless constructor
    /// leaves it unset, and ShowHelpInfo calls through it.
    /// </summary>
    private readonly HelpInfoService _helpInfoService;

    /// <summary>
    /// Both constructors fill this with two entries, Speed then Rpm; [NotNull] tells nullable
    /// analysis to treat it as non-null once set.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    public partial List<SpeedType>? SpeedTypes { get; set; }
    /// <summary>
    /// Assigning this runs OnDynamicTestSettingsChanging, which moves the change forwarding from
    /// the old instance to the new one.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    public partial DynamicTestSettingsViewModel? DynamicTestSettings { get; set; }


    public DynamicTestViewModel()
    {
        SpeedTypes = [SpeedType.Speed, SpeedType.Rpm];
    }

    public DynamicTestViewModel(HelpInfoService helpInfoService)
    {
        SpeedTypes = [SpeedType.Speed, SpeedType.Rpm];
        _helpInfoService = helpInfoService;
    }

    /// <summary>
    /// The help buttons pass the help key as the command parameter.
    /// </summary>
    [RelayCommand]
    private void ShowHelpInfo(string key) => _helpInfoService.ShowHelpInfo(key);

    /// <summary>
    /// Passes the nested property name through unchanged, so a change to StartAtSpeed on the nested
    /// model is raised as "StartAtSpeed" by this view model.
    /// </summary>
    private void OnTestSettingsChanged(object? sender, PropertyChangedEventArgs e) => OnPropertyChanged(e.PropertyName);

    /// <summary>
    /// Runs before the new value is stored, so DynamicTestSettings still holds the old instance
    /// here; removing its handler stops a replaced settings object from raising changes on this
    /// view model.
    /// </summary>
    partial void OnDynamicTestSettingsChanging(DynamicTestSettingsViewModel value)
    {
        if (DynamicTestSettings is not null)
            DynamicTestSettings.PropertyChanged -= OnTestSettingsChanged;
        value.PropertyChanged += OnTestSettingsChanged;
    }

    public partial class DynamicTestSettingsViewModel : ViewModelBase
    {
        [ObservableProperty]
        public partial SpeedType SpeedType { get; set; }

        [ObservableProperty]
        public partial int? StartAtSpeed { get; set; }

        [ObservableProperty]
        public partial int? StopAtSpeed { get; set; }

        [ObservableProperty]
        public partial int? StartAtRpm { get; set; }

        [ObservableProperty]
        public partial int? StopAtRpm { get; set; }

        [ObservableProperty]
        public partial bool AutoStop { get; set; }

        [ObservableProperty]
        public partial bool AutoStart { get; set; }

        [ObservableProperty]
        public partial int BrakePercentage { get; set; }

        [ObservableProperty]
        public partial bool AutoBrakeAfterTest { get; set; }

        [ObservableProperty]
        public partial int AutoBrakeEndSpeed { get; set; }

        [ObservableProperty]
        public partial int AutoBrakePercentage { get; set; }

        [ObservableProperty]
        public partial int AutoBrakeRampTime { get; set; }

        /// <summary>
        /// Copies each of the twelve fields of the model one to one.
        /// </summary>
        public DynamicTestSettingsViewModel(DynamicTestSettings dynamicTestSettings)
        {
            SpeedType = dynamicTestSettings.SpeedType;
            StartAtSpeed = dynamicTestSettings.StartAtSpeed;
            StopAtSpeed = dynamicTestSettings.StopAtSpeed;
            StartAtRpm = dynamicTestSettings.StartAtRpm;
            StopAtRpm = dynamicTestSettings.StopAtRpm;
            AutoStop = dynamicTestSettings.AutoStop;
            AutoStart = dynamicTestSettings.AutoStart;
            BrakePercentage = dynamicTestSettings.BrakePercentage;
            AutoBrakeAfterTest = dynamicTestSettings.AutoBrakeAfterTest;
            AutoBrakeEndSpeed = dynamicTestSettings.AutoBrakeEndSpeed;
            AutoBrakePercentage = dynamicTestSettings.AutoBrakePercentage;
            AutoBrakeRampTime = dynamicTestSettings.AutoBrakeRampTime;
        }

        public DynamicTestSettings ToDynamicTestSettings()
        {
            // Builds a new model instance each call. The initializer lists AutoBrakeRampTime
            // before AutoBrakePercentage, but each value is matched by name, so the order has no
            // effect.
            return new()
            {
                SpeedType = SpeedType,
                StartAtSpeed = StartAtSpeed,
                StopAtSpeed = StopAtSpeed,
                StartAtRpm = StartAtRpm,
                StopAtRpm = StopAtRpm,
                AutoStop = AutoStop,
                AutoStart = AutoStart,
                BrakePercentage = BrakePercentage,
                AutoBrakeAfterTest = AutoBrakeAfterTest,
                AutoBrakeEndSpeed = AutoBrakeEndSpeed,
                AutoBrakeRampTime = AutoBrakeRampTime,
                AutoBrakePercentage = AutoBrakePercentage,
            };
        }
    }
}
