/*
 * Holds a raised alert by its code, with the channels that trigger it, the channels it overrides
 * and a message.
 */
namespace Dyno.Core.Models
{

    public class ActiveAlert
    {
        public int AlertCode { get; set; }
        public List<int> AlertingChannels { get; set; } = [];
        public List<int> OverriddenChannels { get; set; } = [];

        public string? Message { get; set; }
       
    }


}
