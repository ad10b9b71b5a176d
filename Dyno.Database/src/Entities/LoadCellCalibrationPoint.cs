/*
 * One measured calibration step: the weight and its description, the voltage read and the torque
 * applied.
 */
namespace Dyno.Database.Entities;

public class LoadCellCalibrationPoint(decimal weight, string weightDescription, decimal voltage, decimal appliedTorque)
{
    public decimal Weight { get; init; } = weight;
    public string WeightDescription { get; set; } = weightDescription;
    public decimal Voltage { get; init; } = voltage;
    public decimal AppliedTorque { get; init; } = appliedTorque;
}
