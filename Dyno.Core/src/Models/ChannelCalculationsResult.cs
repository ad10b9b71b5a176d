/*
 * Result of a calculation pass. Every list is nullable and starts null, so readers must check
 * before use.
 */
namespace Dyno.Core.Models
{
    public class ChannelCalculationsResult
    {
        public List<ChannelValue>? UpdatedChannels { get; set; }
        public List<ChannelValue>? AllChannels { get; set; }
        public List<ActiveAlert>? ActivatedAlerts { get; set; }
        public List<ActiveAlert>? DeactivatedAlerts { get; set; }
    }
}
