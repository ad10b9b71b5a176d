/*
 * Runs the configured alerts against a channel calculation context and tracks active alerts in the
 * context's ActiveAlerts map, keyed by alert code. It reports activations, deactivations and the
 * channels changed by alert actions. Initialize fills the alert list. Until it runs, or when the
 * channel config name does not match, the list is empty and only AlertActive is updated.
 */
using Dyno.Core.Models;
using Dyno.Core.Configuration;
using Dyno.Core.Configuration.AlertConfig;

namespace Dyno.Core.Services;

public class AlertDetectionService
{
    readonly SettingsService _settingsService;

    List<AlertConfiguration> _alerts = new();

    public AlertDetectionService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public AllAlertsDetectionResult ExecuteDetection(ChannelCalculationContext context)
    {
        var result = new AllAlertsDetectionResult();

        foreach (var alert in _alerts)
        {
            // Each alert's previous state is passed to its Detection. Its Actions run on every
            // pass, and their output is always added to the updated channels, even while the alert
            // is inactive.
            var wasAlreadyActive = context.ActiveAlerts.TryGetValue(alert.Code, out var activeAlert);

            var detectionResult = alert.Detection(context, wasAlreadyActive);
            var actionOutput = alert.Actions(context, detectionResult.Active);

            result.UpdatedChannels.AddRange(actionOutput);

            // Only transitions are reported. Becoming active stores the channels the actions
            // overrode, and becoming inactive removes the entry and reports the stored one.
            if (detectionResult.Active && !wasAlreadyActive)
            {
                // Alert became active

                var newActiveAlert = new ActiveAlert
                {
                    AlertCode = alert.Code,
                    Message = detectionResult.Message,
                    AlertingChannels = detectionResult.AlertingChannels,
                    OverriddenChannels = actionOutput.Select(x => x.Number).ToList()
                };

                context.ActiveAlerts.Add(alert.Code, newActiveAlert);

                result.ActivatedAlerts.Add(newActiveAlert);
            }

            if (!detectionResult.Active && wasAlreadyActive)
            {
                // Remove Alert

                context.ActiveAlerts.Remove(alert.Code);


                result.DeactivatedAlerts.Add(activeAlert!);
            }
        }

        // Set to 1 while any alert is active and 0 otherwise, and always appended last.
        var alertActiveChannel = context.Channels[ValueChannels.AlertActive];

        if (context.ActiveAlerts.Count > 0)
        {
            alertActiveChannel.SetValue(1);
        }
        else
        {
            alertActiveChannel.SetValue(0);
        }

        result.UpdatedChannels.Add(alertActiveChannel.ChannelValue);

        return result;
    }

    public void Initialize()
    {
        if (_settingsService.Settings.ChannelConfig == nameof(Configuration.ChannelConfig.ChassisDynoChannelConfig1))
        {
            var alertsConfig = new ChassisDynoAlertsConfig1();

            _alerts = alertsConfig.InitializeAlerts();
        }
    }
}
