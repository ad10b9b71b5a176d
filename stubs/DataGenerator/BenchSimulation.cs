// Stand-in for the bench's data generator: a small simulation of the chassis dyno (roller, brake,
// a driver, temperatures) whose state gives the raw inputs that ChassisDynoChannelConfig1 maps.
namespace Dyno.Stubs.DataGenerator;

/// <summary>
/// One raw input as DataReader_SignalR reads it.
/// </summary>
public record Sample(int ChannelNumber, string ChannelName, DateTime Timestamp, decimal Value);

public class BenchSimulation
{
    const double Inertia = 5;               // kg·m², roller and vehicle (DynoInertia + VehicleInertia)
    const double RollerDiameter = 1;        // m
    const double MaxBrakeTorque = 100;      // Nm, 5 V above the load cell's zero
    const double LoadCellZero = 1;          // V at no load (LoadCell1ZeroVoltage)
    const double LoadCellNmPerVolt = 20;    // LoadCell1Calibration 0..5 V -> 0..100
    const double DriveTorque = 80;          // Nm at the roller, full throttle
    const double EngineBraking = 20;        // Nm at the roller, throttle closed
    const double GearRatio = 7;             // engine revolutions per roller revolution
    const double TopSpeed = 220;            // km/h, above a test's 40..200 km/h and 2000..8000 rpm
    const double RestTime = 6;              // s at standstill, longer than the program's auto-zero interval
    const double Ambient = 22, Pressure = 1013, Humidity = 45;

    private readonly object _lock = new();
    private double _omega, _accel, _throttle, _brakeTorque, _rest, _ect = 80, _oil = 75, _brakeTemp = Ambient;
    private double _setpoint;
    private int _mode;
    private bool _accelerating = true, _alert, _fan;

    /// <summary>
    /// The operator's hand controller, in % (input 4, the DAQ setpoint); 0 is at rest.
    /// </summary>
    public double HandController { get; init; }

    private double RollerRpm => _omega * 60 / (2 * Math.PI);
    private double Speed => RollerRpm * Math.PI * RollerDiameter * 60 / 1000;
    private double EngineRpm => RollerRpm * GearRatio;

    /// <summary>
    /// Outputs: 100 brake setpoint (in the mode's unit), 101 brake mode, 102 alert, 103 cooling fan.
    /// </summary>
    public void Apply(Command command)
    {
        lock (_lock)
        {
            var value = (double)command.Value;
            switch (command.ChannelNumber)
            {
                case 100: _setpoint = value; break;
                case 101: _mode = (int)value; break;
                case 102: _alert = value != 0; break;
                case 103: _fan = value != 0; break;
            }
        }
    }

    public void Step(double dt)
    {
        lock (_lock)
        {
            // The driver holds full throttle up to TopSpeed, lifts off and coasts to a stop, rests,
            // and starts again; an alert makes him lift off at once.
            if (Speed >= TopSpeed) _accelerating = false;
            if (!_accelerating && _omega == 0 && (_rest += dt) >= RestTime)
            {
                _accelerating = true;
                _rest = 0;
            }
            var throttle = _accelerating && !_alert ? 1 : 0;
            _throttle += Math.Clamp(throttle - _throttle, -2 * dt, 2 * dt);

            // The brake controller turns the setpoint into a torque demand by mode (BrakeControlMode);
            // rpm and speed are held with a proportional loop. The brake follows with a lag and,
            // as an eddy-current brake, fades out near standstill.
            var demand = _mode switch
            {
                1 or 5 => _setpoint / 100 * MaxBrakeTorque,
                2 => 0.5 * (EngineRpm - _setpoint),
                3 => _setpoint,
                4 => 20 * (Speed - _setpoint),
                _ => 0
            };
            demand = Math.Clamp(demand, 0, MaxBrakeTorque) * Math.Min(1, _omega / 5);
            _brakeTorque += (demand - _brakeTorque) * Math.Min(1, dt / 0.2);

            var drive = _throttle * DriveTorque - (1 - _throttle) * EngineBraking;
            var drag = 2 + 0.002 * _omega * _omega;
            var omega = Math.Max(0, _omega + (drive - drag - _brakeTorque) / Inertia * dt);
            _accel = (omega - _omega) / dt;
            _omega = omega;

            // The brake heats with the power it absorbs; the fan cools brake and engine faster.
            var cooling = _fan ? 3 : 1;
            _brakeTemp += (_brakeTorque * _omega / 30000 - (_brakeTemp - Ambient) * 0.005 * cooling) * dt;
            _ect += (88 + 6 * _throttle - _ect) * dt * 0.02 * cooling;
            _oil += (_ect + 5 - _oil) * dt / 120;
        }
    }

    public List<Sample> TakeSamples(DateTime timestamp)
    {
        lock (_lock)
        {
            Sample S(int channel, string name, double value) => new(channel, name, timestamp, Math.Round((decimal)value, 4));
            return
            [
                S(1, "RollerRpm", RollerRpm),
                S(2, "Loadcell", LoadCellZero + _brakeTorque / LoadCellNmPerVolt),
                S(3, "Accel", _accel),
                S(4, "Setpoint", HandController),
                S(5, "ECT", _ect),
                S(6, "OilTemp", _oil),
                S(7, "BrakeTemp", _brakeTemp),
                S(8, "TPS", _throttle * 5),             // V, 20 %/V
                S(9, "EngineRPM", EngineRpm / 60),      // Hz, one pulse per revolution
                S(10, "AmbientAirTemp", Ambient),
                S(11, "AmbientAirPressure", Pressure),
                S(12, "AmbientAirHumidity", Humidity),
                S(50, "Digital50", 0),
                S(51, "Digital51", 0)
            ];
        }
    }
}
