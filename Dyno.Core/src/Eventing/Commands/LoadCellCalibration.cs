/*
 * Five messages for load-cell calibration, each aimed at one channel by ChannelNumber. They start
 * a calibration of a given type, continue it with an arm length and a weight, finish point
 * recording with a weight, cancel it, or set the zero voltage.
 */
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Commands;

public class StartLoadCellCalibration : Message
{
    public int ChannelNumber { get; set; }
    public LoadCellCalibrationType Type { get; set; }
}

public class CancelLoadCellCalibration : Message
{
    public int ChannelNumber { get; set; }
}

public class ContinueLoadCellCalibration : Message
{
    public int ChannelNumber { get; set; }
    public decimal ArmLength { get; set; }
    public decimal Weight { get; set; }
}

public class FinishLoadCellCalibrationPointsRecording : Message
{
    public int ChannelNumber { get; set; }
    public decimal Weight { get; set; }
}

public class SetLoadCellZeroVoltage : Message
{
    public int ChannelNumber { get; set; }
}
