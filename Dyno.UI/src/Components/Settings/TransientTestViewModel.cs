/*
 * Keeps two sets of transient test settings, one for speed control and one for rpm control, and
 * exposes whichever matches the selected brake control mode as CurrentTransientTestSettings along
 * with matching unit labels. Each nested settings view model copies a TransientTestSettings model
 * in its constructor and builds a new one on demand. Edits inside either settings object are
 * re-raised as PropertyChanged on this outer view model. Both settings objects must be assigned
 * before the mode changes or SetCurrentTestSettings runs, or the current settings become null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using Dyno.UI.Models;

namespace Dyno.UI.Components.Settings
{
    public partial class TransientTestViewModel : ChangeTrackingViewModel
    {
        private TransientTestSettingsViewModel _settingsForSpeed;
        private TransientTestSettingsViewModel _settingsForRpm;

        /// <summary>
        /// Option lists for the UI to bind to. They start with fixed contents and are replaced only
        /// by assigning a new collection.
        /// </summary>
        [ObservableProperty]
        private List<BrakeControlMode> _brakeControlModes = [BrakeControlMode.Speed, BrakeControlMode.Rpm];

        [ObservableProperty]
        private List<SpeedType> _speedTypes = [SpeedType.Speed, SpeedType.Rpm];

        [ObservableProperty]
        private IEnumerable<int> _sampleIntervals = [100, 200, 250, 500, 1000, 2000];

        [ObservableProperty]
        private BrakeControlMode _selectedTransientControlMode;

        [ObservableProperty]
        private TransientTestSettingsViewModel _currentTransientTestSettings;

        [ObservableProperty]
        private string _transientModeUnits;

        [ObservableProperty]
        private string _accelerationUnitsLabel;

        /// <summary>
        /// The toolkit calls this hook only when the mode actually changes, so setting the value it
        /// already has leaves the current settings and labels untouched.
        /// </summary>
        partial void OnSelectedTransientControlModeChanged(BrakeControlMode value)
        {
            SetCurrentTestSettings();
        }

        public TransientTestSettingsViewModel SettingsForSpeed
        {
            get { return _settingsForSpeed; }
            // The value must be non-null, because the change handler is attached straight to it.
            set
            {
                _settingsForSpeed = value;
                _settingsForSpeed.PropertyChanged += OnTestSettingsChanged;
            }
        }

        public TransientTestSettingsViewModel SettingsForRpm
        {
            get { return _settingsForRpm; }
            set
            {
                _settingsForRpm = value;
                _settingsForRpm.PropertyChanged += OnTestSettingsChanged;
            }
        }

        /// <summary>
        /// Re-raises the inner property name on this view model, so a StopAt edit reports StopAt
        /// here no matter which mode's settings it came from.
        /// </summary>
        private void OnTestSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Public so a caller can refresh after assigning the settings objects, because the
        /// mode-change hook does not fire when the mode stays the same.
        /// </summary>
        public void SetCurrentTestSettings()
        {
            // The acceleration label is built from this, so Speed gives "km/h/s" and every other
            // mode gives "rpm/s".
            TransientModeUnits = SelectedTransientControlMode == BrakeControlMode.Speed ? "km/h" : "rpm";
            AccelerationUnitsLabel = TransientModeUnits + "/s";

            // Every mode other than Speed picks the rpm settings.
            if (SelectedTransientControlMode == BrakeControlMode.Speed)
            {
                CurrentTransientTestSettings = SettingsForSpeed;
            }
            else
            {
                CurrentTransientTestSettings = SettingsForRpm;
            }
        }

        public partial class TransientTestSettingsViewModel : ChangeTrackingViewModel
        {
            [ObservableProperty]
            private int? _startAt;

            [ObservableProperty]
            private int _stopAt;

            [ObservableProperty]
            private int? _sweepTime;

            [ObservableProperty]
            private decimal? _acceleration;

            [ObservableProperty]
            private bool _autoBrakeAfterTest;

            [ObservableProperty]
            private int _autoBrakeEndSpeed;

            [ObservableProperty]
            private int _autoBrakePercentage;

            [ObservableProperty]
            private int _autoBrakeRampTime;

            /// <summary>
            /// Copies the values through the generated properties. The nullable StartAt, SweepTime
            /// and Acceleration stay null when the model has null.
            /// </summary>
            public TransientTestSettingsViewModel(TransientTestSettings transientTestSettings)
            {
                StartAt = transientTestSettings.StartAt;
                StopAt = transientTestSettings.StopAt;
                SweepTime = transientTestSettings.SweepTime;
                Acceleration = transientTestSettings.Acceleration;

                AutoBrakeAfterTest = transientTestSettings.AutoBrakeAfterTest;
                AutoBrakeEndSpeed = transientTestSettings.AutoBrakeEndSpeed;
                AutoBrakePercentage = transientTestSettings.AutoBrakePercentage;
                AutoBrakeRampTime = transientTestSettings.AutoBrakeRampTime;
            }

            /// <summary>
            /// Each call builds a new model from the current values, so later edits don't reach a
            /// model returned earlier.
            /// </summary>
            public TransientTestSettings ToTransientTestSettings()
            {
                return new TransientTestSettings()
                {
                    StartAt = StartAt,
                    StopAt = StopAt,
                    SweepTime = SweepTime,
                    Acceleration = Acceleration,

                    AutoBrakeAfterTest = AutoBrakeAfterTest,
                    AutoBrakeEndSpeed = AutoBrakeEndSpeed,
                    AutoBrakeRampTime = AutoBrakeRampTime,
                    AutoBrakePercentage = AutoBrakePercentage,
                };
            }
        }
    }
}
