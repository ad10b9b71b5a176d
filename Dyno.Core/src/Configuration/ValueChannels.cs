/*
 * Defines the integer numbers that identify channels. Time is 0, inputs run 1 to 27 and 31 to 50,
 * calculated values 100 to 117, outputs 501 and 502, one diagnostic is 601, and the Input-suffixed
 * names run 1001 to 1012. Each number is a const, so assemblies that use one compile its value in
 * and must be rebuilt if it changes.
 */
namespace Dyno.Core.Configuration;

/// <summary>
/// Every number in this class is distinct, so each one names exactly one channel. A new constant
/// has to avoid all the numbers already in use.
/// </summary>
public class ValueChannels
{
    /// <summary>
    /// Time shares 0 with the Time channel that CC_ChannelConfig adds.
    /// </summary>
    public const int Time = 0;

    // Inputs
    public const int EngineRPM = 1;
    public const int BrakeTorque = 2;
    public const int BrakeSetpoint = 3;
    public const int AmbientAirTemp = 4;
    public const int AmbientAirPressure = 5;
    public const int EngineCoolantTemp = 6;
    public const int IntakeAirTemp = 7;
    public const int IntakePressure = 8;
    public const int OilTemp = 9;
    public const int BrakeTemp = 10;
    public const int ExhaustTemp1 = 11;
    public const int ExhaustTemp2 = 12;
    public const int ExhaustTemp3 = 13;
    public const int ExhaustTemp4 = 14;
    public const int ExhaustTemp5 = 15;
    public const int ExhaustTemp6 = 16;
    public const int ExhaustTemp7 = 17;
    public const int ExhaustTemp8 = 18;
    public const int ExhaustTemp9 = 19;
    public const int ExhaustTemp10 = 20;
    public const int ExhaustTemp11 = 21;
    public const int ExhaustTemp12 = 22;
    public const int BatteryVoltage = 23;
    public const int RequestedSetpoint = 24;
    /// <summary>
    /// CC_ChannelConfig gives its BrakeControlMode channel this same number, 25.
    /// </summary>
    public const int BrakeControlMode = 25;
    public const int ThrottlePositionSensor = 26;
    public const int AmbientAirHumidity = 27;

    /// <summary>
    /// Numbers 28 to 30 are left unassigned, and Lambda1 to Lambda12 take 31 to 42 in order.
    /// </summary>
    public const int Lambda1 = 31;
    public const int Lambda2 = 32;
    public const int Lambda3 = 33;
    public const int Lambda4 = 34;
    public const int Lambda5 = 35;
    public const int Lambda6 = 36;
    public const int Lambda7 = 37;
    public const int Lambda8 = 38;
    public const int Lambda9 = 39;
    public const int Lambda10 = 40;
    public const int Lambda11 = 41;
    public const int Lambda12 = 42;
    public const int RequestedThrottle = 43;
    public const int ThrottleOutput = 44;
    public const int RpmSetpoint = 45;
    public const int TorqueSetpoint = 46;
    public const int SpeedSetpoint = 47;
    public const int SlopeSetpoint = 48;
    public const int RollerRpm = 49;
    public const int Accel = 50;

    // Calculated RTDs
    public const int EnginePower = 100;
    /// <summary>
    /// The Hp variants sit above their power counterparts: EnginePower 100 pairs with EnginePowerHp
    /// 103, and EECEnginePower 102 pairs with EECEnginePowerHp 104.
    /// </summary>
    public const int EECCorrection = 101;
    public const int EECEnginePower = 102;
    public const int EnginePowerHp = 103;
    public const int EECEnginePowerHp = 104;
    public const int CoolingFan = 105;
    public const int BrakePower = 106;
    public const int DynoLoss = 107;
    public const int AccelPower = 108;
    /// <summary>
    /// CC_ChannelConfig uses 109 for its Speed channel.
    /// </summary>
    public const int Speed = 109;
    public const int AccelTorque = 110;
    public const int TractionForce = 111;
    public const int DriveLineLoss = 112;
    public const int WheelPower = 113;
    public const int WheelTorque = 114;
    public const int EngineTorque = 115;
    public const int BrakeRpm = 116;
    public const int Accel2 = 117;

    // Outputs
    public const int AlertActive = 501;
    public const int TestActiveOutput = 502;

    // Diagnostics
    public const int Diag1 = 601;

    /// <summary>
    /// These names repeat earlier ones with an Input suffix, such as RollerRpmInput 1001 beside
    /// RollerRpm 49 and EngineRpmInput 1009 beside EngineRPM 1.
    /// </summary>
    public const int RollerRpmInput = 1001;
    public const int LoadCell1Input = 1002;
    public const int AccelInput = 1003;
    public const int Setpoint1Input = 1004;
    public const int EctInput = 1005;
    public const int OilTempInput = 1006;
    public const int BrakeTempInput = 1007;
    public const int TpsInput = 1008;
    public const int EngineRpmInput = 1009;
    public const int AmbientAirTempInput = 1010;
    public const int AmbientAirPressureInput = 1011;
    public const int AmbientAirHumidityInput = 1012;
}
