/*
 * Contract for loading load cell calibrations by id or the latest per type, and saving them.
 */
using Dyno.Database.Entities;

namespace Dyno.Database.Repositories;

public interface ILoadCellCalibrationRepository
{
    LoadCellCalibration? GetCalibration(int id);

    LoadCellCalibration? GetLatest(string type);

    void SaveCalibration(LoadCellCalibration loadCellCalibration);
}
