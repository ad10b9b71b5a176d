/*
 * Carries one output command (kind, channel, value) that the SignalR reader serializes to JSON for
 * the server.
 */
namespace Dyno.IO.DataGenerator
{
    public class Command
    {
        public enum CommandType
        {
            SetDigitalOutput = 1,
            SetAnalogOutput = 2
        }

        public Command() { }

        public CommandType Type { get; set; }

        public int ChannelNumber { get; set; }

        public decimal Value { get; set; }
    }
}
