using System.Text.Json.Serialization;

namespace Dyno.Core.Eventing.Events
{
    public class ApplicationExceptionOccurred : Message
    {
        [JsonIgnore]
        public Exception Exception { get; set; }
        public string ExceptionString => Exception.ToString();
    }
}
