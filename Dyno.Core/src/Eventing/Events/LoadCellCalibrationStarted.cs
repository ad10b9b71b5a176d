namespace Dyno.Core.Eventing.Events
{
    public class LoadCellCalibrationStarted : Message
    {
        public int ChannelNumber { get; set; }
    }
}
