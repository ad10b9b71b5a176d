namespace Dyno.Core.Eventing
{
    public class Message
    {
        public Message()
        {
            MessageId = Guid.NewGuid();
            MessageCreated = DateTime.Now;
        }

        public Guid MessageId {get; init; }
        public DateTime MessageCreated { get; init; }
        private string _correlationId;
        public string CorrelationId {
            get
            {
                return _correlationId ?? $"{MessageCreated:ssfffffff}";
            }
            set
            {
                _correlationId = value;
            }
        }
    }
}
