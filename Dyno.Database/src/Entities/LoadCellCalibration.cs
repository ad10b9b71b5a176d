/*
 * Hold one saved load cell calibration: which voltage and torque channels were used, arm length,
 * zero and with-arm voltages, ambient air readings, the measured calibration points and the
 * voltage-to-torque pairs kept for interpolation.
 */
namespace Dyno.Database.Entities;

public class LoadCellCalibration
{
    public int Id { get; set; }
    public string Type { get; set; }
    public int VoltageChannel { get; set; }
    public string VoltageChannelName { get; set; }
    public int TorqueChannel { get; set; }
    public string TorqueChannelName { get; set; }
    public DateTime Timestamp { get; set; }
    public decimal ArmLength { get; set; }
    public decimal ZeroVoltage { get; set; }
    public decimal VoltageWithArm { get; set; }
    public decimal AmbientAirTemperature { get; set; }
    public decimal AmbientAirPressure { get; set; }
    public decimal AmbientAirHumidity { get; set; }
    public List<LoadCellCalibrationPoint> Points { get; set; }
    public List<LoadCellCalibrationDataPoint> InterpolationData { get; set; }
}
