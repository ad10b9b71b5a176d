/*
 * One voltage and torque pair used for interpolation.
 */
namespace Dyno.Database.Entities;

public class LoadCellCalibrationDataPoint(decimal voltage, decimal torque)
{
    public decimal Voltage { get; set; } = voltage;
    public decimal Torque { get; } = torque;
}
