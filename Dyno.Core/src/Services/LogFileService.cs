/*
 * Reads and writes run log files under the log folder taken from settings, in three formats.
 * Line-based logs hold one JSON array of channel values per line. The first WriteLogFile overload
 * appends them, ReadChannelValues reads them back flat, and GetChannelsAsync and GetLogFileSamples
 * then group that flat list per channel. ChannelLogData files are a single indented JSON document
 * that overwrites the file. CSV files have a channel-number line, then a channel-name line, then
 * one semicolon-separated value row per sample.
 */
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Logging;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;

namespace Dyno.Core.Services;

public class LogFileService
{
    private readonly SettingsService _settingsService;

    private readonly string _logFilesRootFolder;
		
    public LogFileService(SettingsService settingsService) 
    {
        _settingsService = settingsService;
        // The root folder is captured once here, so SettingsService.InitSettings must have run
        // before this service is built, and later path changes are not seen.
        _logFilesRootFolder = _settingsService.PathsConfiguration.LogFilesFolderPath;
    }

	public void AppendToFile(string fileName, IEnumerable<string> logValues)
	{
		var path = Path.Combine(_logFilesRootFolder, fileName);
		// Creates the file if it is missing and otherwise adds lines after the existing content,
		// so repeated writes to one name accumulate.
		File.AppendAllLines(path, logValues);
	}

	public void WriteToFile(string fileName, string data)
	{
		var path = Path.Combine(_logFilesRootFolder, fileName);
		File.WriteAllText(path, data);
	}

	public async Task<ChannelsValues> GetChannelsAsync(string fileName)
	{
		var values = await ReadChannelValues(fileName);

		// Channel numbers come out ascending, and each channel's list is sorted by timestamp;
		// values for channels 5 and 2 give keys 2 then 5.
		var logChannels = values.Select(x => x.Number).Distinct().OrderBy(x => x);

		var channelsValues = new ChannelsValues();
		foreach (var channel in logChannels)
		{
			channelsValues.AllChannels.Add(channel,
				values.Where(x => x.Number == channel).OrderBy(x => x.Timestamp).ToList());
		}

		return channelsValues;
	}

	public async Task<LogFileSamples> GetLogFileSamples(string fileName)
	{
		var logFileSamples = new LogFileSamples();

		var values = await ReadChannelValues(fileName);
		// Sample times are seconds since the earliest timestamp across all channels, so every
		// channel shares one time origin; a value logged 1.5 s after the first one gets Time 1.5.
		var minTimestamp = values.Min(x => x.Timestamp);

		var logChannels = values.Select(x => x.Number).Distinct().OrderBy(x => x);
		foreach (var channel in logChannels)
		{
			var channelValues = values.Where(x => x.Number == channel).OrderBy(x => x.Timestamp);
			// ChannelName is taken from the channel's earliest value.
			var logFileChannelSamples = new LogFileChannelSamples()
			{
				ChannelNumber = channel,
				ChannelName = channelValues.First().Name,
				Samples = channelValues.Select(s => new LogFileSample()
				{
					Time = s.Timestamp.GetElapsedSecondsSince(minTimestamp),
					Value = s.Value,
				}).ToList()

			};
			logFileSamples.ChannelSamples.Add(logFileChannelSamples);
		}

		return logFileSamples;
	}

	public async Task<List<ChannelValue>> ReadChannelValues(string fileName)
	{
		var pathData = Path.Combine(_logFilesRootFolder, fileName);

		var lines = await File.ReadAllLinesAsync(pathData);

		var values = new List<ChannelValue>();

		foreach (var line in lines)
		{
			// Each line is deserialized on its own, so a file of N lines gives the N arrays joined
			// end to end, with no record of which line a value came from.
			var channelValues = JsonSerializer.Deserialize<List<ChannelValue>>(line);
			values.AddRange(channelValues);
		}

		return values;
	}

	public List<List<ChannelValue>> ReadLogFile(string fileName)
	{
		var pathData = Path.Combine(_logFilesRootFolder, fileName);

		if (!File.Exists(pathData))
		{
			throw new Exception($"File {pathData} not found");
		}

		var lines = File.ReadAllLines(pathData);

		// Unlike ReadChannelValues, this keeps one inner list per line, so values logged together
		// stay together.
		return lines.Select(x => JsonSerializer.Deserialize<List<ChannelValue>>(x)).ToList();
	}

	public async Task<List<T>> ReadLogFile<T>(string fileName)
	{
		var pathData = Path.Combine(_logFilesRootFolder, fileName);
		var lines = await File.ReadAllLinesAsync(pathData);
		var list = new List<T>();
		foreach (var line in lines)
		{
			T values = JsonSerializer.Deserialize<T>(line);
			list.Add(values);
		}

		return list;
	}

	public ChannelLogData ReadChannelLogData(string fileName)
	{

		var pathData = Path.Combine(_logFilesRootFolder, fileName);
		var text = File.ReadAllText(pathData);

		return JsonSerializer.Deserialize<ChannelLogData>(text);
	}

	public void WriteLogFile(string fileName, IEnumerable<IEnumerable<ChannelValue>> channelValues)
	{
		// Values are copied into new ChannelValue objects that carry only these five properties,
		// so only those are serialized. Each inner sequence becomes one JSON line.
		var values = channelValues.Select(x => JsonSerializer.Serialize(x.Select(c => new ChannelValue()
		{
			Number = c.Number,
			Name = c.Name,
			Timestamp = c.Timestamp,
			RawValue = c.RawValue,
			Value = c.Value,
		})));
		AppendToFile(fileName, values);

	}

	public void WriteLogFile(string fileName, ChannelLogData channelLogData)
	{
		var json = JsonSerializer.Serialize(channelLogData, new JsonSerializerOptions
		{
			WriteIndented = true   // pretty print
		});

		WriteToFile(fileName, json);
	}

	public void WriteLogFile(string fileName, IEnumerable<SourceDataEventReceived> sourceDataEvents, IEnumerable<IEnumerable<ChannelValue>> channelValues)
	{

		var channelLogData = new ChannelLogData(channelValues,sourceDataEvents);

		WriteLogFile(fileName, channelLogData);

	}

	public void WriteCsvHeader(IEnumerable<KeyValuePair<int, string>> channels, string fileName)
	{
		// Sorted by channel number so the header order is fixed. The rows written by WriteCsvLines
		// must list their values in this same order to line up with the columns.
		channels = channels.OrderBy(x => x.Key).ToList();

		string numbersLine = string.Join(";", channels.Select(x => x.Key.ToString()));
		string namesLine = string.Join(";", channels.Select(x => x.Value));

		AppendToFile(fileName, new[] { numbersLine, namesLine });
	}

	public void WriteCsvLines(IEnumerable<IEnumerable<ChannelValue>> channelSamples, string fileName)
	{
		// Rows are ordered by the timestamp of their first value, so each row must be non-empty.
		// Values inside a row keep the caller's order.
		var lines = channelSamples.OrderBy(x => x.First().Timestamp).Select(x => string.Join(";", x.Select(c => c.Value)));
		AppendToFile(fileName, lines);
	}

	public void WriteCsv(string fileName, IEnumerable<KeyValuePair<int, string>> channelNames, IEnumerable<IEnumerable<ChannelValue>> channelValues)
	{
		WriteCsvHeader(channelNames, fileName);
		WriteCsvLines(channelValues, fileName);
	}

	public async Task<CsvSamples> GetCsvSamples(string fileName)
	{
		var lines = await File.ReadAllLinesAsync(Path.Combine(_logFilesRootFolder, fileName));

		var numbers = lines[0].Split(';');
		var names = lines[1].Split(';');

		var numberChannels = numbers.Count();

		var allChannels = new Dictionary<int, CsvChannelSamples>();
		for (int i = 0; i < numberChannels; i++)
		{
			var channelSamples = new CsvChannelSamples()
			{
				ChannelNumber = int.Parse(numbers[i]),
				ChannelName = names[i],
			};
			// Keyed by column index rather than channel number, so row values are matched to
			// channels by position.
			allChannels[i] = channelSamples;
		}

		// Rows start at index 2, after the two header lines. Each row needs at least as many
		// values as there are header columns. Example: headers "1;7" and "Time;RPM" then row
		// "0.5;1200" give channel 1 the values [0.5] and channel 7 the values [1200].
		// decimal.Parse uses the current culture.
		for (int i = 2; i < lines.Length; i++)
		{
			var rowValues = lines[i].Split(";").Select(x => decimal.Parse(x)).ToList();
			for (int j = 0; j < numberChannels; j++)
			{
				allChannels[j].Values.Add(rowValues[j]);
			}
		}

		return new CsvSamples()
		{
			ChannelSamples = allChannels.Select(x => x.Value).ToList()
		};
	}

}
