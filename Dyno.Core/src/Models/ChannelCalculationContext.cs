/*
 * Bundles the channels, active alerts, settings and optional system state that are handed to
 * channel calculations and alert delegates. The constructor stores the dictionaries it is given,
 * so changes made through the context show up in the caller's collections.
 */
namespace Dyno.Core.Models
{
    public class ChannelCalculationContext
    {
        public ChannelCalculationContext(IDictionary<int, Channel> channels, IDictionary<int, ActiveAlert> activeAlerts, DynoSettings dynoSettings,  DynoSystemState? systemState = null)
        {
            Channels = channels;
            ActiveAlerts = activeAlerts; 
            DynoSettings = dynoSettings;
            SystemState = systemState;
        }

        public IDictionary<int, Channel> Channels { get; init; }
        public IDictionary<int, ActiveAlert> ActiveAlerts { get; init; }
        public DynoSystemState? SystemState { get; init; }

        public DynoSettings DynoSettings { get; init; }
    }
}
