/*
 * Contract for saving and paging vehicles with their sessions and runs, each child addressed
 * through its owning vehicle id.
 */
using Dyno.Database.Entities;

namespace Dyno.Database.Repositories;

public interface IVehicleRepository
{
    void SaveVehicle(Vehicle vehicle);

    void SaveSession(int vehicleId, Session session);

    void AddRun(int vehicleId, int sessionId, Run run);

    PagedResponse<Vehicle> GetVehicles(Request request);

    Vehicle? GetVehicle(int id);

    PagedResponse<Session> GetSessions(int vehicleId, Request request);

    Session? GetSession(int vehicleId, int sessionId);

    /// <summary>
    /// Runs are paged per vehicle, with no session filter, unlike AddRun, which also takes a
    /// session id.
    /// </summary>
    PagedResponse<Run> GetRuns(int vehicleId, Request request);

    Run? GetRun(int vehicleId, int runId);
}
