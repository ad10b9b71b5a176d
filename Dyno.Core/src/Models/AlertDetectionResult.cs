/*
 * Carries one alert check's outcome: whether it is active, its message and the channels that
 * caused it. AllAlertsDetectionResult gathers the updated channels and the alerts switched on and
 * off across all checks.
 */
namespace Dyno.Core.Models
{
    public class AlertDetectionResult(bool active, string? message)
    {
        public List<int> AlertingChannels { get; set; } = [];

        /// <summary>
        /// Copies the params array into a new list. The primary constructor alone leaves
        /// AlertingChannels empty.
        /// </summary>
        public AlertDetectionResult(bool active, string message, params int[] channels) : this(active, message)
        {
            AlertingChannels = [.. channels];
        }

        public bool Active { get; set;} = active;
        public string? Message { get; set;} = message; 
    }

     public class AllAlertsDetectionResult
    {
        public List<ChannelValue> UpdatedChannels { get; set; } = [];
        public List<ActiveAlert> ActivatedAlerts { get; set; } = [];
        public List<ActiveAlert> DeactivatedAlerts { get; set; } = [];
    }
}
