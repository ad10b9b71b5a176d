/*
 * Snapshot of one finished test to be stored. It holds the test type, the creation time, copies of
 * the vehicle, session and run, the calculated and source data, and the loss curve with its
 * coefficients. The filling constructor copies entity fields into the nested info classes, so the
 * result keeps its own copy of those fields. The data sequences, by contrast, are stored as the
 * references given. The parameterless constructors let instances be created empty and filled
 * through setters.
 */
using Dyno.Core.Eventing.Events;
using Dyno.Database.Entities;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Models
{
    public class TestResultData
    {
        /// <summary>
        /// Starts at 1 for new instances and is overwritten when a stored value is assigned.
        /// </summary>
        public int FileVersion { get; set; } = 1;

        public TestResultData() { }

        public TestResultData(
            TestType testType,
            Vehicle vehicle,
            Session session,
            Run run,
            IEnumerable<IEnumerable<ChannelValue>> calculatedData,
            IEnumerable<SourceDataEventReceived> sourceData,
            IEnumerable<DataPoint> lossesData,
            IEnumerable<double> lossesCoefficients)
        {
            TestType = testType;
            // Local time taken at construction, not the run's own Timestamp.
            CreatedAt = DateTime.Now;
            // A null vehicle, session or run throws NullReferenceException inside these copying
            // constructors.
            Vehicle = new VehicleInfo(vehicle);
            Session = new SessionInfo(session);
            Run = new RunInfo(run);
            // Sequences are kept as passed, so a lazy query is enumerated only when read, against
            // whatever its source holds then.
            SourceData = sourceData;
            CalculatedData = calculatedData;
            LossesData = lossesData;
            LossesCoefficients = lossesCoefficients;
        }

        public TestType TestType { get; set; }
        public DateTime CreatedAt { get; set; }
        public VehicleInfo Vehicle { get; set; }
        public SessionInfo Session { get; set; }
        public RunInfo Run { get; set; }
        /// <summary>
        /// The data, losses and coefficients are nullable, so a parameterless instance may leave
        /// them unset.
        /// </summary>
        public IEnumerable<IEnumerable<ChannelValue>>? CalculatedData { get; set; }
        public IEnumerable<SourceDataEventReceived> SourceData { get; set; }
        public IEnumerable<DataPoint>? LossesData { get; set; } 
        public IEnumerable<double>? LossesCoefficients { get; set; } 

        /// <summary>
        /// Flat copy of the vehicle fields; Year stays nullable, as it is in the source.
        /// </summary>
        public class VehicleInfo
        {
            public VehicleInfo() { }

            public VehicleInfo(Vehicle vehicle)
            {
                Id = vehicle.Id;
                Brand = vehicle.Brand;
                Type = vehicle.Type;
                Year = vehicle.Year;
                EngineCode = vehicle.EngineCode;
                LicensePlate = vehicle.LicensePlate;
                Vin = vehicle.Vin;
                Customer = vehicle.Customer;
                CreatedAt = vehicle.CreatedAt;
                UpdatedAt = vehicle.UpdatedAt;
            }

            public int Id { get; set; }
            public string Brand { get; set; }
            public string Type { get; set; }
            public int? Year { get; set; }
            public string EngineCode { get; set; }
            public string LicensePlate { get; set; }
            public string Vin { get; set; }
            public string Customer { get; set; }
            public DateTime CreatedAt { get; set; }
            public DateTime UpdatedAt { get; set; }
        }

        /// <summary>
        /// Flat copy of session fields; the copying constructor leaves Name unset, so it stays null
        /// unless assigned.
        /// </summary>
        public class SessionInfo
        {
            public SessionInfo() { }

            public SessionInfo(Session session)
            {
                Id = session.Id;
                Number = session.Number;
                Description = session.Description;
                InternalDescription = session.InternalDescription;
                CreatedAt = session.CreatedAt;
                UpdatedAt = session.UpdatedAt;
            }

            public int Id { get; set; }
            public int Number { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string InternalDescription { get; set; }
            public DateTime CreatedAt { get; set; }
            public DateTime UpdatedAt { get; set; }
        }

        /// <summary>
        /// Flat copy of run fields, including the run's own Timestamp and FileName.
        /// </summary>
        public class RunInfo
        {
            public RunInfo() { }

            public RunInfo(Run run)
            {
                Id = run.Id;
                Number = run.Number;
                Timestamp = run.Timestamp;
                Description = run.Description;
                InternalDescription = run.InternalDescription;
                FileName = run.FileName;
                CreatedAt = run.CreatedAt;
                UpdatedAt = run.UpdatedAt;
            }

            public int Id { get; set; }
            public int Number { get; set; }
            public DateTime Timestamp { get; set; }
            public string Description { get; set; }
            public string InternalDescription { get; set; }
            public string FileName { get; set; }
            public DateTime CreatedAt { get; set; }
            public DateTime UpdatedAt { get; set; }
        }
    }
}
