/*
 * Flattens a stored run and its session into one row of plain settable properties, keeping the run
 * itself in Entity.
 */
using Dyno.Database.Entities;

namespace Dyno.UI.Views;

public class RunViewModel
{
    public RunViewModel()
    {
    }

    /// <summary>
    /// Values are copied once, so later edits to the run or session are seen only through Entity.
    /// Only the session's name and description are used; SessionId comes from the run.
    /// </summary>
    public RunViewModel(Run entity, Session session)
    {
        Entity = entity;
        Id = entity.Id;
        TestType = entity.TestType;
        Number = entity.Number;
        Timestamp = entity.Timestamp;
        Description = entity.Description;
        InternalDescription = entity.InternalDescription;
        SessionName = session.Name;
        SessionDescription = session.Description;
        FileName = entity.FileName;
        VehicleId = entity.VehicleId;
        SessionId = entity.SessionId;
        Gear = entity.Gear;
        Tps = entity.Tps;
    }

    public int Id { get; set; }
    public string TestType { get; set; }
    public int Number { get; set; }
    public DateTime Timestamp { get; set; }
    public string Description { get; set; }
    public string InternalDescription { get; set; }
    public string SessionName { get; set; }
    public string SessionDescription { get; set; }
    public int Gear { get; set; }
    public int Tps { get; set; }
    public string FileName { get; set; }
    public int VehicleId { get; set; }
    public int SessionId { get; set; }
    public Run Entity { get; set; }
}
