/*
 * Pairs an alert code with a detection delegate and an action delegate, both taking the channel
 * context and a flag.
 */
namespace Dyno.Core.Models
{
    public class AlertConfiguration
    {
        public int Code { get; set; }
        public Func<ChannelCalculationContext, bool, AlertDetectionResult>? Detection { get; set; }
        public Func<ChannelCalculationContext, bool, List<ChannelValue>>? Actions { get; set; } 
   
    }

}
