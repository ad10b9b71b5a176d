/*
 * Manage vehicles and the sessions and runs nested inside them, all held in the shared
 * JsonFileDataStore's Vehicles list. Every change mutates those in-memory objects and then
 * rewrites both JSON files through Save. New entries get an id one higher than the current maximum
 * in their scope, and their timestamps come from DateTime.Now. Paged queries filter, optionally
 * order, and then skip and take over the in-memory collections. Seed builds a large generated data
 * set while a flag suppresses the save after each item.
 */
using Dyno.Database.Entities;

namespace Dyno.Database.Repositories;

public class VehicleRepository : IVehicleRepository
{
    private readonly JsonFileDataStore _dataStore;
    /// <summary>
    /// While true, SaveSession and AddRun change memory only and do not write the files. Seed sets
    /// it so that all generated data is written in one final Save.
    /// </summary>
    private bool _skipSave;

    public VehicleRepository(JsonFileDataStore dataStore)
    {
        _dataStore = dataStore;
    }

    /// <summary>
    /// Id 0 marks a new vehicle. Any other id copies the editable fields onto the stored vehicle
    /// with that id.
    /// </summary>
    public void SaveVehicle(Vehicle vehicle)
    {
        if (vehicle.Id == 0)
        {
            AddVehicle(vehicle);
        }
        else
        {
            UpdateVehicle(vehicle);
        }
        _dataStore.Save();
    }

    public PagedResponse<Vehicle> GetVehicles(Request request)
    {
        // The filter is a case-insensitive substring match over the text fields; a null field
        // counts as no match. Year is matched against its string form, so "19" matches 2019.
        var vehicles = string.IsNullOrWhiteSpace(request.Filter)
            ? _dataStore.Vehicles
            : _dataStore.Vehicles.Where(v =>
                (v.Brand?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.Type?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.EngineCode?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.TransmissionCode?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.Vin?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.LicensePlate?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.Customer?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                (v.Year?.ToString().Contains(request.Filter) ?? false));

        if (!string.IsNullOrWhiteSpace(request.OrderBy))
        {
            vehicles = request.Descending
                ? vehicles.OrderByDescending(Vehicle.GetKeySelector(request.OrderBy))
                : vehicles.OrderBy(Vehicle.GetKeySelector(request.OrderBy));
        }

        // Page 2 with PageSize 50 skips 50 items and takes 50. Data is a deferred query, so it is
        // evaluated over the stored list only when it is enumerated.
        return new PagedResponse<Vehicle>
        {
            Data = vehicles.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize),
            Total = vehicles.Count(),
            Page = request.Page,
            PageSize = request.PageSize
        };
    }

    public PagedResponse<Session> GetSessions(int vehicleId, Request request)
    {
        var vehicle = _dataStore.Vehicles.SingleOrDefault(v => v.Id == vehicleId);
        // An unknown vehicle or a vehicle with no sessions yields an empty list. The filter
        // matches Description or Name only.
        var sessions = request == null || string.IsNullOrWhiteSpace(request.Filter) || vehicle?.Sessions == null
            ? vehicle?.Sessions ?? []
            : vehicle.Sessions.Where(s =>
                (s.Description?.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                s.Name.Contains(request.Filter, StringComparison.InvariantCultureIgnoreCase));

        if (!string.IsNullOrWhiteSpace(request.OrderBy))
        {
            sessions = request.Descending
                ? sessions.OrderByDescending(Session.GetKeySelector(request.OrderBy))
                : sessions.OrderBy(Session.GetKeySelector(request.OrderBy));
        }

        return new PagedResponse<Session>
        {
            Data = sessions.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize),
            Total = sessions.Count(),
            Page = request.Page,
            PageSize = request.PageSize
        };
    }

    /// <summary>
    /// Sessions are numbered within their vehicle, so session ids repeat between vehicles.
    /// </summary>
    public void SaveSession(int vehicleId, Session session)
    {
        var vehicle = _dataStore.Vehicles.SingleOrDefault(v => v.Id == vehicleId);
        if (session.Id == 0)
        {
            // Id and Number are each one more than this vehicle's current maximum. Any runs passed
            // in are replaced by an empty list.
            session.Id = vehicle.Sessions.Count == 0 ? 1 : vehicle.Sessions.Max(x => x.Id) + 1;
            session.Number = vehicle.Sessions.Count == 0 ? 1 : vehicle.Sessions.Max(x => x.Number) + 1;
            session.VehicleId = vehicleId;
            session.CreatedAt = DateTime.Now;
            session.UpdatedAt = DateTime.Now;
            session.Runs = [];
            vehicle.Sessions.Add(session);
        }
        else
        {
            // Only Name, Description and InternalDescription are updated; Number, CreatedAt and
            // Runs stay as stored.
            var existingSession = vehicle.Sessions.Single(x => x.Id == session.Id);
            existingSession.Name = session.Name;
            existingSession.Description = session.Description;
            existingSession.InternalDescription = session.InternalDescription;
            existingSession.UpdatedAt = DateTime.Now;
        }

        if (_skipSave)
        {
            return;
        }

        _dataStore.Save();
    }

    public void AddRun(int vehicleId, int sessionId, Run run)
    {
        var vehicle = _dataStore.Vehicles.SingleOrDefault(v => v.Id == vehicleId);
        var session = vehicle.Sessions.SingleOrDefault(s => s.Id == sessionId);
        run.VehicleId = vehicleId;
        run.SessionId = sessionId;
        // Run ids are unique across every session of the vehicle, while Number counts within the
        // session. Suppose session A holds runs 1 and 2 and session B holds run 3 with number 1. A
        // new run in B then gets id 4 and number 2.
        var ids = vehicle.Sessions.SelectMany(x => x.Runs).Select(x => x.Id).ToList();
        run.Id = ids.Any() ? ids.Max() + 1 : 1;
        run.Number = session.Runs.Count == 0 ? 1 : session.Runs.Max(x => x.Number) + 1;
        run.CreatedAt = DateTime.Now;
        run.UpdatedAt = DateTime.Now;
        session.Runs.Add(run);

        if (_skipSave)
        {
            return;
        }

        _dataStore.Save();
    }

    /// <summary>
    /// Throws for an unknown vehicle.
    /// </summary>
    public IEnumerable<Run> GetRuns(int vehicleId)
    {
        var vehicle = _dataStore.Vehicles.SingleOrDefault(x => x.Id == vehicleId);
        if (vehicle == null)
        {
            throw new InvalidOperationException($"Vehicle with ID {vehicleId} not found in data store");
        }

        // SelectMany is lazy, so each run's Session back-reference is assigned during enumeration,
        // before any of that session's runs are yielded. Run.GetKeySelector("Session") needs this
        // link, which is not restored from JSON.
        return vehicle.Sessions.SelectMany(s =>
        {
            var runs = s.Runs;
            foreach (var run in runs)
            {
                run.Session = s;
            }

            return runs;
        });
    }

    /// <summary>
    /// Request.Filter is not applied here; Total is every run of the vehicle.
    /// </summary>
    public PagedResponse<Run> GetRuns(int vehicleId, Request request)
    {
        var runs = GetRuns(vehicleId);
        if (!string.IsNullOrWhiteSpace(request.OrderBy))
        {
            runs = request.Descending
                ? runs.OrderByDescending(Run.GetKeySelector(request.OrderBy))
                : runs.OrderBy(Run.GetKeySelector(request.OrderBy));
        }

        return new PagedResponse<Run>
        {
            Data = runs.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize),
            Total = runs.Count(),
            Page = request.Page,
            PageSize = request.PageSize
        };
    }

    public Run GetRun(int vehicleId, int runId)
    {
        var vehicle = _dataStore.Vehicles.SingleOrDefault(x => x.Id == vehicleId);
        if (vehicle == null)
        {
            throw new InvalidOperationException($"Vehicle with ID {vehicleId} not found in data store");
        }

        // The check comes first so a missing run gets a descriptive message; Single still throws
        // if two runs share the id.
        if (!vehicle.Sessions.SelectMany(x => x.Runs).Any(x => x.Id == runId))
        {
            throw new InvalidOperationException($"Vehicle with ID {vehicleId} does not contain run with id {runId}");
        }

        return vehicle.Sessions.SelectMany(x => x.Runs).Single(x => x.Id == runId);
    }

    /// <summary>
    /// Returns null when no vehicle has this id.
    /// </summary>
    public Vehicle GetVehicle(int id)
    {
        return _dataStore.Vehicles.SingleOrDefault(x => x.Id == id);
    }

    /// <summary>
    /// Throws for an unknown vehicle but returns null for an unknown session.
    /// </summary>
    public Session GetSession(int vehicleId, int sessionId)
    {
        var vehicle = _dataStore.Vehicles.SingleOrDefault(x => x.Id == vehicleId);
        if (vehicle == null)
        {
            throw new InvalidOperationException($"Vehicle with ID {vehicleId} not found in data store");
        }

        return vehicle.Sessions.SingleOrDefault(x => x.Id == sessionId);
    }

    /// <summary>
    /// Replaces all vehicles with 120 generated vehicles, each with 25 sessions of 50 runs: 3,000
    /// sessions and 150,000 runs.
    /// </summary>
    public void Seed()
    {
        _dataStore.Vehicles.Clear();
        _skipSave = true;
        // Ids are filled as 0 so that SaveSession treats each generated session as new and assigns
        // its id and number.
        GenFu.GenFu.Configure<Vehicle>()
            .Fill(x => x.Id, 0)
            .Fill(x => x.DriveLineLossesId, (int?)null);
        GenFu.GenFu.Configure<Session>()
            .Fill(x => x.Id, 0);
        GenFu.GenFu.Configure<Run>()
            .Fill(x => x.Id, 0);
        var vehicles = GenFu.GenFu.ListOf<Vehicle>(120);
        foreach (var vehicle in vehicles)
        {
            // AddVehicle is called directly, since SaveVehicle would write the files for every
            // vehicle.
            AddVehicle(vehicle);

            var sessions = GenFu.GenFu.ListOf<Session>(25);
            foreach (var session in sessions)
            {
                SaveSession(vehicle.Id, session);

                var runs = GenFu.GenFu.ListOf<Run>(50);
                foreach (var run in runs)
                {
                    AddRun(vehicle.Id, session.Id, run);
                }
            }
        }

        _skipSave = false;
        _dataStore.Save();
    }

    /// <summary>
    /// Does not save; SaveVehicle and Seed decide when to write. The vehicle starts with an empty
    /// session list.
    /// </summary>
    private void AddVehicle(Vehicle vehicle)
    {
        vehicle.Id = _dataStore.Vehicles.Count == 0 ? 1 : _dataStore.Vehicles.Max(x => x.Id) + 1;
        vehicle.CreatedAt = DateTime.Now;
        vehicle.UpdatedAt = DateTime.Now;
        vehicle.Sessions = [];
        _dataStore.Vehicles.Add(vehicle);
    }

    /// <summary>
    /// Id, CreatedAt and Sessions are not copied, so the stored sessions and runs survive an edit.
    /// </summary>
    private void UpdateVehicle(Vehicle vehicle)
    {
        var existing = _dataStore.Vehicles.FirstOrDefault(x => x.Id == vehicle.Id);
        existing.Brand = vehicle.Brand;
        existing.Year = vehicle.Year;
        existing.Type = vehicle.Type;
        existing.Vin = vehicle.Vin;
        existing.EngineCode = vehicle.EngineCode;
        existing.TransmissionCode = vehicle.TransmissionCode;
        existing.NumberOfGears = vehicle.NumberOfGears;
        existing.Customer = vehicle.Customer;
        existing.LicensePlate = vehicle.LicensePlate;
        existing.Inertia = vehicle.Inertia;
        existing.EngineRpmSource = vehicle.EngineRpmSource;
        existing.EngineRpmRatio = vehicle.EngineRpmRatio;
        existing.DriveType = vehicle.DriveType;
        existing.DriveLineLossesId = vehicle.DriveLineLossesId;
        existing.UpdatedAt = DateTime.Now;
    }
}
