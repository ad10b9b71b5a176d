/*
 * Loads, saves and backs up the chart configuration as indented JSON on disk. Init must run first,
 * because every other method except Default reads the two paths it sets. GetConfiguration reads
 * the main file when it exists. Otherwise it builds Default, writes it through Store and returns
 * it, so the first read creates the file. Backup writes a separate timestamped copy under a
 * ChartConfiguration subfolder and never touches the main file. Default builds two sets, Power and
 * Torque, and each has a main chart and an additional chart tied to channel numbers.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows.Media;
using Dyno.Database;
using Dyno.UI.Models;

namespace Dyno.UI.Configuration;

public class ChartConfigurationService
{
    /// <summary>
    /// Path of the main JSON file. It stays null until Init runs, and GetConfiguration and Store
    /// both use it.
    /// </summary>
    private string _filePath;
    /// <summary>
    /// Root folder for backups. Backup adds a ChartConfiguration subfolder beneath it.
    /// </summary>
    private string _backupFolderPath;

    /// <summary>
    /// Stores both paths without checking them. Calling Init again sends later reads and writes to
    /// the new paths.
    /// </summary>
    public void Init(string filePath, string backupFolderPath)
    {
        _filePath = filePath;
        _backupFolderPath = backupFolderPath;
    }

    /// <summary>
    /// Returns the stored configuration, or on first use the defaults after saving them. An
    /// existing file is deserialised as it stands. Properties missing from the JSON come back null
    /// or false, because ChartConfiguration has no initialisers. Malformed JSON makes the
    /// deserialiser throw.
    /// </summary>
    public ChartConfiguration GetConfiguration()
    {
        if (!File.Exists(_filePath))
        {
            // Store runs before the return, so the defaults are on disk and the next call takes
            // the deserialise branch.
            var config = Default();
            Store(config);

            return config;
        }
        else
        {
            // No options are passed here, so property names are matched case-sensitively and must
            // be written as Store writes them.
            return JsonSerializer.Deserialize<ChartConfiguration>(File.ReadAllText(_filePath));
        }
    }

    /// <summary>
    /// Replaces the whole main file with the indented JSON. File.WriteAllText creates the file if
    /// it is absent, but not its folder.
    /// </summary>
    public void Store(ChartConfiguration configuration)
    {
        var json = JsonSerializer.Serialize(configuration, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_filePath, json);
    }

    /// <summary>
    /// Writes one copy per call under the backup root. Its name is fourteen digits of local time,
    /// year down to second, followed by _chartConfiguration.json. Two backups in the same second
    /// get the same name, and the later one replaces the earlier.
    /// </summary>
    public void Backup(ChartConfiguration configuration)
    {
        var configurationBackupFolder = Path.Combine(_backupFolderPath, "ChartConfiguration");

        // CreateDirectory also creates any missing parent folders, so the backup root itself need
        // not exist yet.
        if (!Directory.Exists(configurationBackupFolder))
        {
            Directory.CreateDirectory(configurationBackupFolder);
        }

        // Fixed-width digits from year down to second make the file names sort by time as plain
        // strings.
        var dateString = DateTime.Now.ToString("yyyyMMddHHmmss");
        var filename = $"{dateString}_chartConfiguration.json";
        var fileToCreate = Path.Combine(configurationBackupFolder, filename);

        var json = JsonSerializer.Serialize(configuration, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(fileToCreate, json);
    }

    /// <summary>
    /// Builds a new object on each call, so callers can change it without affecting later defaults.
    /// Power is selected. Every chart uses channel 109 for X, auto-scales every axis, and keeps
    /// manual X 0–300 and Y maxima of 100 for when auto-scale is off. Every line sits on Y axis 1.
    /// No line colour is set, so ToVm turns each one white. LineColorsEnabled and
    /// AdditionalChartEnabled stay false.
    /// </summary>
    public ChartConfiguration Default()
    {
        return new ChartConfiguration
        {
            SelectedSet = "Power",
            // The colours runs get, in this order, when they are loaded into the chart viewer.
            RunColors = [Colors.Red, Colors.DodgerBlue, Colors.LimeGreen, Colors.Orange, Colors.Magenta,
                Colors.DarkCyan, Colors.Gold, Colors.MediumPurple, Colors.Sienna, Colors.Gray],
            Sets = new Dictionary<string, ChartsConfigurationSet>
            {
                {
                    "Power", new ChartsConfigurationSet
                    {
                        MainChart = new ChartConfigurationSet
                        {
                            XChannelNumber = 109,
                            AutoScaleX = true,
                            ManualXMin = 0,
                            ManualXMax = 300,
                            AutoScaleY1 = true,
                            ManualY1Max = 100,
                            AutoScaleY2 = true,
                            ManualY2Max = 100,
                            Lines =
                            [
                                new ChartLineConfiguration()
                                {
                                    // Power main chart: five enabled lines. Each line number
                                    // equals its pattern number from 1 to 5, and ToVm looks that
                                    // number up in DefaultChartLinePatterns.
                                    LineNumber = 1,
                                    Enabled = true,
                                    ChannelNumber = 106,
                                    YAxis = 1,
                                    LinePattern = 1
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 2,
                                    Enabled = true,
                                    ChannelNumber = 108,
                                    YAxis = 1,
                                    LinePattern = 2
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 3,
                                    Enabled = true,
                                    ChannelNumber = 107,
                                    YAxis = 1,
                                    LinePattern = 3
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 4,
                                    Enabled = true,
                                    ChannelNumber = 113,
                                    YAxis = 1,
                                    LinePattern = 4
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 5,
                                    Enabled = true,
                                    ChannelNumber = 100,
                                    YAxis = 1,
                                    LinePattern = 5
                                }
                            ]
                        },
                        AdditionalChart = new ChartConfigurationSet
                        {
                            XChannelNumber = 109,
                            AutoScaleX = true,
                            ManualXMin = 0,
                            ManualXMax = 300,
                            AutoScaleY1 = true,
                            ManualY1Max = 100,
                            AutoScaleY2 = true,
                            ManualY2Max = 100,
                            Lines =
                            [
                                new ChartLineConfiguration
                                {
                                    LineNumber = 1,
                                    Enabled = true,
                                    ChannelNumber = 10,
                                    YAxis = 1,
                                    LinePattern = 1
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 2,
                                    Enabled = true,
                                    ChannelNumber = 6,
                                    YAxis = 1,
                                    LinePattern = 2
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 3,
                                    Enabled = true,
                                    ChannelNumber = 9,
                                    YAxis = 1,
                                    LinePattern = 3
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 4,
                                    Enabled = false,
                                    ChannelNumber = 113,
                                    YAxis = 1,
                                    LinePattern = 4
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 5,
                                    Enabled = false,
                                    ChannelNumber = 100,
                                    YAxis = 1,
                                    LinePattern = 5
                                }
                            ]
                        }
                    }
                },
                {
                    "Torque", new ChartsConfigurationSet
                    {
                        MainChart = new ChartConfigurationSet
                        {
                            XChannelNumber = 109,
                            AutoScaleX = true,
                            ManualXMin = 0,
                            ManualXMax = 300,
                            AutoScaleY1 = true,
                            ManualY1Max = 100,
                            AutoScaleY2 = true,
                            ManualY2Max = 100,
                            Lines =
                            [
                                new ChartLineConfiguration
                                {
                                    // The Torque main chart has four lines, so pattern 5 goes
                                    // unused here.
                                    LineNumber = 1,
                                    Enabled = true,
                                    ChannelNumber = 2,
                                    YAxis = 1,
                                    LinePattern = 1
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 2,
                                    Enabled = true,
                                    ChannelNumber = 110,
                                    YAxis = 1,
                                    LinePattern = 2
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 3,
                                    Enabled = true,
                                    ChannelNumber = 114,
                                    YAxis = 1,
                                    LinePattern = 3
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 4,
                                    Enabled = true,
                                    ChannelNumber = 115,
                                    YAxis = 1,
                                    LinePattern = 4
                                },
                            ]
                        },
                        AdditionalChart = new ChartConfigurationSet
                        {
                            XChannelNumber = 109,
                            AutoScaleX = true,
                            ManualXMin = 0,
                            ManualXMax = 300,
                            AutoScaleY1 = true,
                            ManualY1Max = 100,
                            AutoScaleY2 = true,
                            ManualY2Max = 100,
                            Lines =
                            [
                                new ChartLineConfiguration
                                {
                                    // The Torque additional chart repeats the Power additional
                                    // chart line for line.
                                    LineNumber = 1,
                                    Enabled = true,
                                    ChannelNumber = 10,
                                    YAxis = 1,
                                    LinePattern = 1
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 2,
                                    Enabled = true,
                                    ChannelNumber = 6,
                                    YAxis = 1,
                                    LinePattern = 2
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 3,
                                    Enabled = true,
                                    ChannelNumber = 9,
                                    YAxis = 1,
                                    LinePattern = 3
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 4,
                                    Enabled = false,
                                    ChannelNumber = 113,
                                    YAxis = 1,
                                    LinePattern = 4
                                },
                                new ChartLineConfiguration
                                {
                                    LineNumber = 5,
                                    Enabled = false,
                                    ChannelNumber = 100,
                                    YAxis = 1,
                                    LinePattern = 5
                                }
                            ]
                        }
                    }
                }
            }
        };
    }
}
