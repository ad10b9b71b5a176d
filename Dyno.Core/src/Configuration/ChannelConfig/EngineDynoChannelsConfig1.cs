/*
 * Builds the engine dyno's channel table: acquisition channels, measured value channels, and
 * calculated channels whose lambdas derive power, correction factor, brake and throttle setpoints,
 * fan state and a brake temperature alert from other channels' current values. After each
 * calculated channel, AddChannelConfiguration calls record which source channel numbers feed it,
 * in CalculatedChannelConfiguration. The closing sections map named inputs to the 1001–1051
 * channels, those channels to value channels, and selected channels to named outputs.
 * InitializeChannels only appends and never clears, so a second call on the same instance adds
 * every entry again and fails.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Configuration.ChannelConfig;

/// <summary>
/// Holds one fixed channel layout; every entry is created by InitializeChannels in the inherited
/// Channels, InputChannelConfiguration, ValueChannelConfiguration, OutputChannelConfiguration and
/// CalculatedChannelConfiguration collections.
/// </summary>
public class EngineDynoChannelsConfig1 : ChannelsConfiguration
{
    /// <summary>
    /// Channels are added in no numeric order (24, 25 and 43 come after 42). The only check on them
    /// is the uniqueness test at the end, which runs after all the maps have been filled.
    /// </summary>
    public void InitializeChannels()
    {
        Channels.Add(new ChannelConfiguration { Number = 0, Name = "Time", Units = "s", Precision = 3 });
        // Filtering is switched off here, but the filter type and factor are still set, so turning
        // FilterEnabled on uses a moving average with factor 3.
        Channels.Add(new ChannelConfiguration{Number = 1, Name = "EngineRPM", FilterEnabled = false, FilterType = FilterType.MovingAverage, FilterFactor = 3, Units = "rpm", Precision = 0});
        // Torque comes from an analog input through the Linear1 conversion, with gain 100 and a
        // zero-voltage offset of 0.1. BrakePower reads this channel by its literal number 2.
        Channels.Add(new ChannelConfiguration { Number = 2, Name = "EngineTorque", FilterEnabled = false, FilterType = FilterType.ExpSmoothing, FilterFactor = 3, Units = "Nm", Precision = 0, AnalogChannel = true, AnalogConversion = AnalogConversion.Linear1, AnalogGain = 100, AnalogZeroVoltage = 0.1m });
        Channels.Add(new ChannelConfiguration { Number = 4, Name = "AmbientAirTemp", Units = "°C", Precision = 1 });
        Channels.Add(new ChannelConfiguration { Number = 5, Name = "AmbientAirPressure", Units = "mBar", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 6, Name = "EngineCoolantTemp", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 7, Name = "IntakeAirTemp", Units = "°C", Precision = 1 });
        Channels.Add(new ChannelConfiguration { Number = 8, Name = "IntakePressure", Units = "mBar", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 9, Name = "OilTemp", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 10, Name = "BrakeTemp", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 11, Name = "ExhaustTemp1", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 12, Name = "ExhaustTemp2", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 13, Name = "ExhaustTemp3", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 14, Name = "ExhaustTemp4", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 15, Name = "ExhaustTemp5", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 16, Name = "ExhaustTemp6", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 17, Name = "ExhaustTemp7", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 18, Name = "ExhaustTemp8", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 19, Name = "ExhaustTemp9", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 20, Name = "ExhaustTemp10", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 21, Name = "ExhaustTemp11", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 22, Name = "ExhaustTemp12", Units = "°C", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 23, Name = "BatteryVoltage", Units = "V", Precision = 1 });
        Channels.Add(new ChannelConfiguration { Number = 26, Name = "ThrottlePositionSensor", Units = "%", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 31, Name = "Lambda1", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 32, Name = "Lambda2", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 33, Name = "Lambda3", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 34, Name = "Lambda4", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 35, Name = "Lambda5", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 36, Name = "Lambda6", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 37, Name = "Lambda7", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 38, Name = "Lambda8", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 39, Name = "Lambda9", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 40, Name = "Lambda10", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 41, Name = "Lambda11", Units = "AFR", Precision = 2 });
        Channels.Add(new ChannelConfiguration { Number = 42, Name = "Lambda12", Units = "AFR", Precision = 2 });
        // These operator inputs have no Calculation. RequestedSetpoint is filled from raw channel
        // 1019 (see the value map below), and every setpoint lambda reads them.
        Channels.Add(new ChannelConfiguration { Number = 24, Name = "RequestedSetpoint", Units = "%", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 25, Name = "BrakeControlMode" });
        Channels.Add(new ChannelConfiguration { Number = 43, Name = "RequestedThrottle", Precision = 0 });
        // WarningOutput and TestActiveOutput have no calculation attached in this method. Both are
        // routed to outputs, and TestActiveOutput also gates the setpoint and throttle lambdas.
        Channels.Add(new ChannelConfiguration { Number = 501, Name = "WarningOutput", Precision = 0 });
        Channels.Add(new ChannelConfiguration { Number = 502, Name = "TestActiveOutput", Precision = 0 });


        // A calculation receives its own channel and a context; it reads other channels' current
        // values from the context and publishes its result with SetValue.
        Channels.Add(new ChannelConfiguration{ Number = 106, Name = "BrakePower", Units = "kW", Precision=1, Calculation = (channel,context) => {
            var rpm = context.Channels[ValueChannels.EngineRPM].Value;
            // Torque is read by the literal number 2, not through ValueChannels, so renumbering
            // EngineTorque means changing this line and the registration below it.
            var torque = context.Channels[2].Value;
            channel.SetValue(DynoMath.CalculatePower(torque, rpm));
        }});
        // Each registration names a source channel and the calculated channel that depends on it;
        // 106 is registered under both of its inputs, 1 and 2.
        AddChannelConfiguration(1, 106);
        AddChannelConfiguration(2, 106);

        Channels.Add(new ChannelConfiguration { Number = 107, Name = "DynoLoss", Units = "kW", Precision = 1, Calculation = (channel,context) => {
            var rpm = context.Channels[ValueChannels.EngineRPM].Value;
            // The loss is interpolated at the current rpm from the DynoLosses table and is given
            // in the same kW units as BrakePower, which it is added to.
            var dynoLoss = Interpolation.Interpolate(DynoLosses.GetDynoLossesData(), rpm);
            channel.SetValue(dynoLoss);
        }});
        AddChannelConfiguration(1, 107);

        // Engine power is brake power plus dyno loss, e.g. 80 kW at the brake plus 4 kW of loss
        // gives 84 kW; the loss and power channels must be current before this runs.
        Channels.Add(new ChannelConfiguration { Number = 100, Name = "EnginePower", Units = "kW", Precision = 1, Calculation = (channel,context) => {
             var power = context.Channels[ValueChannels.BrakePower].Value;
             var dynoLoss = context.Channels[ValueChannels.DynoLoss].Value;
             channel.SetValue(power+dynoLoss);
        }});
        // Both intermediate channels 106 and 107 are registered, so a change in either one reaches
        // EnginePower and, through 100, the Hp and EEC channels further down.
        AddChannelConfiguration(106, 100);
        AddChannelConfiguration(107, 100);

        Channels.Add(new ChannelConfiguration { Number = 103, Name = "EnginePowerHp", Units = "Hp", Precision = 1, Calculation = (channel,context) => {
            var power = context.Channels[ValueChannels.EnginePower].Value;
            channel.SetValue(DynoMath.ConvertFromKwToHP(power));
        }});
        AddChannelConfiguration(100, 103);

        // The factor depends only on ambient pressure and temperature (channels 5 and 4), which is
        // why only those two are registered for it.
        Channels.Add(new ChannelConfiguration{Number = 101, Name = "EECCorrection", Precision = 3, Calculation = (channel,context) => {
             var ambientAirPressure = context.Channels[ValueChannels.AmbientAirPressure].Value;
             var ambientAirTemp = context.Channels[ValueChannels.AmbientAirTemp].Value;
             channel.SetValue(DynoMath.EECCorrectionFactor(ambientAirPressure, ambientAirTemp));
        }});
        AddChannelConfiguration(5, 101);
        AddChannelConfiguration(4, 101);

        // Corrected power is a plain product, e.g. 84 kW × 1.02 = 85.68 kW, shown to one decimal.
        Channels.Add(new ChannelConfiguration { Number = 102, Name = "EECEnginePower", Units = "kW", Precision = 1, Calculation = (channel,context) => {
             var correctionFactor = context.Channels[ValueChannels.EECCorrection].Value;
             var power = context.Channels[ValueChannels.EnginePower].Value;
             channel.SetValue(power*correctionFactor);
        }});
        AddChannelConfiguration(101, 102);
        AddChannelConfiguration(100, 102);

        Channels.Add(new ChannelConfiguration { Number = 104, Name = "EECEnginePowerHp", Units = "Hp", Precision = 1, Calculation = (channel,context) => {
             var power = context.Channels[ValueChannels.EECEnginePower].Value;
             channel.SetValue(DynoMath.ConvertFromKwToHP(power));
        }});
        AddChannelConfiguration(102, 104);



        // When the mode is Rpm and no test is running, the slider percentage is scaled to the
        // configured maximum; otherwise SetValue is not called, so this calculation leaves the
        // channel's value as it was.
        Channels.Add(new ChannelConfiguration { Number = 45, Name = "RpmSetpoint", Units = "rpm", Precision=0, Calculation = (channel,context) => {
             var sliderValue = context.Channels[ValueChannels.RequestedSetpoint].Value;
             var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
             // TestActiveOutput is read as a number and converted: any nonzero value counts as
             // active.
             var isTestActive = Convert.ToBoolean(context.Channels[ValueChannels.TestActiveOutput].Value);
             if(mode == BrakeControlMode.Rpm && !isTestActive)
             {
                var maxSetpoint = context.DynoSettings.BrakeControlMaxRpm;
                // Worked example: slider 50 with BrakeControlMaxRpm 6000 gives 50 × 6000 / 100.0m
                // = 3000. The division uses a decimal literal, and the multiplication comes first.
                var setpoint =  sliderValue * maxSetpoint / 100.0m;
                channel.SetValue(setpoint);
             }
        }});
        // Each of the four mode setpoints depends on the slider (24), the mode (25) and the
        // test-active flag (502), so changing any of them re-evaluates it.
        AddChannelConfiguration(24, 45);
        AddChannelConfiguration(25, 45);
        AddChannelConfiguration(502, 45);

        // Same pattern as RpmSetpoint, applied in Torque mode and scaled against
        // BrakeControlMaxTorque.
        Channels.Add(new ChannelConfiguration { Number = 46, Name = "TorqueSetpoint", Units = "Nm", Precision=0, Calculation = (channel,context) => {
             var sliderValue = context.Channels[ValueChannels.RequestedSetpoint].Value;
             var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
             var isTestActive = Convert.ToBoolean(context.Channels[ValueChannels.TestActiveOutput].Value);
             if(mode == BrakeControlMode.Torque && !isTestActive)
             {
                var maxSetpoint = context.DynoSettings.BrakeControlMaxTorque;
                var setpoint =  sliderValue * maxSetpoint / 100.0m;
                channel.SetValue(setpoint);
             }
        }});
        AddChannelConfiguration(24, 46);
        AddChannelConfiguration(25, 46);
        AddChannelConfiguration(502, 46);

        // Same pattern in Speed mode, scaled against BrakeControlMaxSpeed.
        Channels.Add(new ChannelConfiguration { Number = 47, Name = "SpeedSetpoint", Units = "Km/h", Precision=0, Calculation = (channel,context) => {
             var sliderValue = context.Channels[ValueChannels.RequestedSetpoint].Value;
             var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
             var isTestActive = Convert.ToBoolean(context.Channels[ValueChannels.TestActiveOutput].Value);
             if(mode == BrakeControlMode.Speed && !isTestActive)
             {
                var maxSetpoint = context.DynoSettings.BrakeControlMaxSpeed;
                var setpoint =  sliderValue * maxSetpoint / 100.0m;
                channel.SetValue(setpoint);
             }
        }});
        AddChannelConfiguration(24, 47);
        AddChannelConfiguration(25, 47);
        AddChannelConfiguration(502, 47);

        // Same pattern in Slope mode, scaled against BrakeControlMaxSlope; it keeps one decimal.
        Channels.Add(new ChannelConfiguration { Number = 48, Name = "SlopeSetpoint", Units = "%", Precision=1, Calculation = (channel,context) => {
             var sliderValue = context.Channels[ValueChannels.RequestedSetpoint].Value;
             var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
             var isTestActive = Convert.ToBoolean(context.Channels[ValueChannels.TestActiveOutput].Value);
             if(mode == BrakeControlMode.Slope && !isTestActive)
             {
                var maxSetpoint = context.DynoSettings.BrakeControlMaxSlope;
                var setpoint =  sliderValue * maxSetpoint / 100.0m;
                channel.SetValue(setpoint);
             }
        }});
        AddChannelConfiguration(24, 48);
        AddChannelConfiguration(25, 48);
        AddChannelConfiguration(502, 48);

        // The brake setpoint sent to the output picks one source according to the mode: zero for
        // None, the raw slider for Percentage, or the matching mode setpoint channel.
        Channels.Add(new ChannelConfiguration { Number = 3, Name = "BrakeSetpoint", Precision=1, Calculation = (channel,context) => {
             var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
             // A mode value not listed in these cases matches nothing, and the switch then makes
             // no SetValue call.
             switch (mode)
            {
                case BrakeControlMode.None:
                    channel.SetValue(0);
                    break;
                case BrakeControlMode.Percentage:
                    channel.SetValue(context.Channels[ValueChannels.RequestedSetpoint].Value);
                    break;
                case BrakeControlMode.Rpm:
                    channel.SetValue(context.Channels[ValueChannels.RpmSetpoint].Value);
                    break;
                case BrakeControlMode.Torque:
                    channel.SetValue(context.Channels[ValueChannels.TorqueSetpoint].Value);
                    break;
                case BrakeControlMode.Speed:
                    channel.SetValue(context.Channels[ValueChannels.SpeedSetpoint].Value);
                    break;
                case BrakeControlMode.Slope:
                    channel.SetValue(context.Channels[ValueChannels.SlopeSetpoint].Value);
                    break;
            }

            // The brake temperature alert is checked after the switch, so whenever channel 201 is
            // above zero the setpoint is forced to 0, whatever the mode selected.
            if(context.Channels[201].Value > 0)
            {
                channel.SetValue(0);
            }

        }});
        // Registered under the slider, the mode, all four mode setpoints and the alert (201), so a
        // change in any of them recomputes the brake setpoint.
        AddChannelConfiguration(24, 3);
        AddChannelConfiguration(25, 3);
        AddChannelConfiguration(45, 3);
        AddChannelConfiguration(46, 3);
        AddChannelConfiguration(47, 3);
        AddChannelConfiguration(48, 3);
        AddChannelConfiguration(201, 3);

        // The requested throttle is passed straight to the throttle output, but only while no test
        // is active; during a test this calculation does not touch the value.
        Channels.Add(new ChannelConfiguration { Number = 44, Name = "ThrottleOutput", Precision=0, Calculation = (channel,context) => {
           var isTestActive = Convert.ToBoolean(context.Channels[ValueChannels.TestActiveOutput].Value);
           if(!isTestActive)
           {
                var throttle = context.Channels[ValueChannels.RequestedThrottle].Value;
               channel.SetValue(throttle);
           }
        } });
        AddChannelConfiguration(43, 44);
        AddChannelConfiguration(502, 44);

        // The cooling fan uses hysteresis driven by its own previous value (0 or 1), so the same
        // rpm and coolant temperature can leave it on or off depending on its current state.
        Channels.Add(new ChannelConfiguration{ Number = 105, Name = "CoolingFan", Precision=0, Calculation = (channel,context) => {
            var rpm =  context.Channels[ValueChannels.EngineRPM].Value;
            var coolantTemp =  context.Channels[ValueChannels.EngineCoolantTemp].Value;
            // The fan turns on at 2000 rpm or more with coolant at 50 or above, or at any rpm with
            // coolant at 90 or above.
            var turnOn = (rpm >= 2000 && coolantTemp >=50) || (coolantTemp >=90);
            // While the fan is on, it is released only at 2000 rpm or more with coolant below 45,
            // or below 1995 rpm with coolant below 85. While it is off, turnOff is true, so it
            // stays off until turnOn holds.
            var turnOff = channel.Value == 1 && ((rpm >= 2000 && coolantTemp < 45) || (rpm < 1995 && coolantTemp < 85)) || (channel.Value == 0);
            // Trace: fan on, 2500 rpm, coolant 47 gives turnOn false and turnOff false, so the
            // output stays 1. At coolant 44, turnOff becomes true and the output drops to 0.
            channel.SetValue(turnOn || !turnOff ? 1 : 0);
        } });
        AddChannelConfiguration(1, 105);
        AddChannelConfiguration(6, 105);

        // This alert feeds BrakeSetpoint, which zeroes the brake demand while the alert is above
        // zero.
        Channels.Add(new ChannelConfiguration{ Number = 201, Name = "BrakeTemperatureAlert", Precision=0, Calculation = (channel,context) => {
           var brakeTemp = context.Channels[ValueChannels.BrakeTemp].Value;
           // The previous alert state, taken from this channel's own value, is passed to GetState
           // together with the brake temperature and the limits 250 and 245; the result is stored
           // as 1 or 0.
           var state = (channel.Value > 0).GetState(brakeTemp, 250, 245);
           channel.SetValue(state ? 1 : 0);
        } });
        AddChannelConfiguration(10, 201);


        // Channels 1001 to 1051 receive the raw input data; each one is fed from the input name
        // listed in the map below.
        Channels.Add(new ChannelConfiguration { Number = 1001, Name = "SimulatedData1_1" });
        Channels.Add(new ChannelConfiguration{ Number = 1002, Name = "SimulatedData1_2" });
        Channels.Add(new ChannelConfiguration{ Number = 1003, Name = "SimulatedData1_3" });
        // This raw input is converted by interpolating in the NTC sensor table instead of a linear
        // gain; it feeds OilTemp (9) through the value map.
        Channels.Add(new ChannelConfiguration{ Number = 1004, Name = "SimulatedData1_4", AnalogChannel = true, AnalogConversion = AnalogConversion.Interpolation, InterpolationDataTable = NtcTempSensor.GetNtcData() });
        Channels.Add(new ChannelConfiguration{ Number = 1005, Name = "SimulatedData1_5" });
        Channels.Add(new ChannelConfiguration{ Number = 1006, Name = "SimulatedData1_6" });
        Channels.Add(new ChannelConfiguration{ Number = 1007, Name = "SimulatedData1_7" });
        Channels.Add(new ChannelConfiguration{ Number = 1008, Name = "SimulatedData1_8" });
        Channels.Add(new ChannelConfiguration{ Number = 1009, Name = "SimulatedData1_9" });
        Channels.Add(new ChannelConfiguration{ Number = 1010, Name = "SimulatedData1_10" });
        Channels.Add(new ChannelConfiguration{ Number = 1011, Name = "SimulatedData1_11" });
        // This raw input uses linear conversion with gain 205 and offset 0.1; it feeds
        // IntakePressure (8).
        Channels.Add(new ChannelConfiguration{ Number = 1012, Name = "SimulatedData1_12", AnalogChannel = true, AnalogConversion = AnalogConversion.Linear1, AnalogGain = 205, AnalogZeroVoltage = 0.1m });
        Channels.Add(new ChannelConfiguration{ Number = 1013, Name = "SimulatedData1_13" });
        Channels.Add(new ChannelConfiguration{ Number = 1014, Name = "SimulatedData1_14" });
        Channels.Add(new ChannelConfiguration{ Number = 1015, Name = "SimulatedData1_15" });
        Channels.Add(new ChannelConfiguration{ Number = 1016, Name = "SimulatedData1_16" });
        Channels.Add(new ChannelConfiguration{ Number = 1017, Name = "SimulatedData1_17" });
        Channels.Add(new ChannelConfiguration{ Number = 1018, Name = "SimulatedData1_18" });
        // This raw input uses linear conversion with gain 20 and offset 0.1; it feeds
        // RequestedSetpoint (24), the slider that drives every setpoint.
        Channels.Add(new ChannelConfiguration{ Number = 1019, Name = "SimulatedData1_19", AnalogChannel = true, AnalogConversion = AnalogConversion.Linear1, AnalogGain = 20, AnalogZeroVoltage = 0.1m });
        Channels.Add(new ChannelConfiguration{ Number = 1020, Name = "SimulatedData1_20" });
        // The two digital inputs raise an event on a rising edge. They have no value mapping
        // below, so none of the channels above receives their values.
        Channels.Add(new ChannelConfiguration{ Number = 1050, Name = "SimulatedData1_50", DigitalChannelWithEventOnRising = true });
        Channels.Add(new ChannelConfiguration{ Number = 1051, Name = "SimulatedData1_51", DigitalChannelWithEventOnRising = true });

        // Input Channels
        InputChannelConfiguration.Add("SimulatedData1_1", 1001);
        // Each input name maps to one of the raw channel numbers declared above; the names match
        // those channels' Name values.
        InputChannelConfiguration.Add("SimulatedData1_2", 1002);
        InputChannelConfiguration.Add("SimulatedData1_3", 1003);
        InputChannelConfiguration.Add("SimulatedData1_4", 1004);
        InputChannelConfiguration.Add("SimulatedData1_5", 1005);
        InputChannelConfiguration.Add("SimulatedData1_6", 1006);
        InputChannelConfiguration.Add("SimulatedData1_7", 1007);
        InputChannelConfiguration.Add("SimulatedData1_8", 1008);
        InputChannelConfiguration.Add("SimulatedData1_9", 1009);
        InputChannelConfiguration.Add("SimulatedData1_10", 1010);
        InputChannelConfiguration.Add("SimulatedData1_11", 1011);
        InputChannelConfiguration.Add("SimulatedData1_12", 1012);
        InputChannelConfiguration.Add("SimulatedData1_13", 1013);
        InputChannelConfiguration.Add("SimulatedData1_14", 1014);
        InputChannelConfiguration.Add("SimulatedData1_15", 1015);
        InputChannelConfiguration.Add("SimulatedData1_16", 1016);
        InputChannelConfiguration.Add("SimulatedData1_17", 1017);
        InputChannelConfiguration.Add("SimulatedData1_18", 1018);
        InputChannelConfiguration.Add("SimulatedData1_19", 1019);
        InputChannelConfiguration.Add("SimulatedData1_20", 1020);
        InputChannelConfiguration.Add("SimulatedData1_50", 1050);
        InputChannelConfiguration.Add("SimulatedData1_51", 1051);

        // Value Channels
        ValueChannelConfiguration.Add(1001, 1);
        // Each pair maps a raw channel to a value channel. The order does not follow the targets:
        // 1009 feeds AmbientAirTemp (4) and 1011 feeds AmbientAirPressure (5).
        ValueChannelConfiguration.Add(1002, 2);
        ValueChannelConfiguration.Add(1003, 6);
        ValueChannelConfiguration.Add(1004, 9);
        ValueChannelConfiguration.Add(1005, 11);
        ValueChannelConfiguration.Add(1006, 12);
        ValueChannelConfiguration.Add(1007, 13);
        ValueChannelConfiguration.Add(1008, 14);
        ValueChannelConfiguration.Add(1009, 4);
        ValueChannelConfiguration.Add(1010, 7);
        ValueChannelConfiguration.Add(1011, 5);
        ValueChannelConfiguration.Add(1012, 8);
        ValueChannelConfiguration.Add(1013, 10);
        ValueChannelConfiguration.Add(1014, 31);
        ValueChannelConfiguration.Add(1015, 32);
        ValueChannelConfiguration.Add(1016, 33);
        ValueChannelConfiguration.Add(1017, 34);
        ValueChannelConfiguration.Add(1018, 23);
        ValueChannelConfiguration.Add(1019, 24);
        ValueChannelConfiguration.Add(1020, 43);

        // Output Channels
        OutputChannelConfiguration.Add(105, "SimulatedData1_101");
        // Each pair maps a channel number to the name of the output that receives its value: the
        // fan state, the warning and test flags, the brake setpoint (3) and the throttle output
        // (44).
        OutputChannelConfiguration.Add(501, "SimulatedData1_102");
        OutputChannelConfiguration.Add(502, "SimulatedData1_103");
        OutputChannelConfiguration.Add(3, "SimulatedData1_201");
        OutputChannelConfiguration.Add(44, "SimulatedData1_202");

        // Counts distinct channel numbers against the list length. With one repeated number among
        // 70 entries, 69 is not equal to 70 and initialization fails. Only Channels is checked,
        // not the maps.
        if (Channels.Select(x => x.Number).Distinct().Count() != Channels.Count)
        {
            throw new Exception("Not all channel numbers are unique!");
        }
    }

    /// <summary>
    /// Records that calculatedChannel depends on channel, building a map from each source number to
    /// the calculated channels that use it.
    /// </summary>
    private void AddChannelConfiguration(int channel, int calculatedChannel)
    {
        // TryAdd creates an empty list the first time a source number appears and leaves an
        // existing list alone, so several dependants can share a source.
        CalculatedChannelConfiguration.TryAdd(channel, []);
        // No duplicate check is made: registering the same pair twice stores the dependant twice.
        CalculatedChannelConfiguration[channel].Add(calculatedChannel);
    }
}
