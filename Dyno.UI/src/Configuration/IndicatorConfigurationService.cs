/*
 * Keeps per-view indicator layouts in memory in Views and moves them to and from a JSON file. Init
 * must run first because Load, Store and Backup all use the two paths it sets. Load either reads
 * the file or, when the file is absent, builds the built-in layout from Default and writes it out
 * at once. Store overwrites the file with whatever Views holds, and Backup writes the same
 * in-memory snapshot to a new timestamped file under the backup folder. Callers change Views
 * directly and then call Store to persist their edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Dyno.UI.Configuration;

/// <summary>
/// Holds no file handles between calls. Each method opens, writes or reads its file in a single
/// call and finishes.
/// </summary>
public class IndicatorConfigurationService
{
    /// <summary>
    /// Only records the paths and does not check or create anything. If it is skipped, the path
    /// fields stay null. File.Exists(null) returns false, so Load would then fall through to Store,
    /// and Store would throw when it tries to write to a null path.
    /// </summary>
    public void Init(string filePath, string backupFolderPath)
    {
        _filePath = filePath;
        _backupFolderPath = backupFolderPath;
    }

    private string _filePath;
    private string _backupFolderPath;

    /// <summary>
    /// Keyed by view number, 1 to 4 in the defaults. Each list holds the indicators of that view,
    /// identified by their Number. It starts empty, so anything that reads it before Load sees no
    /// views at all.
    /// </summary>
    public Dictionary<int, List<IndicatorConfiguration>> Views { get; set; } = new Dictionary<int, List<IndicatorConfiguration>>();

    /// <summary>
    /// When the file exists, its contents replace Views entirely. Views missing from the file are
    /// not filled in from Default, and a file that is empty or not valid JSON makes the
    /// deserializer throw.
    /// </summary>
    public void Load()
    {
        if(!File.Exists(_filePath))
        {
            // The default layout is assigned first so that the Store call below has something to
            // write.
            Views = Default();
            // Writing the defaults straight away means the next Load takes the file branch and
            // reads them back, rather than building them again.
            Store();
            return;
        }

        var fileJson = File.ReadAllText(_filePath);
        // A file containing only the JSON literal null deserializes to a null Views, and code that
        // reads Views afterwards must cope with that.
        Views = JsonSerializer.Deserialize<Dictionary<int, List<IndicatorConfiguration>>>(fileJson);
    }

    /// <summary>
    /// Replaces the whole file with indented JSON of the current Views, creating it if needed; the
    /// folder that holds it must already exist. If Views is null, the literal null is written, and
    /// Load later reads that back as a null Views.
    /// </summary>
    public void Store()
    {
        var fileJson = JsonSerializer.Serialize(Views, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_filePath, fileJson);
    }

    /// <summary>
    /// Serializes the in-memory Views, not the file on disk, so unsaved edits are included and
    /// edits already stored but since replaced in memory are not. Each call adds a new file and
    /// never removes old ones.
    /// </summary>
    public void Backup()
    {
        // Backups go into a fixed IndicatorConfiguration subfolder under the configured backup
        // path, which keeps them apart from other files in that folder.
        string backupFolder = Path.Combine(_backupFolderPath, "IndicatorConfiguration");
        
        if(!Directory.Exists(backupFolder))
        {
            // CreateDirectory also creates any missing parent folders of the backup path.
            Directory.CreateDirectory(backupFolder);
        }

        // The timestamp uses local time: four digits of year, then two each of month, day, hour,
        // minute and second, giving 14 digits. These sort by name in time order. Two backups made
        // within the same second get the same name, and the later one overwrites the earlier.
        string backupFileName = $"{DateTime.Now:yyyyMMddHHmmss}_indicatorConfiguration.json";
        string fullBackupPath = Path.Combine(backupFolder, backupFileName);
        // Uses the same indented settings as Store, so a backup file can be copied over the main
        // file and loaded as it is.
        var fileJson = JsonSerializer.Serialize(Views, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(fullBackupPath, fileJson);
    }

    /// <summary>
    /// Builds four views. In each one, the entries numbered from 1 upward carry only a
    /// ChannelNumber, while the entries numbered 101 and up also set scale values such as MaxValue,
    /// MinValue, tick counts and ScaleDevider. Properties left unset keep whatever defaults
    /// IndicatorConfiguration gives them.
    /// </summary>
    private Dictionary<int, List<IndicatorConfiguration>> Default()
    {
        // These limits are declared once so that every view using the same kind of gauge gets the
        // same scale range. For example, the 300 speed maximum is used in views 1, 3 and 4. The
        // torque-and-power limit of 250 serves two different gauges in view 4.
        int maxSpeed = 300;
        int maxRpm = 8000;
        int maxTorqueAndPower = 250;
        int minWaterTemp = 40;
        int maxWaterTemp = 120;
        int minOilTemp = 50;
        int maxOilTemp = 160;

        return new Dictionary<int, List<IndicatorConfiguration>>
        {
            {
                1, new List<IndicatorConfiguration>
                {
                    new IndicatorConfiguration
                    {
                        // View 1 has indicators 1 to 20 and two scaled entries. Indicators 17 and
                        // 18 both use channel 1003, so one channel can feed more than one
                        // indicator. Entry 101 repeats the channel of indicator 1 (109) with a
                        // maximum of 300 and 7 major ticks. Entry 102 repeats channel 1 with a
                        // maximum of 8000 and a ScaleDevider of 1000. Its 9 major ticks match the
                        // nine whole values 0 to 8 that result from 8000 / 1000.
                        Number = 1,
                        ChannelNumber = 109
                    },
                    new IndicatorConfiguration
                    {
                        Number = 2,
                        ChannelNumber = 1
                    },

                    new IndicatorConfiguration
                    {
                        Number = 3,
                        ChannelNumber = 113
                    },
                    new IndicatorConfiguration
                    {
                        Number = 4,
                        ChannelNumber = 106
                    },
                    new IndicatorConfiguration
                    {
                        Number = 5,
                        ChannelNumber = 108
                    },
                    new IndicatorConfiguration
                    {
                        Number = 6,
                        ChannelNumber = 107
                    },
                    new IndicatorConfiguration
                    {
                        Number = 7,
                        ChannelNumber = 112
                    },
                    new IndicatorConfiguration
                    {
                        Number = 8,
                        ChannelNumber = 100
                    },
                    new IndicatorConfiguration
                    {
                        Number = 9,
                        ChannelNumber = 2
                    },
                    new IndicatorConfiguration
                    {
                        Number = 10,
                        ChannelNumber = 110
                    },
                    new IndicatorConfiguration
                    {
                        Number = 11,
                        ChannelNumber = 115
                    },
                    new IndicatorConfiguration
                    {
                        Number = 12,
                        ChannelNumber = 116
                    },
                    new IndicatorConfiguration
                    {
                        Number = 13,
                        ChannelNumber = 49
                    },
                    new IndicatorConfiguration
                    {
                        Number = 14,
                        ChannelNumber = 50
                    },
                    new IndicatorConfiguration
                    {
                        Number = 15,
                        ChannelNumber = 1001
                    },
                    new IndicatorConfiguration
                    {
                        Number = 16,
                        ChannelNumber = 1002
                    },
                    new IndicatorConfiguration
                    {
                        Number = 17,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 18,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 19,
                        ChannelNumber = 105
                    },
                    new IndicatorConfiguration
                    {
                        Number = 20,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 101,
                        ChannelNumber = 109,
                        MaxValue = maxSpeed,
                        NumberOfMajorTicks = 7,
                    },
                    new IndicatorConfiguration
                    {
                        Number = 102,
                        ChannelNumber = 1,
                        MaxValue = maxRpm,
                        NumberOfMajorTicks = 9,
                        NumberOfMinorTicks = 3,
                        ScaleDevider = 1000
                    }
                }
            },
            {
                2, new List<IndicatorConfiguration>
                {
                    new IndicatorConfiguration
                    {
                        // View 2 has indicators 1 to 24 and no scaled entries numbered 101 or
                        // higher. Indicators 20 to 24 all use channel 25, and 1 to 19 match view
                        // 1.
                        Number = 1,
                        ChannelNumber = 109
                    },
                    new IndicatorConfiguration
                    {
                        Number = 2,
                        ChannelNumber = 1
                    },

                    new IndicatorConfiguration
                    {
                        Number = 3,
                        ChannelNumber = 113
                    },
                    new IndicatorConfiguration
                    {
                        Number = 4,
                        ChannelNumber = 106
                    },
                    new IndicatorConfiguration
                    {
                        Number = 5,
                        ChannelNumber = 108
                    },
                    new IndicatorConfiguration
                    {
                        Number = 6,
                        ChannelNumber = 107
                    },
                    new IndicatorConfiguration
                    {
                        Number = 7,
                        ChannelNumber = 112
                    },
                    new IndicatorConfiguration
                    {
                        Number = 8,
                        ChannelNumber = 100
                    },
                    new IndicatorConfiguration
                    {
                        Number = 9,
                        ChannelNumber = 2
                    },
                    new IndicatorConfiguration
                    {
                        Number = 10,
                        ChannelNumber = 110
                    },
                    new IndicatorConfiguration
                    {
                        Number = 11,
                        ChannelNumber = 115
                    },
                    new IndicatorConfiguration
                    {
                        Number = 12,
                        ChannelNumber = 116
                    },
                    new IndicatorConfiguration
                    {
                        Number = 13,
                        ChannelNumber = 49
                    },
                    new IndicatorConfiguration
                    {
                        Number = 14,
                        ChannelNumber = 50
                    },
                    new IndicatorConfiguration
                    {
                        Number = 15,
                        ChannelNumber = 1001
                    },
                    new IndicatorConfiguration
                    {
                        Number = 16,
                        ChannelNumber = 1002
                    },
                    new IndicatorConfiguration
                    {
                        Number = 17,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 18,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 19,
                        ChannelNumber = 105
                    },
                    new IndicatorConfiguration
                    {
                        Number = 20,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 21,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 22,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 23,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 24,
                        ChannelNumber = 25
                    }
                }
            },
            {
                3, new List<IndicatorConfiguration>
                {
                    new IndicatorConfiguration
                    {
                        // View 3 uses the same 24 indicators as view 2 and adds scaled entries 101
                        // and 102 as in view 1. The difference is that the speed entry here has 13
                        // major ticks over the same 300 maximum, where view 1 has 7.
                        Number = 1,
                        ChannelNumber = 109
                    },
                    new IndicatorConfiguration
                    {
                        Number = 2,
                        ChannelNumber = 1
                    },

                    new IndicatorConfiguration
                    {
                        Number = 3,
                        ChannelNumber = 113
                    },
                    new IndicatorConfiguration
                    {
                        Number = 4,
                        ChannelNumber = 106
                    },
                    new IndicatorConfiguration
                    {
                        Number = 5,
                        ChannelNumber = 108
                    },
                    new IndicatorConfiguration
                    {
                        Number = 6,
                        ChannelNumber = 107
                    },
                    new IndicatorConfiguration
                    {
                        Number = 7,
                        ChannelNumber = 112
                    },
                    new IndicatorConfiguration
                    {
                        Number = 8,
                        ChannelNumber = 100
                    },
                    new IndicatorConfiguration
                    {
                        Number = 9,
                        ChannelNumber = 2
                    },
                    new IndicatorConfiguration
                    {
                        Number = 10,
                        ChannelNumber = 110
                    },
                    new IndicatorConfiguration
                    {
                        Number = 11,
                        ChannelNumber = 115
                    },
                    new IndicatorConfiguration
                    {
                        Number = 12,
                        ChannelNumber = 116
                    },
                    new IndicatorConfiguration
                    {
                        Number = 13,
                        ChannelNumber = 49
                    },
                    new IndicatorConfiguration
                    {
                        Number = 14,
                        ChannelNumber = 50
                    },
                    new IndicatorConfiguration
                    {
                        Number = 15,
                        ChannelNumber = 1001
                    },
                    new IndicatorConfiguration
                    {
                        Number = 16,
                        ChannelNumber = 1002
                    },
                    new IndicatorConfiguration
                    {
                        Number = 17,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 18,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 19,
                        ChannelNumber = 105
                    },
                    new IndicatorConfiguration
                    {
                        Number = 20,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 21,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 22,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 23,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 24,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 101,
                        ChannelNumber = 109,
                        MaxValue = maxSpeed,
                        NumberOfMajorTicks = 13,
                    },
                    new IndicatorConfiguration
                    {
                        Number = 102,
                        ChannelNumber = 1,
                        MaxValue = maxRpm,
                        NumberOfMajorTicks = 9,
                        NumberOfMinorTicks = 3,
                        ScaleDevider = 1000
                    }
                }
            },
            {
                4, new List<IndicatorConfiguration>
                {
                    new IndicatorConfiguration
                    {
                        // View 4 extends the list to indicators 1 to 29, with 20 to 29 on channel
                        // 25, and adds six scaled entries, 101 to 106. Entries 103 and 106 are the
                        // only ones that set MinValue (40 to 120 and 50 to 160). Entry 104 is the
                        // rpm scale on channel 1 with 4 minor ticks, one more than in views 1 and
                        // 3. Entries 102 and 105 both use the 250 limit, on channels 115 and 100.
                        Number = 1,
                        ChannelNumber = 109
                    },
                    new IndicatorConfiguration
                    {
                        Number = 2,
                        ChannelNumber = 1
                    },

                    new IndicatorConfiguration
                    {
                        Number = 3,
                        ChannelNumber = 113
                    },
                    new IndicatorConfiguration
                    {
                        Number = 4,
                        ChannelNumber = 106
                    },
                    new IndicatorConfiguration
                    {
                        Number = 5,
                        ChannelNumber = 108
                    },
                    new IndicatorConfiguration
                    {
                        Number = 6,
                        ChannelNumber = 107
                    },
                    new IndicatorConfiguration
                    {
                        Number = 7,
                        ChannelNumber = 112
                    },
                    new IndicatorConfiguration
                    {
                        Number = 8,
                        ChannelNumber = 100
                    },
                    new IndicatorConfiguration
                    {
                        Number = 9,
                        ChannelNumber = 2
                    },
                    new IndicatorConfiguration
                    {
                        Number = 10,
                        ChannelNumber = 110
                    },
                    new IndicatorConfiguration
                    {
                        Number = 11,
                        ChannelNumber = 115
                    },
                    new IndicatorConfiguration
                    {
                        Number = 12,
                        ChannelNumber = 116
                    },
                    new IndicatorConfiguration
                    {
                        Number = 13,
                        ChannelNumber = 49
                    },
                    new IndicatorConfiguration
                    {
                        Number = 14,
                        ChannelNumber = 50
                    },
                    new IndicatorConfiguration
                    {
                        Number = 15,
                        ChannelNumber = 1001
                    },
                    new IndicatorConfiguration
                    {
                        Number = 16,
                        ChannelNumber = 1002
                    },
                    new IndicatorConfiguration
                    {
                        Number = 17,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 18,
                        ChannelNumber = 1003
                    },
                    new IndicatorConfiguration
                    {
                        Number = 19,
                        ChannelNumber = 105
                    },
                    new IndicatorConfiguration
                    {
                        Number = 20,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 21,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 22,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 23,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 24,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 25,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 26,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 27,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 28,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 29,
                        ChannelNumber = 25
                    },
                    new IndicatorConfiguration
                    {
                        Number = 101,
                        ChannelNumber = 109,
                        MaxValue = maxSpeed,
                        NumberOfMajorTicks = 13,
                    },
                    new IndicatorConfiguration
                    {
                        Number = 102,
                        ChannelNumber = 115,
                        MaxValue = maxTorqueAndPower,
                        NumberOfMajorTicks = 6,
                    },
                    new IndicatorConfiguration
                    {
                        Number = 103,
                        ChannelNumber = 6,
                        MinValue = minWaterTemp,
                        MaxValue = maxWaterTemp,
                        NumberOfMajorTicks = 6,
                    },
                    new IndicatorConfiguration
                    {
                        Number = 104,
                        ChannelNumber = 1,
                        MaxValue = maxRpm,
                        NumberOfMajorTicks = 9,
                        NumberOfMinorTicks = 4,
                        ScaleDevider = 1000
                    },
                    new IndicatorConfiguration
                    {
                        Number = 105,
                        ChannelNumber = 100,
                        MaxValue = maxTorqueAndPower,
                        NumberOfMajorTicks = 6,
                    },
                    new IndicatorConfiguration
                    {
                        Number = 106,
                        ChannelNumber = 9,
                        MinValue = minOilTemp,
                        MaxValue = maxOilTemp,
                        NumberOfMajorTicks = 6,
                    },
                }
            },
        };
    }
}
