/*
 * Keep vehicles and load cell calibrations in memory and persist each list as an indented JSON
 * array in its own file. Initialize must run first, because it sets both paths and then loads.
 * Repositories share this one instance: they change the lists in place and then call Save, which
 * rewrites both files completely.
 */
using System.Text.Json;
using Dyno.Database.Entities;

namespace Dyno.Database;

public class JsonFileDataStore
{
    private string _vehiclesFilePath = null!;
    private string _loadCellCalibrationsFilePath = null!;

    public List<Vehicle> Vehicles { get; set; } = [];
    public List<LoadCellCalibration> LoadCellCalibrations { get; set; } = [];

    public void Initialize(string vehiclesFilePath, string loadCellCalibrationsFilePath)
    {
        _vehiclesFilePath = vehiclesFilePath;
        _loadCellCalibrationsFilePath = loadCellCalibrationsFilePath;

        Load();
    }

    /// <summary>
    /// Both files are written on every call, even when only one list has changed.
    /// </summary>
    public void Save()
    {
        string json = JsonSerializer.Serialize(Vehicles, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_vehiclesFilePath, json);
        json = JsonSerializer.Serialize(LoadCellCalibrations, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_loadCellCalibrationsFilePath, json);
    }

    /// <summary>
    /// A file that does not exist leaves its list as it is, which is empty on first start.
    /// </summary>
    public void Load()
    {
        if (File.Exists(_vehiclesFilePath))
        {
            string json = File.ReadAllText(_vehiclesFilePath);
            Vehicles = JsonSerializer.Deserialize<List<Vehicle>>(json)!;
        }
        if (File.Exists(_loadCellCalibrationsFilePath))
        {
            string json = File.ReadAllText(_loadCellCalibrationsFilePath);
            LoadCellCalibrations = JsonSerializer.Deserialize<List<LoadCellCalibration>>(json)!;
        }
    }
}
