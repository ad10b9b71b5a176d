/*
 * Defines the enumerations for dyno modes, calibration steps and test states.
 */
namespace Dyno.Core.Models.Enums
{
    public enum AnalogConversion
    {
        Linear1 = 1,
        Linear2 = 2,
        Interpolation = 3
    }

    public enum BrakeControlMode
    {
        /// <summary>
        /// The alert actions write this zero value to disable brake control.
        /// </summary>
        None = 0,
        Percentage = 1,
        Rpm = 2,
        Torque = 3,
        Speed = 4,
        Slope = 5
    }

    public enum DriveType
    {
        FrontWheel = 0,
        RearWheel = 1,
        AllWheels = 2
    }

    /// <summary>
    /// The dynamic, static and transient test status enums all start at InActive 0 and end with
    /// BrakeAfterTest.
    /// </summary>
    public enum DynamicPowerTestStatus
    {
        InActive = 0,
        WaitingForStartSpeed = 1,
        MeasurementActive = 2,
        BrakeAfterTest = 3
    }

    /// <summary>
    /// With no explicit values, None is 0 and FixedRatio is 3.
    /// </summary>
    public enum EngineRpmSource
    {
        None,
        FrequencyInput,
        CalibratedRatio,
        FixedRatio
    }

    public enum FilterType
    {
        MovingAverage,
        ExpSmoothing
    }

    public enum LoadCellCalibrationSteps
    {
        Inactive = 0,
        CalibrationStarted = 1,
        ZeroVoltageWithArmRecorded = 2,
        PointRecorded = 3,
        AllPointsRecorded = 4,
        /// <summary>
        /// ZeroVoltageRecorded is numbered 5, after AllPointsRecorded, so ordering by value does
        /// not follow the member order used elsewhere.
        /// </summary>
        ZeroVoltageRecorded = 5
    }

    public enum LoadCellCalibrationType
    {
        Calibration,
        Verification
    }

    public enum PresentationUpdateRate
    {
        Normal = 0,
        Slow = 1,
        Fast = 2
    }

    public enum SpeedType
    {
        Speed = 0,
        Rpm = 1
    }

    public enum StaticPowerTestStatus
    {
        InActive = 0,
        Active = 1,
        BrakeAfterTest = 2
    }

    public enum TestType
    {
        Dynamic,
        Transient,
        Static,
        Losses,
        Log
    }

    public enum TpsCalibrationSteps
    {
        Inactive = 0,
        CalibrationStarted = 1,
        ZeroVoltageRecorded = 2,
        FullThrottleRecorded = 3
    }

    public enum TransientPowerTestStatus
    {
        InActive = 0,
        WaitingForStartSpeed = 1,
        SweepActive = 2,
        BrakeAfterTest = 3
    }
}
