namespace Dyno.Core.Eventing.Events
{
    public class LoadCellCalibrationCancelled : Message
    {
        public int ChannelNumber { get; set; }
    }
}
