using System.Text.Json.Serialization;

namespace Dyno.Core.Eventing.Events
{
    public class HandlerExceptionOccurred : Message
    {
        [JsonIgnore]
        public Exception Exception { get; set; }
        public string ExceptionString => Exception.ToString();
        public DateTime Timestamp { get; set; }
        public string MessageType { get; set; }
        public object Message { get; set; }
    }
}
