/*
 * Builds the channel table for one chassis dyno setup by filling the inherited Channels list and
 * three mapping tables in a single pass of InitializeChannels. Raw DAQ channels numbered from 1001
 * get their values from named inputs through InputChannelConfiguration. Lower-numbered channels
 * either copy and filter one of those raw channels through SourceChannel, or compute a value in a
 * Calculation lambda that reads other channels and DynoSettings through the context.
 * AddChannelConfiguration records, for each channel number, the calculated channels whose lambdas
 * read it. Last, four channels are routed to named outputs through OutputChannelConfiguration.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Configuration.ChannelConfig;

/// <summary>
/// Holds no state of its own; every entry goes into collections inherited from
/// ChannelsConfiguration.
/// </summary>
public class ChassisDynoChannelConfig1 : ChannelsConfiguration
{
    /// <summary>
    /// Nothing here checks for entries already present, so a second call adds every channel and
    /// mapping again. Entries refer to channels by number, so a dependency can name a channel that
    /// is added later, as channels 45 to 48 are.
    /// </summary>
    public void InitializeChannels()
    {
        // inputs - daq
        Channels.Add(new ChannelConfiguration() { Number = 1001, Name = "DAQ RollerRpm" });
        Channels.Add(new ChannelConfiguration() { Number = 1002, Name = "DAQ Loadcell" });
        Channels.Add(new ChannelConfiguration() { Number = 1003, Name = "DAQ Accel" });
        Channels.Add(new ChannelConfiguration() { Number = 1004, Name = "DAQ Setpoint" });
        Channels.Add(new ChannelConfiguration() { Number = 1005, Name = "DAQ ECT" });
        Channels.Add(new ChannelConfiguration() { Number = 1006, Name = "DAQ OilTemp" });
        Channels.Add(new ChannelConfiguration() { Number = 1007, Name = "DAQ BrakeTemp" });
        Channels.Add(new ChannelConfiguration() { Number = 1008, Name = "DAQ TPS", Units = "v" });
        Channels.Add(new ChannelConfiguration() { Number = 1009, Name = "DAQ EngineRPM", Units = "Hz" });
        Channels.Add(new ChannelConfiguration() { Number = 1010, Name = "DAQ AmbientAirTemp" });
        Channels.Add(new ChannelConfiguration() { Number = 1011, Name = "DAQ AmbientAirPressure" });
        Channels.Add(new ChannelConfiguration() { Number = 1012, Name = "DAQ AmbientAirHumidity" });
        // Channels 1050 and 1051 are flagged as digital channels that raise an event on a rising
        // edge. Unlike 1001 to 1012, they keep the simulated input name as their channel name.
        Channels.Add(new ChannelConfiguration() { Number = 1050, Name = "SimulatedData1_50", DigitalChannelWithEventOnRising = true });
        Channels.Add(new ChannelConfiguration() { Number = 1051, Name = "SimulatedData1_51", DigitalChannelWithEventOnRising = true });

        // Keys are external input names and values are the channel numbers added above. Each of
        // 1001 to 1012, 1050 and 1051 appears once, so each input feeds exactly one raw channel.
        InputChannelConfiguration.Add("SimulatedData1_1", 1001);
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
        InputChannelConfiguration.Add("SimulatedData1_50", 1050);
        InputChannelConfiguration.Add("SimulatedData1_51", 1051);


        // data - raw
        Channels.Add(new ChannelConfiguration() { Number = 601, Name = "Diag1", Units = "", Precision = 3 });

        // data - calculated
        Channels.Add(new ChannelConfiguration() { Number = 0, Name = "Time", Units = "s", Precision = 3 });
        // RollerRpm has no lambda. It takes its value from raw channel 1001 through SourceChannel
        // and passes it through an exponential smoothing filter with factor 4. It is the most
        // widely read result here and is registered as the source for 116, 109, 108 and 114.
        Channels.Add(new ChannelConfiguration()
        {
            Number = 49,
            Name = "RollerRpm",
            Units = "rpm",
            Precision = 0,
            FilterEnabled = true,
            FilterType = FilterType.ExpSmoothing,
            FilterFactor = 4,
            SourceChannel = 1001
        });
        // Accel is copied from 1003 without a filter, and its unit is angular. Accel2 below turns
        // it into a linear value at the roller surface.
        Channels.Add(new ChannelConfiguration() { Number = 50, Name = "Accel", Units = "rad/s²", SourceChannel = 1003 });
        // RequestedSetpoint is a percentage that channels 45 to 48 scale by their configured
        // maximums. That is why channel 24 is registered as a source for channel 3 and for 45 to
        // 48.
        Channels.Add(new ChannelConfiguration() { Number = 24, Name = "RequestedSetpoint", Units = "%", Precision = 0, SourceChannel = 1004 });

        // BrakeControlMode has neither a source nor a calculation. Channels 3 and 45 to 48 read
        // its value as a BrakeControlMode enum, and it is also sent to output SimulatedData1_101.
        Channels.Add(new ChannelConfiguration() { Number = 25, Name = "BrakeControlMode" });

        Channels.Add(new ChannelConfiguration() { Number = 6, Name = "EngineCoolantTemp", Units = "°C", SourceChannel = 1005 });
        Channels.Add(new ChannelConfiguration() { Number = 9, Name = "OilTemp", Units = "°C", SourceChannel = 1006 });
        Channels.Add(new ChannelConfiguration() { Number = 10, Name = "BrakeTemp", Units = "°C", SourceChannel = 1007 });
        Channels.Add(new ChannelConfiguration() { Number = 501, Name = "AlertActive", Precision = 0 });
        Channels.Add(new ChannelConfiguration() { Number = 105, Name = "Fan", Precision = 0 });
        Channels.Add(new ChannelConfiguration() { Number = 4, Name = "AmbientAirTemp", Precision = 0, Units = "°C", SourceChannel = 1010 });
        Channels.Add(new ChannelConfiguration() { Number = 5, Name = "AmbientAirPressure", Precision = 0, Units = "mBar", SourceChannel = 1011 });
        Channels.Add(new ChannelConfiguration() { Number = 27, Name = "AmbientAirHumidity", Precision = 0, Units = "%", SourceChannel = 1012 });
        // TPS treats the voltage on 1008 as an analog channel and converts it with the Linear1
        // conversion, using a zero voltage of 0 and a gain of 20 as that conversion's parameters.
        Channels.Add(new ChannelConfiguration()
        {
            Number = 26,
            Name = "TPS",
            Units = "%",
            Precision = 0,
            AnalogChannel = true,
            AnalogConversion = AnalogConversion.Linear1,
            AnalogZeroVoltage = 0.00m,
            AnalogGain = 20,
            SourceChannel = 1008
        });

        Channels.Add(new ChannelConfiguration()
        {
            Number = 2,
            Name = "BrakeTorque",
            Units = "Nm",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                // The stored zero voltage is subtracted before the calibration lookup, so the
                // table is indexed by the offset from the unloaded reading rather than by the raw
                // voltage.
                var voltage = context.Channels[ValueChannels.LoadCell1Input].Value - context.DynoSettings.LoadCell1ZeroVoltage;
                // The calibration table maps voltage to torque, and Interpolation.Interpolate
                // fills in values between its points.
                var torque = Interpolation.Interpolate(context.DynoSettings.LoadCell1Calibration, voltage);
                channel.SetValue(torque);
            }
        });
        // Registers BrakeTorque as a dependent of raw load cell channel 1002.
        AddChannelConfiguration(1002, 2);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 1,
            Name = "EngineRpm",
            Units = "rpm",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var engineRpmSource = context.DynoSettings.EngineRpmSource;

                // An enum value not listed here matches no case, so the channel keeps its previous
                // value.
                switch (engineRpmSource)
                {
                    case EngineRpmSource.None:
                        channel.SetValue(0);
                        break;
                    case EngineRpmSource.FrequencyInput:
                        // Turns the frequency on the engine rpm input into rpm using the
                        // configured pulses per revolution; channel 1009 gives that input's unit
                        // as Hz.
                        var engineRpm = DynoMath.CalculateEngineRpm(context.Channels[ValueChannels.EngineRpmInput].Value, context.DynoSettings.EngineRpmPulsesPerRev);
                        channel.SetValue(engineRpm);
                        break;
                    // Both ratio modes use the same formula, road speed times EngineRpmRatio. For
                    // example, 50 km/h with a ratio of 60 gives 3000 rpm.
                    case EngineRpmSource.CalibratedRatio:
                    case EngineRpmSource.FixedRatio:
                        var rpm = context.Channels[ValueChannels.Speed].Value * context.DynoSettings.EngineRpmRatio;
                        channel.SetValue(rpm);
                        break;
                }
            }
        });
        // EngineRpm is registered under both live sources it can read: frequency input 1009 and
        // Speed 109.
        AddChannelConfiguration(1009, 1);
        AddChannelConfiguration(109, 1);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 116,
            Name = "BrakeRpm",
            Units = "rpm",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                // BrakeRpm copies the filtered roller rpm unchanged; BrakePower reads it from
                // here.
                var rpm = context.Channels[ValueChannels.RollerRpm].Value;
                channel.SetValue(rpm);
            }
        });
        AddChannelConfiguration(49, 116);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 109,
            Name = "Speed",
            Units = "Km/h",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var rpm = context.Channels[ValueChannels.RollerRpm].Value;
                var rollerDiameter = context.DynoSettings.RollerDiameter;

                // Road speed comes from the filtered roller rpm and the configured roller
                // diameter, passed to DynoMath.CalculateRollerSpeed.
                channel.SetValue(DynoMath.CalculateRollerSpeed(rpm, rollerDiameter));
            }
        });
        AddChannelConfiguration(49, 109);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 110,
            Name = "AccelTorque",
            Units = "Nm",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var accel = context.Channels[ValueChannels.Accel].Value;
                // Inertia is the sum of the dyno and vehicle values, so the torque covers
                // accelerating both. Leaving out VehicleInertia would undercount it.
                var inertia = context.DynoSettings.DynoInertia + context.DynoSettings.VehicleInertia;

                channel.SetValue(DynoMath.CalculateAccelTorque(accel, inertia));
            }
        });
        AddChannelConfiguration(50, 110);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 108,
            Name = "AccelPower",
            Units = "kW",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var torque = context.Channels[ValueChannels.AccelTorque].Value;
                var rpm = context.Channels[ValueChannels.RollerRpm].Value;
                // AccelPower pairs AccelTorque with roller rpm, the same shaft speed that
                // AccelTorque's acceleration is measured on.
                channel.SetValue(DynoMath.CalculatePower(torque, rpm));
            }
        });
        // AccelPower reads both AccelTorque and RollerRpm, so it is registered under both 110 and
        // 49.
        AddChannelConfiguration(110, 108);
        AddChannelConfiguration(49, 108);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 106,
            Name = "BrakePower",
            Units = "kW",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var rpm = context.Channels[ValueChannels.BrakeRpm].Value;
                var torque = context.Channels[ValueChannels.BrakeTorque].Value;
                // BrakePower is computed from the brake rpm copy and the calibrated load cell
                // torque.
                channel.SetValue(DynoMath.CalculatePower(torque, rpm));
            }
        });
        AddChannelConfiguration(116, 106);
        AddChannelConfiguration(2, 106);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 107,
            Name = "DynoLoss",
            Units = "kW",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                // The loss polynomial is evaluated at road speed from channel 109, not at rpm.
                var speed = context.Channels[ValueChannels.Speed].Value;

                var polynomial = DynoLosses.GetPolynomial();
                // The polynomial works in double, so speed is converted for the evaluation and the
                // result is converted back afterwards. A NaN, infinite or out-of-range result
                // would make the decimal cast throw OverflowException.
                var loss = polynomial.Evaluate((double)speed);

                channel.SetValue((decimal)loss);
            }
        });
        // Only Speed is registered for DynoLoss; the polynomial is fetched inside the lambda on
        // every evaluation.
        AddChannelConfiguration(109, 107);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 112,
            Name = "DriveLineLoss",
            Units = "kW",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var speed = context.Channels[ValueChannels.Speed].Value;

                // Same pattern as DynoLoss, but it uses the separate DriveLineLosses polynomial,
                // again evaluated at road speed.
                var polynomial = DriveLineLosses.GetPolynomial();
                var loss = polynomial.Evaluate((double)speed);

                channel.SetValue((decimal)loss);
            }
        });
        AddChannelConfiguration(109, 112);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 113,
            Name = "WheelPower",
            Units = "kW",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var brakePower = context.Channels[ValueChannels.BrakePower].Value;
                var dynoLoss = context.Channels[ValueChannels.DynoLoss].Value;
                var accelPower = context.Channels[ValueChannels.AccelPower].Value;

                // Losses and acceleration power are added back to measured brake power. For
                // example, brake 80 kW, dyno loss 3 kW and accel 5 kW give 88 kW at the wheels.
                var wheelPower = brakePower + dynoLoss + accelPower;
                channel.SetValue(wheelPower);
            }
        });
        // WheelPower is registered under each of its three inputs, 106, 107 and 108.
        AddChannelConfiguration(106, 113);
        AddChannelConfiguration(107, 113);
        AddChannelConfiguration(108, 113);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 100,
            Name = "EnginePower",
            Units = "kW",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var wheelPower = context.Channels[ValueChannels.WheelPower].Value;
                var driveLineLoss = context.Channels[ValueChannels.DriveLineLoss].Value;
                // Continuing the example, 88 kW at the wheels plus a 6 kW driveline loss gives 94
                // kW of engine power.
                channel.SetValue(wheelPower + driveLineLoss);
            }
        });
        AddChannelConfiguration(113, 100);
        AddChannelConfiguration(112, 100);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 3,
            Name = "BrakeSetpoint",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                // While a test is active, the lambda returns before reading anything and leaves
                // the setpoint at whatever value it already holds. Channels 45 to 48 use the same
                // guard.
                if (context.SystemState?.TestActive == true)
                {
                    return;
                }
                var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
                // A null SystemState counts as not disabled, because the null-conditional
                // comparison with true is false for null.
                var disableBrakeOutput = context.SystemState?.DisableBrakeOutput == true;

                // With brake output disabled, the None, Percentage, Torque and Slope modes are
                // driven to zero, while the Rpm and Speed modes are driven to their configured
                // maximums. For example, a BrakeControlMaxRpm of 8000 sends 8000.
                if (disableBrakeOutput)
                {
                    switch (mode)
                    {
                        case BrakeControlMode.None:
                        case BrakeControlMode.Percentage:
                        case BrakeControlMode.Torque:
                        case BrakeControlMode.Slope:
                            channel.SetValue(0);
                            return;
                        case BrakeControlMode.Rpm:
                            channel.SetValue(context.DynoSettings.BrakeControlMaxRpm);
                            return;
                        case BrakeControlMode.Speed:
                            channel.SetValue(context.DynoSettings.BrakeControlMaxSpeed);
                            return;
                        // An unrecognised mode returns without writing, so the previous value
                        // stays.
                        default:
                            return;
                    }
                }
                // Each mode forwards its matching setpoint channel. Only Percentage passes
                // RequestedSetpoint straight through; the other modes use the scaled values from
                // channels 45 to 48.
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
            }
        });
        // Channel 3 is registered under RequestedSetpoint and under each of the four scaled
        // setpoint channels it can forward.
        AddChannelConfiguration(24, 3);
        AddChannelConfiguration(45, 3);
        AddChannelConfiguration(46, 3);
        AddChannelConfiguration(47, 3);
        AddChannelConfiguration(48, 3);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 45,
            Name = "RpmSetpoint",
            Units = "rpm",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                if (context.SystemState?.TestActive == true)
                {
                    return;
                }
                var requested = context.Channels[ValueChannels.RequestedSetpoint].Value;

                var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();

                // In any mode other than Rpm the channel is not written and keeps its last value.
                if (mode == BrakeControlMode.Rpm)
                {
                    var maxRpm = context.DynoSettings.BrakeControlMaxRpm;
                    // decimal.Max enforces a floor. A request of 50% with a 6000 maximum gives
                    // 3000. A request of 10% gives 600, which is raised to BrakeControlMinRpm if
                    // that is higher, for example 800.
                    var rpm = decimal.Max(context.DynoSettings.BrakeControlMinRpm, requested * maxRpm / 100);
                    channel.SetValue(rpm);
                }

            }
        });
        AddChannelConfiguration(24, 45);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 46,
            Name = "TorqueSetpoint",
            Units = "Nm",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                if (context.SystemState?.TestActive == true)
                {
                    return;
                }
                var requested = context.Channels[ValueChannels.RequestedSetpoint].Value;

                var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();

                if (mode == BrakeControlMode.Torque)
                {
                    var maxTorque = context.DynoSettings.BrakeControlMaxTorque;
                    // No minimum applies here. For example, 25% of a 400 Nm maximum gives 100 Nm,
                    // and 0% gives 0.
                    var torque = requested * maxTorque / 100;
                    channel.SetValue(torque);
                }

            }
        });
        AddChannelConfiguration(24, 46);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 47,
            Name = "SpeedSetpoint",
            Units = "Km/h",
            Precision = 0,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                if (context.SystemState?.TestActive == true)
                {
                    return;
                }
                var requested = context.Channels[ValueChannels.RequestedSetpoint].Value;

                var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();

                if (mode == BrakeControlMode.Speed)
                {
                    var maxSpeed = context.DynoSettings.BrakeControlMaxSpeed;
                    // Uses the same floor as RpmSetpoint. For example, 40% of a 120 km/h maximum
                    // gives 48, unless BrakeControlMinSpeed is larger.
                    var speed = decimal.Max(context.DynoSettings.BrakeControlMinSpeed, requested * maxSpeed / 100);
                    channel.SetValue(speed);
                }

            }
        });
        AddChannelConfiguration(24, 47);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 48,
            Name = "SlopeSetpoint",
            Units = "%",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                if (context.SystemState?.TestActive == true)
                {
                    return;
                }
                var requested = context.Channels[ValueChannels.RequestedSetpoint].Value;

                var mode = context.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();

                if (mode == BrakeControlMode.Slope)
                {
                    var maxSlope = context.DynoSettings.BrakeControlMaxSlope;
                    // No floor applies. For example, 50% of a maximum slope of 20 gives 10.
                    var slope = requested * maxSlope / 100;
                    channel.SetValue(slope);
                }

            }
        });
        AddChannelConfiguration(24, 48);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 115,
            Name = "EngineTorque",
            Units = "Nm",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var rpm = context.Channels[ValueChannels.EngineRPM].Value;
                // Engine torque pairs engine power with engine rpm, not roller rpm, so it follows
                // whichever EngineRpmSource channel 1 uses.
                var engineTorque = DynoMath.CalculateTorque(context.Channels[ValueChannels.EnginePower].Value, rpm);
                channel.SetValue(engineTorque);
            }
        });
        // EngineTorque is registered under EngineRpm 1 and EnginePower 100.
        AddChannelConfiguration(1, 115);
        AddChannelConfiguration(100, 115);


        Channels.Add(new ChannelConfiguration()
        {
            Number = 114,
            Name = "WheelTorque",
            Units = "Nm",
            Precision = 1,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var wheelPower = context.Channels[ValueChannels.WheelPower].Value;
                var rpm = context.Channels[ValueChannels.RollerRpm].Value;
                // Unlike EngineTorque, this pairs WheelPower with the filtered roller rpm.
                var torque = DynoMath.CalculateTorque(wheelPower, rpm);
                channel.SetValue(torque);
            }
        });
        AddChannelConfiguration(113, 114);
        AddChannelConfiguration(49, 114);

        Channels.Add(new ChannelConfiguration()
        {
            Number = 117,
            Name = "Accel2",
            Units = "m/s²",
            Precision = 3,
            Calculation = (Channel channel, ChannelCalculationContext context) =>
            {
                var accel = context.Channels[ValueChannels.Accel].Value;
                // Multiplies angular acceleration by the roller radius. For example, an
                // acceleration of 4 with a diameter of 0.5 gives 4 × 0.25 = 1.
                var rollerRadius = context.DynoSettings.RollerDiameter / 2;
                channel.SetValue(accel * rollerRadius);
            }
        });
        AddChannelConfiguration(50, 117);


        // outputs
        OutputChannelConfiguration.Add(3, "SimulatedData1_100");
        // Output entries run the opposite way from inputs, from channel number to external name.
        // Channels 3, 25, 501 and 105 are the four channels sent out.
        OutputChannelConfiguration.Add(25, "SimulatedData1_101");
        OutputChannelConfiguration.Add(501, "SimulatedData1_102");
        OutputChannelConfiguration.Add(105, "SimulatedData1_103");
    }

    /// <summary>
    /// Records that calculatedChannel reads channel; the first argument is the source and the
    /// second the dependent.
    /// </summary>
    private void AddChannelConfiguration(int channel, int calculatedChannel)
    {
        // A channel's list is created the first time that channel is named as a source.
        if (!CalculatedChannelConfiguration.ContainsKey(channel))
        {
            CalculatedChannelConfiguration.Add(channel, []);
        }
        // There is no duplicate check, so adding the same pair twice lists the dependent twice.
        // The order of calls sets the order within each list; for example, channel 49 ends up
        // listing 116, 109, 108 and 114.
        CalculatedChannelConfiguration[channel].Add(calculatedChannel);
    }
}
