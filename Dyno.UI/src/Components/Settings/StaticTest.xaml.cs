/*
 * Backs the static test settings view. The outer view model offers the choice lists and holds two
 * settings objects, one for each control mode. It publishes the one that matches
 * SelectedStaticControlMode as CurrentStaticTestSettings, together with its units text. Each
 * settings object copies a StaticTestSettings into observable properties, keeps StepValue and
 * NumberOfSteps in step with each other, and copies its values back out with ToStaticTestSettings.
 * Change events from either settings object are raised again on the outer view model.
 */
using Dyno.UI.Models;
using Dyno.UI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;

namespace Dyno.UI.Components.Settings
{
    /// <summary>
    /// Interaction logic for StaticTest.xaml
    /// </summary>
    public partial class StaticTest : UserControl
    {
        public StaticTest ()
        {
            InitializeComponent();
        }
    }

    public partial class StaticTestViewModel : ChangeTrackingViewModel
    {
        public StaticTestViewModel ()
        {
            // Fixed choice lists for the view. Only SelectedStaticControlMode is compared when
            // choosing the settings object, so the two mode lists are display options only.
            BrakeControlModes = [BrakeControlMode.Speed, BrakeControlMode.Rpm];
            SpeedTypes = [SpeedType.Speed, SpeedType.Rpm];
            SampleIntervals = [100, 200, 250, 500, 1000, 2000];
        }

        public StaticTestSettingsViewModel SettingsForSpeed
        {
            get;
            // The value must not be null, since the subscription dereferences it. Assigning raises
            // no change notification and does not refresh CurrentStaticTestSettings, so call
            // SetCurrentTestSettings afterwards if the mode is already set.
            set
            {
                field = value;
                value.PropertyChanged += OnTestSettingsChanged;
            }
        }

        public StaticTestSettingsViewModel SettingsForRpm
        {
            get;
            set
            {
                field = value;
                value.PropertyChanged += OnTestSettingsChanged;
            }
        }

        [ObservableProperty]
        public partial List<BrakeControlMode> BrakeControlModes { get; set; }

        [ObservableProperty]
        public partial List<SpeedType> SpeedTypes { get; set; }

        [ObservableProperty]
        public partial IEnumerable<int> SampleIntervals { get; set; }

        [ObservableProperty]
        public partial BrakeControlMode SelectedStaticControlMode { get; set; }

        [ObservableProperty]
        public partial StaticTestSettingsViewModel CurrentStaticTestSettings { get; set; }

        [ObservableProperty]
        public partial string StaticModeUnits { get; set; }

        /// <summary>
        /// The generated setter calls this only when the mode actually changes. Setting the same
        /// mode again does not republish the settings; call SetCurrentTestSettings directly for
        /// that.
        /// </summary>
        partial void OnSelectedStaticControlModeChanged (BrakeControlMode value)
        {
            SetCurrentTestSettings();
        }

        /// <summary>
        /// Raises the same property name on this view model, so a binding on the outer model
        /// updates when either settings object changes, not only the current one.
        /// </summary>
        private void OnTestSettingsChanged (object? sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        public void SetCurrentTestSettings ()
        {
            // Any mode other than Speed is labelled "rpm".
            StaticModeUnits = SelectedStaticControlMode == BrakeControlMode.Speed ? "km/h" : "rpm";

            // Any mode other than Speed selects the RPM settings. Both settings objects
            // should be assigned before a mode change, or this publishes null.
            CurrentStaticTestSettings = SelectedStaticControlMode == BrakeControlMode.Speed ? SettingsForSpeed : SettingsForRpm;
        }

        public partial class StaticTestSettingsViewModel : ChangeTrackingViewModel
        {
            public StaticTestSettingsViewModel (StaticTestSettings staticTestSettings)
            {
                // Each assignment fires the change handlers, which derive StepValue from the start,
                // stop and step count; a derived step leaves the stored count as it is.
                StartAt = staticTestSettings.StartAt;
                // Until NumberOfSteps is assigned it is still 0, so GetStepSize divides by 1 and
                // StepValue briefly holds the whole span. That value equals GetStepSize, so
                // OnStepValueChanged leaves the count untouched.
                StopAt = staticTestSettings.StopAt;
                NumberOfSteps = staticTestSettings.NumberOfSteps;
                StableStepControlRange = staticTestSettings.StableStepControlRange;
                StableStepDurationMs = staticTestSettings.StableStepDurationMs;
                SampleIntervalMs = staticTestSettings.SampleIntervalMs;
                NumberOfSamples = staticTestSettings.NumberOfSamples;
                AutoBrakeAfterTest = staticTestSettings.AutoBrakeAfterTest;
                AutoBrakeEndSpeed = staticTestSettings.AutoBrakeEndSpeed;
                AutoBrakeRampTime = staticTestSettings.AutoBrakeRampTime;
                AutoBrakePercentage = staticTestSettings.AutoBrakePercentage;
            }

            [ObservableProperty]
            public partial int StartAt { get; set; }

            [ObservableProperty]
            public partial int StopAt { get; set; }

            [ObservableProperty]
            public partial int NumberOfSteps { get; set; }

            [ObservableProperty]
            public partial int StableStepDurationMs { get; set; }

            [ObservableProperty]
            public partial int StableStepControlRange { get; set; }

            [ObservableProperty]
            public partial int NumberOfSamples { get; set; }

            [ObservableProperty]
            public partial int SampleIntervalMs { get; set; }

            [ObservableProperty]
            public partial bool AutoBrakeAfterTest { get; set; }

            [ObservableProperty]
            public partial int AutoBrakeEndSpeed { get; set; }

            [ObservableProperty]
            public partial int AutoBrakeRampTime { get; set; }

            [ObservableProperty]
            public partial int AutoBrakePercentage { get; set; }

            /// <summary>
            /// Derived from the span and the count, but the view may also set it.
            /// ToStaticTestSettings does not copy it, because it can be recomputed.
            /// </summary>
            [ObservableProperty]
            public partial int StepValue { get; set; }

            /// <summary>
            /// These three hooks run only when the value differs from the previous one, and each
            /// recomputes the step from the current start, stop and count.
            /// </summary>
            partial void OnStartAtChanged (int value)
            {
                StepValue = GetStepSize();
            }
            partial void OnStopAtChanged (int value)
            {
                 StepValue = GetStepSize();
            }
            partial void OnNumberOfStepsChanged (int value)
            {
                StepValue = GetStepSize();
            }

            partial void OnStepValueChanged (int value)
            {
                // A zero step would divide by zero below. StepValue is also zero when start equals
                // stop or the span is smaller than the step count, and then NumberOfSteps is left
                // alone, as it is when the step was just derived from the start, stop and count.
                if (StepValue == 0 || StepValue == GetStepSize())
                {
                    return;
                }

                // Only a typed step reaches here. Setting NumberOfSteps runs
                // OnNumberOfStepsChanged, which derives StepValue again. Example: 0 to 100 with
                // step 20 gives 100/20+1 = 6 steps, and then step 100/5 = 20.
                NumberOfSteps = ((StopAt - StartAt) / StepValue) + 1;
            }

            /// <summary>
            /// Integer division truncates, so a typed step that does not divide the span is
            /// replaced. For example, 0 to 100 with step 30 gives 100/30+1 = 4 steps, then 100/3 =
            /// 33. A count of 0 or 1 divides by 1, and a stop below the start gives a negative
            /// step.
            /// </summary>
            private int GetStepSize ()
            {
                return (StopAt - StartAt) / (NumberOfSteps > 1 ? NumberOfSteps - 1 : 1);
            }

            /// <summary>
            /// Builds a new StaticTestSettings from the current values, so later edits to this view
            /// model do not change the returned object.
            /// </summary>
            public StaticTestSettings ToStaticTestSettings ()
            {
                return new StaticTestSettings
                {
                    StartAt = StartAt,
                    StopAt = StopAt,
                    NumberOfSteps = NumberOfSteps,
                    StableStepControlRange = StableStepControlRange,
                    StableStepDurationMs = StableStepDurationMs,
                    SampleIntervalMs = SampleIntervalMs,
                    NumberOfSamples = NumberOfSamples,
                    AutoBrakeAfterTest = AutoBrakeAfterTest,
                    AutoBrakeEndSpeed = AutoBrakeEndSpeed,
                    AutoBrakeRampTime = AutoBrakeRampTime,
                    AutoBrakePercentage = AutoBrakePercentage
                };
            }
        }
    }
}
