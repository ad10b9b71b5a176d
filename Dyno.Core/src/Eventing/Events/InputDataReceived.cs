using Dyno.Core.Models;

namespace Dyno.Core.Eventing.Events
{
    public class InputDataReceived : Message
    {
        public string Source { get; set; }
        public DateTime Timestamp { get; set; }
        public List<InputSample> Samples { get; set; }
    }
}
