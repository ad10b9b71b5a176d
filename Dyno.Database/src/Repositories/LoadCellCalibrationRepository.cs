/*
 * Store load cell calibrations in the shared JsonFileDataStore. Each save gives the calibration a
 * new id and the current time and then writes both data files. Lookups search the in-memory list.
 */
using Dyno.Database.Entities;

namespace Dyno.Database.Repositories;

public class LoadCellCalibrationRepository : ILoadCellCalibrationRepository
{
    private readonly JsonFileDataStore _dataStore;

    public LoadCellCalibrationRepository(JsonFileDataStore  dataStore)
    {
        _dataStore = dataStore;
    }

    /// <summary>
    /// The id is one more than the highest existing id, so ids 1, 2 and 5 give 6. Any incoming Id
    /// and Timestamp are overwritten.
    /// </summary>
    public void SaveCalibration(LoadCellCalibration loadCellCalibration)
    {
        loadCellCalibration.Id = _dataStore.LoadCellCalibrations.Count == 0
            ? 1
            : _dataStore.LoadCellCalibrations.Max(x => x.Id) + 1;
        loadCellCalibration.Timestamp = DateTime.Now;
        _dataStore.LoadCellCalibrations.Add(loadCellCalibration);
        _dataStore.Save();
    }

    public LoadCellCalibration GetCalibration(int id)
    {
        // Single throws when no calibration has this id, and also when more than one does.
        return _dataStore.LoadCellCalibrations.Single(x => x.Id == id);
    }

    public LoadCellCalibration? GetLatest(string type)
    {
        // Returns the calibration with the highest id for the type, or null when none match.
        return _dataStore.LoadCellCalibrations.Where(x => x.Type == type).OrderBy(x => x.Id).LastOrDefault();
    }
}
