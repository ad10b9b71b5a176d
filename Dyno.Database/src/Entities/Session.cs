/*
 * Describe a numbered session that owns a list of runs, and map sort keys to property selectors
 * for paged queries.
 */
namespace Dyno.Database.Entities;

public class Session
{
    public int Id { get; set; }
    public int Number { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public string? InternalDescription { get; set; }
    public List<Run> Runs { get; set; } = [];
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public int VehicleId { get; set; }

    /// <summary>
    /// The key "Internal" selects InternalDescription. Any other unknown key falls back to Number,
    /// the same as "Number".
    /// </summary>
    public static Func<Session, object> GetKeySelector(string key)
    {
        return key switch
        {
            "Number" => x => x.Number,
            "Name" => x => x.Name,
            "Description" => x => x.Description,
            "Internal" => x => x.InternalDescription,
            _ => x => x.Number
        };
    }
}
