/*
 * Builds file and folder paths from one root folder and relative names that can each be changed.
 * Every path property combines RootFolder with the current names each time it is read, so a
 * changed name shows up in the next read. Log and test folders sit under the data folder, and
 * calibrations are stored there too, while settings, models, channel and data-store files sit
 * under the configuration folder. For example, the root "R" gives R/Configuration/settings.json,
 * using the platform separator. If a name is set to an absolute path, Path.Combine discards
 * RootFolder and the earlier parts.
 */
namespace Dyno.Core.Models;

public class PathsConfiguration
{
    public PathsConfiguration(string rootFolder)
    {
        RootFolder = rootFolder;
    }

    public string ConfigurationFolder { get; set; } = "Configuration";
    public string ConfigurationBackupFolder { get; set; } = "Configuration\\Backup";
    public string DataFolder { get; set; } = "Data";
    public string LogFilesFolder { get; set; } = "Logs";
    public string TestFilesFolder { get; set; } = "Tests";

    public string SettingsFileName { get; set; } = "settings.json";
    public string DynoModelsFileName { get; set; } = "dyno_models.json";
    public string ChannelConfigFileName { get; set; } = "channel-configuration.json";
    public string DataStoreFileName { get; set; } = "datastore.json";
    public string CalibrationsStoreFileName { get; set; } = "calibrations.json";

    /// <summary>
    /// Can be set only at construction, so every derived path stays tied to the root it was built
    /// with.
    /// </summary>
    public string RootFolder { get; init; }

    public string ConfigurationFolderPath { get => Path.Combine(RootFolder, ConfigurationFolder); }
    public string ConfigurationBackupFolderPath { get => Path.Combine(RootFolder, ConfigurationBackupFolder); }
    public string DataFolderPath { get => Path.Combine(RootFolder, DataFolder); }
    public string LogFilesFolderPath { get => Path.Combine(RootFolder, DataFolder, LogFilesFolder);  }
    public string TestFilesFolderPath { get => Path.Combine(RootFolder, DataFolder, TestFilesFolder); }

    public string SettingsFilePath { get => Path.Combine(RootFolder, ConfigurationFolder, SettingsFileName); }
    public string DynoModelsFilePath { get => Path.Combine(RootFolder, ConfigurationFolder, DynoModelsFileName); }
    public string ChannelConfigFilePath { get => Path.Combine(RootFolder, ConfigurationFolder, ChannelConfigFileName); }
    public string DataStoreFilePath { get => Path.Combine(RootFolder, ConfigurationFolder, DataStoreFileName); }
    public string CalibrationsStoreFilePath { get => Path.Combine(RootFolder, DataFolder, CalibrationsStoreFileName); }
}
