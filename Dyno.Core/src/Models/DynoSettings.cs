/*
 * Holds application-wide settings with their defaults: the selected vehicle, session and loss run,
 * hardware and dyno geometry, thermal limits, brake-control limits, load-cell calibration, and
 * settings for static, dynamic and transient tests. Every property is a read-write auto-property
 * set inline, so a new instance already carries complete defaults. Each instance also gets its own
 * calibration table and its own nested settings objects. The speed and RPM variants of the static
 * and transient settings are separate objects, and a control-mode enum sits beside each pair.
 */
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using Dyno.Core.Helpers;
using System.Text.Json;

namespace Dyno.Core.Models
{
    public class DynoSettings
    {
        public bool EnableDiagnosticsMessageLogging { get; set; } = false;
        public string UpdateSourceUrl { get; set; } = "https://updates.example/NewDynoReleases";

        public Dictionary<string, string> ApplicationSettings { get; set; } = new();
        public SpeedType DynamicSpeedControlMode { get; set; }


        /// <summary>
        /// These nullable ids stay null until a selection is stored.
        /// </summary>
        public int? SelectedVehicleId { get; set; } = null;
        public int? SelectedSessionId { get; set; } = null;
        public int? SelectedVehicleDrivelineLossesRunId { get; set; } = null;
        public EngineRpmSource EngineRpmSource { get; set; }
        public decimal EngineRpmRatio { get; set; } = 1;


        // hardware settings
        public string ActiveIO { get; set; } = "DataGenerator";
        public string ChannelConfig { get; set; } = "ChassisDynoChannelConfig1";

        public int PresentationInterval { get; set; } = 200;
        public int PresentationIntervalSlow { get; set; } = 1000;
        public int PresentationIntervalFast { get; set; } = 100;

        /// <summary>
        /// The default "UserDefined" matches the Code of the last built-in DynoSpecifications
        /// entry, whose diameter of 1 and inertia of 0 equal the defaults below.
        /// </summary>
        public string DynoModel { get; set; } = "UserDefined";

        public decimal RollerDiameter { get; set; } = 1m;  // in meter
        public decimal DynoInertia { get; set; } = 0.0m;  // in kg.m^2
        /// <summary>
        /// Empty by default, like the UserDefined entry, which has no coefficients.
        /// </summary>
        public double[] LossesCoefficients { get; set; } = Array.Empty<double>();

        // thermal safety settings
        public int MaxBrakeTemp { get; set; } = 150; // in °C
        public int BrakeTempHysteresis { get; set; } = 10; // in °C
        public int MaxEngineCoolantTemp { get; set; } = 105; // in °C
        public int EngineCoolantTempHysteresis { get; set; } = 5; // in °C
        public int MaxEngineOilTemp { get; set; } = 120; // in °C
        public int EngineOilTempHysteresis { get; set; } = 10; // in °C

        // brakecontrol settings
        public decimal VehicleInertia { get; set; } = 5.0m;
        public int BrakeControlMaxRpm { get; set; } = 10000;
        public int BrakeControlMinRpm { get; set; } = 1000;
        public int BrakeControlMaxSpeed { get; set; } = 300;
        public int BrakeControlMinSpeed { get; set; } = 20;
        public int BrakeControlMaxTorque { get; set; } = 600;
        public int BrakeControlMaxSlope { get; set; } = 30;

        // loadcell
        public decimal LoadCellTheoreticalGain { get; set; } = 200m;
        public decimal LoadCellCalibrationArmLength { get; set; } = 1.0194m;
        public decimal LoadCellMaxTorque { get; set; } = 1000;
        public decimal LoadCellMaxVoltage { get; set; } = 5m;
        /// <summary>
        /// A fresh two-point table is created for every settings instance, so edits to one instance
        /// don't reach another.
        /// </summary>
        public InterpolationDataTable LoadCell1Calibration { get; set; } =
            new InterpolationDataTable
            {
                new DataPoint(0, 0),
                new DataPoint(5, 100)
            };
        public decimal LoadCell1ZeroVoltage { get; set; } = 1m;
        public bool LoadCellEnableAutoZero { get; set; } = true;
        public int LoadCellAutoZeroInterval { get; set; } = 5;

        // tests settings
        public BrakeControlMode StaticTestControlMode { get; set; } = BrakeControlMode.Speed;
        /// <summary>
        /// Uses the class defaults 50 to 150 over 5 steps, so StepValue is (150 − 50) / 4 = 25.
        /// </summary>
        public StaticTestSettings StaticTestSettingsForSpeed { get; set; } = new();
        /// <summary>
        /// These override the class defaults for RPM mode: (8000 − 2000) / 5 gives steps of 1200,
        /// so the steps are 2000, 3200, 4400, 5600, 6800 and 8000.
        /// </summary>
        public StaticTestSettings StaticTestSettingsForRpm { get; set; } = new()
        {
            StartAt = 2000,
            StopAt = 8000,
            NumberOfSteps = 6,
            NumberOfSamples = 5,
            SampleIntervalMs = 100,
            StableStepDurationMs = 1000,
            StableStepControlRange = 10
        };

        public DynamicTestSettings DynamicTestSettings { get; set; } = new();

        public BrakeControlMode TransientTestControlMode { get; set; } = BrakeControlMode.Speed;
        /// <summary>
        /// Uses the class defaults: StartAt null, StopAt 200 and SweepTime 10.
        /// </summary>
        public TransientTestSettings TransientTestSettingsForSpeed { get; set; } = new();
        /// <summary>
        /// The RPM variant sets its own start and stop with a shorter sweep of 6, while StopAt is
        /// replaced and the auto-brake values keep the class defaults.
        /// </summary>
        public TransientTestSettings TransientTestSettingsForRpm { get; set; } = new()
        {
            StartAt = 2000,
            StopAt = 8000,
            SweepTime = 6,
        };

        // Pulse settings
        public decimal EngineRpmPulsesPerRev { get; set; } = 1m;

        /// <summary>
        /// Nested type repeating the outer load-cell properties under the same names; its values
        /// are kept separately from the outer ones.
        /// </summary>
        public class LoadCellSettings
        {
            public decimal LoadCellTheoreticalGain { get; set; } = 200m;
            public decimal LoadCellCalibrationArmLength { get; set; } = 1.0194m;
            public decimal LoadCellMaxTorque { get; set; } = 1000;
            public decimal LoadCellMaxVoltage { get; set; } = 5m;
            public InterpolationDataTable LoadCell1Calibration { get; set; } =
                new InterpolationDataTable
                {
                    new DataPoint(0, 0),
                    new DataPoint(0, 0)
                };
            public decimal LoadCell1ZeroVoltage { get; set; } = 1m;
        }
    }
}
