/*
 * Loads, holds and saves the application's settings and the dyno model specifications.
 * InitSettings must run first, because it stores the paths that the other members and the file
 * services read. It loads settings from JSON, or uses defaults, and pushes the losses coefficients
 * to DynoLosses; StoreSettings repeats that push on each save.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Models;

namespace Dyno.Core.Services;

public class SettingsService
{
    public PathsConfiguration PathsConfiguration { get; private set; }

    public DynoSettings Settings { get; set; }

    public DynoSpecifications[]? DynoModels { get; set; }

	public void InitSettings(PathsConfiguration pathsConfiguration)
    {
        PathsConfiguration = pathsConfiguration;
		Settings = LoadSettings();
        DynoModels = DynoSpecifications.Load(PathsConfiguration.DynoModelsFilePath);

		DynoLosses.SetLossesData(Settings.LossesCoefficients);
	}

    public void StoreSettings()
    {
        var settingsJson = System.Text.Json.JsonSerializer.Serialize(Settings,
            new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(PathsConfiguration.SettingsFilePath, settingsJson);

		DynoLosses.SetLossesData(Settings.LossesCoefficients);
	}

    public void StoreBackup()
    {
        var settingsBackupPath = Path.Combine(PathsConfiguration.ConfigurationBackupFolderPath, "Settings");
        if(!Directory.Exists(settingsBackupPath))
        {
            Directory.CreateDirectory(settingsBackupPath);
        }

		// Names are stamped to the second, so two backups within the same second write to the same
		// file.
		var fileName = $"{DateTime.Now:yyyyMMddHHmmss}_settings.json";
		var path = Path.Combine(settingsBackupPath, fileName);

		var settingsJson = System.Text.Json.JsonSerializer.Serialize(Settings,
			new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
		File.WriteAllText(path, settingsJson);

	}

    DynoSettings LoadSettings()
    {
        var settingsPath = PathsConfiguration.SettingsFilePath;
        
        if (!File.Exists(settingsPath))
        {
            // A missing file gives default settings rather than an error, and nothing is written
            // until StoreSettings is called.
            return new DynoSettings();
        }

        var settingsJson = File.ReadAllText(settingsPath);
        return System.Text.Json.JsonSerializer.Deserialize<DynoSettings>(settingsJson);
    }

    public void SetApplicationSetting<T>(string key, T value) where T : struct
    {
        // Values are stored as their ToString text and read back by GetApplicationSetting through
        // Convert.ChangeType. For example, true is stored as "True" and parsed back to true.
        Settings.ApplicationSettings[key] = value.ToString() ?? "";
    }

    public T GetApplicationSetting<T>(string key, T defaultValue) where T : struct
    {
        // Parsed the way SetApplicationSetting stored it; a missing key gives the default.
        if (!Settings.ApplicationSettings.TryGetValue(key, out var value))
        {
            return defaultValue;
        }

        return (T)Convert.ChangeType(value, typeof(T));
    }
}
