using Dyno.Core.Models;

namespace Dyno.Core.Eventing.Events
{
    public class LoadCellCalibrationFinished : Message
    {
        public int ChannelNumber { get; set; }
        public decimal ZeroVoltage { get; set; }
        public decimal Gain { get; set; }
        public IEnumerable<LoadCellCalibrationPoint> DataPoints { get; set; } = Array.Empty<LoadCellCalibrationPoint>();
    }
}
