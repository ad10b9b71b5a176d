/*
 * One load-cell calibration step, pairing the applied weight and the measured voltage with the
 * indicated and applied torque, and deriving the deviation between the two torques.
 */
namespace Dyno.Core.Models
{
    public class LoadCellCalibrationPoint
    {
        public LoadCellCalibrationPoint(decimal pointWeight, decimal weight, decimal voltage, decimal indicatedTorque, decimal appliedTorque)
        {
            PointWeight = pointWeight;
            Weight = weight;
            Voltage = voltage;
            IndicatedTorque = indicatedTorque;
            AppliedTorque = appliedTorque;
        }

        /// <summary>
        /// The only settable property; the others are fixed after construction.
        /// </summary>
        public decimal PointWeight { get; set; } // in Kg
        public decimal Weight { get; init; } // in Kg
        public decimal Voltage { get; init; } // in Volt
        public decimal IndicatedTorque { get; init; } // in Nm
        public decimal AppliedTorque { get; init; } // in Nm
        public decimal Deviation
        {
            get
            {
                // A percentage, such as indicated 102 against applied 100 giving 2; a zero applied
                // torque gives 0 instead of dividing.
                return AppliedTorque == 0 ? 0 : 100 * (IndicatedTorque - AppliedTorque) / AppliedTorque;
            }
        } // in %

        public Database.Entities.LoadCellCalibrationPoint ToEntity()
        {
            // Passes Weight, an empty string, Voltage and AppliedTorque; PointWeight and
            // IndicatedTorque aren't carried over.
            return new Database.Entities.LoadCellCalibrationPoint(Weight, "", Voltage, AppliedTorque);
        }
    }
}
