/*
 * Describes dyno models by name, code, roller diameter, inertia and optional loss coefficients,
 * and keeps a built-in Default list. StoreDefault writes that list to a file as indented JSON.
 * Load reads such a file back and falls back to the built-in list when the file is absent. Both
 * use default serializer options, so the property names written are the names read.
 */
using System.Text.Json;

namespace Dyno.Core.Models;

public class DynoSpecifications
{
    public string Name { get; set; }
    public string Code { get; set; }
    public decimal RollerDiameter { get; set; }
    public decimal DynoInertia { get; set; }
    public double[] LossesCoefficients { get; set; } = Array.Empty<double>();

    /// <summary>
    /// A public static field shared by all callers; entries without coefficients keep the empty
    /// array.
    /// </summary>
    public static DynoSpecifications[] Default = new[]
    {
        new DynoSpecifications
        {
            Name = "Ixvelia 2C",
            Code = "2C",
            RollerDiameter = 0.14m,
            DynoInertia = 0.2m
        },
        new DynoSpecifications
        {
            Name = "Ixvelia D50I",
            Code = "D50I",
            RollerDiameter = 0.39m,
            DynoInertia = 5.887m
        },
        new DynoSpecifications
        {
            Name = "Ixvelia D50ECB",
            Code = "D50ECB",
            RollerDiameter = 0.39m,
            DynoInertia = 6.05m
        },
        new DynoSpecifications
        {
            Name = "Ixvelia D60I",
            Code = "D60I",
            RollerDiameter = 0.45m,
            DynoInertia = 11.65m
        },
        new DynoSpecifications
        {
            Name = "Ixvelia 4T",
            Code = "4T",
            RollerDiameter = 0.518m,
            DynoInertia = 17.21m,
            LossesCoefficients = new double[] { 0.1025843131361205, 5.683585179533112E-4, 1.0, 49.19203150756082 }
        },
        new DynoSpecifications
        {
            Name = "Ixvelia Z4",
            Code = "Z4",
            RollerDiameter = 0.75m,
            DynoInertia = 122.5m,
            LossesCoefficients = new double[] { 0.01718101373267313, 0.01997508763993653, 1.472516256891476E-4, 6.577217249535527E-7 }
        },
        new DynoSpecifications
        {
            Name = "User Defined",
            Code = "UserDefined",
            RollerDiameter = 1m,
            DynoInertia = 0m
        },
    };

    public static void StoreDefault(string path)
    {
        // Writes the built-in list only, not any list returned by Load.
        string json = System.Text.Json.JsonSerializer.Serialize(DynoSpecifications.Default, new JsonSerializerOptions()
        {
            WriteIndented = true
        });

        System.IO.File.WriteAllText(path, json);
    }

    public static DynoSpecifications[] Load(string path)
    {
        if (!System.IO.File.Exists(path))
        {
            // Returns the shared Default array itself, so a caller that edits it changes Default
            // for everyone.
            return Default;
        }

        // A file holding JSON null yields null, malformed JSON throws JsonException, and names are
        // matched case-sensitively.
        return System.Text.Json.JsonSerializer.Deserialize<DynoSpecifications[]>(System.IO.File.ReadAllText(path));
    }
}
