/*
 * Describe one recorded run inside a session and map sort keys to property selectors for paged
 * queries. The Session back-reference is excluded from JSON, so it is only set when
 * VehicleRepository.GetRuns walks the sessions; sessions and vehicles are linked back through
 * SessionId and VehicleId.
 */
using System.Text.Json.Serialization;

namespace Dyno.Database.Entities;

public class Run
{
    public int Id { get; set; }
    public string TestType { get; set; }
    public int Number { get; set; }
    public DateTime Timestamp { get; set; }
    public string Description { get; set; }
    public string InternalDescription { get; set; }
    public int Gear { get; set; }
    public int Tps { get; set; }
    public string FileName { get; set; } = null!;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    [JsonIgnore]
    public Session Session { get; set; }

    public int SessionId { get; set; }
    public int VehicleId { get; set; }

    /// <summary>
    /// Any key not listed, including null, sorts by Number. The "Session" key reads Session.Name,
    /// so it relies on the back-reference that GetRuns assigns.
    /// </summary>
    public static Func<Run, object> GetKeySelector(string key)
    {
        return key switch
        {
            "Description" => x => x.Description,
            "InternalDescription" => x => x.InternalDescription,
            "Session" => x => x.Session.Name,
            "Type" => x => x.TestType,
            "Date" => x => x.Timestamp,
            _ => x => x.Number
        };
    }
}
