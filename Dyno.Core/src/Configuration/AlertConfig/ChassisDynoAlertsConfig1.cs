/*
 * Builds the three over-temperature alerts: code 1 for brake, code 10 for engine coolant and code
 * 11 for engine oil. Each alert pairs a Detection delegate with an Actions delegate. Detection
 * reads one temperature channel and its limits from context.DynoSettings, then returns the active
 * flag, a description and the channel it watched. While the alert state is true, Actions writes
 * brake control mode None and brake setpoint zero into context.Channels and returns both channel
 * values. Limits are read inside the delegates on every call, so changed settings apply without
 * rebuilding the list.
 */
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using System.Collections.Generic;

namespace Dyno.Core.Configuration.AlertConfig
{
    public class ChassisDynoAlertsConfig1
    {
        /// <summary>
        /// Each call builds a new list, always in the order 1, 10, 11; the three alerts differ only
        /// in channel, settings and text.
        /// </summary>
        public List<AlertConfiguration> InitializeAlerts()
        {
            var alerts = new List<AlertConfiguration>();

            var alert = new AlertConfiguration
            {
                Code = 1,
                Detection = (context, currentState) =>
                {
                    var value = context.Channels[ValueChannels.BrakeTemp].Value; // Brake temp
                    var maxTemp = context.DynoSettings.MaxBrakeTemp;
                    // The lower bound is the limit minus the hysteresis band: with MaxBrakeTemp
                    // 150 and BrakeTempHysteresis 10, GetState gets bounds 150 and 140.
                    var minTemp = maxTemp - context.DynoSettings.BrakeTempHysteresis;

                    // The current state is passed in along with both bounds, so the result can
                    // depend on whether the alert is already active.
                    var isActive = Helpers.Hysteresis.GetState(currentState, value, maxTemp, minTemp);
                    // The text shows only the configured limit, not the measured value.
                    var description = $"Brake temp above {maxTemp} °C - Brake disabled";

                    // The channel array names the single input this detection depends on.
                    return new AlertDetectionResult(isActive, description, new[] { ValueChannels.BrakeTemp });
                },
                Actions = (context, currentState) =>
                {
                    var actions = new List<ChannelValue>();
                    // When the state is false, no channel is written and an empty list is
                    // returned.
                    if (currentState)
                    {
                        // Brake control mode channel 25 and brake setpoint channel 3 are both set
                        // to zero; the returned values let the caller pass the same writes on.
                        var brakeControlModeChannel = context.Channels[ValueChannels.BrakeControlMode];
                        brakeControlModeChannel.SetValue((int)BrakeControlMode.None);
                        var brakeSetpointChannel = context.Channels[ValueChannels.BrakeSetpoint];
                        brakeSetpointChannel.SetValue(0);
                        actions.Add(brakeControlModeChannel.ChannelValue);
                        actions.Add(brakeSetpointChannel.ChannelValue);
                    }
                    return actions;
                }
            };
            alerts.Add(alert);

            var alert10 = new AlertConfiguration
            {
                Code = 10,
                Detection = (context, currentState) =>
                {
                    var value = context.Channels[ValueChannels.EngineCoolantTemp].Value; // Engine coolant temp
                    var maxTemp = context.DynoSettings.MaxEngineCoolantTemp;
                    // Same derivation as the brake alert, e.g. limit 110 with hysteresis 5 gives a
                    // lower bound of 105.
                    var minTemp = maxTemp - context.DynoSettings.EngineCoolantTempHysteresis;

                    var isActive = Helpers.Hysteresis.GetState(currentState, value, maxTemp, minTemp);
                    var description = $"Engine coolant temp above {maxTemp} °C - Brake disabled";

                    return new AlertDetectionResult(isActive, description, new[] { ValueChannels.EngineCoolantTemp });
                },
                Actions = (context, currentState) =>
                {
                    var actions = new List<ChannelValue>();
                    // These are the same writes as the brake alert, so any of the three alerts
                    // being active disables the brake.
                    if (currentState)
                    {
                        var brakeControlModeChannel = context.Channels[ValueChannels.BrakeControlMode];
                        brakeControlModeChannel.SetValue((int)BrakeControlMode.None);
                        var brakeSetpointChannel = context.Channels[ValueChannels.BrakeSetpoint];
                        brakeSetpointChannel.SetValue(0);
                        actions.Add(brakeControlModeChannel.ChannelValue);
                        actions.Add(brakeSetpointChannel.ChannelValue);
                    }
                    return actions;
                }
            };
            alerts.Add(alert10);

            var alert11 = new AlertConfiguration
            {
                Code = 11,
                Detection = (context, currentState) =>
                {
                    var value = context.Channels[ValueChannels.OilTemp].Value; // Engine oil temp
                    var maxTemp = context.DynoSettings.MaxEngineOilTemp;
                    // Same derivation again, using the oil limit and oil hysteresis settings.
                    var minTemp = maxTemp - context.DynoSettings.EngineOilTempHysteresis;

                    var isActive = Helpers.Hysteresis.GetState(currentState, value, maxTemp, minTemp);
                    var description = $"Engine oil temp above {maxTemp} °C - Brake disabled";

                    return new AlertDetectionResult(isActive, description, new[] { ValueChannels.OilTemp });
                },
                Actions = (context, currentState) =>
                {
                    var actions = new List<ChannelValue>();
                    if (currentState)
                    {
                        var brakeControlModeChannel = context.Channels[ValueChannels.BrakeControlMode];
                        brakeControlModeChannel.SetValue((int)BrakeControlMode.None);
                        var brakeSetpointChannel = context.Channels[ValueChannels.BrakeSetpoint];
                        brakeSetpointChannel.SetValue(0);
                        actions.Add(brakeControlModeChannel.ChannelValue);
                        actions.Add(brakeSetpointChannel.ChannelValue);
                    }
                    return actions;
                }
            };
            alerts.Add(alert11);

            // The caller receives all three alerts, with no filtering by feature or setting.
            return alerts;
        }
    }
}
