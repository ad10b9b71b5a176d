/*
 * Records source data to a log file while a manual log or any power test or losses measurement is
 * running. Batches arrive every five seconds and are appended as JSON lines to a temp file named
 * from the recording start. On stop, the temp file is read back, channel data is calculated and
 * its time channel reset, and the final log is written. The _active flag makes repeated starts and
 * stops no-ops. The _manualLogging flag keeps a test's finish from ending a manual recording.
 */
using System.Reactive.Linq;
using System.Text.Json;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers;

/// <summary>
/// Records source data while manual logging or any test is active; only one recording runs at a
/// time, so a test starting during manual logging shares that recording, which runs on until
/// StopLogging.
/// </summary>
public class ChannelLoggingProcessManager
{
    private readonly IPublisher _publisher;
    private readonly LogFileService _logFileService;
    private readonly ChannelCalculationService _channelCalculationService;
    private readonly ChannelConfigurationService _channelConfigurationService;

    /// <summary>
    /// True from StartLogging() until StopLogging(string). Every handler checks it, so a second
    /// start or an extra stop does nothing.
    /// </summary>
    private bool _active;
    /// <summary>
    /// Set only by the StartLogging command. While it is true, test and losses finish events leave
    /// the recording running.
    /// </summary>
    private bool _manualLogging;
    /// <summary>
    /// Names the temp file and, for a manual stop, the final file. A start at 14:05:09 gives a name
    /// ending "140509_templog.json".
    /// </summary>
    private DateTime _activeLogStart;

    /// <summary>
    /// Replaced on each start and null before the first one. The `!` uses below rely on _active
    /// being true only after it is assigned.
    /// </summary>
    private Observable<SourceDataEventReceived>? _sourceDataObservable;

    public ChannelLoggingProcessManager(IPublisher publisher,
        LogFileService logFileService,
        ChannelCalculationService channelCalculationService,
        ChannelConfigurationService channelConfigurationService)
    {
        _publisher = publisher;
        _logFileService = logFileService;
        _channelCalculationService = channelCalculationService;
        _channelConfigurationService = channelConfigurationService;
    }

    public void Handle(StartLogging startLogging)
    {
        // A manual start while a test recording is already running returns here. It sets no
        // _manualLogging and publishes no LoggingStarted.
        if (_active)
        {
            return;
        }

        StartLogging();
        _manualLogging = true;
        _publisher.Publish(new LoggingStarted());
    }

    public void Handle(StopLogging stopLogging)
    {
        if (!_active)
        {
            return;
        }

        // A manual stop names the final file from the recording start, while test stops use the
        // test's start time.
        var logFileName = GetLogFileName(_activeLogStart, "channelslog", "json");

        // Cleared so the next recording, if a test starts it, can be ended by that test's finish.
        _manualLogging = false;
        StopLogging(logFileName);

        _publisher.Publish(new LoggingStopped { LogFileName = logFileName, Timestamp = _activeLogStart });
    }

    public void Handle(DynamicPowerTestStarted evt)
    {
        if (_active)
        {
            return;
        }

        StartLogging();
    }

    public void Handle(DynamicPowerTestFinished evt)
    {
        if (!_active)
        {
            return;
        }

        // The test's start time names the final file. With manual logging on, the overload returns
        // before stopping anything.
        StopLogging(evt.TestStartTime);
    }

    public void Handle(TransientPowerTestStarted evt)
    {
        if (_active)
        {
            return;
        }

        StartLogging();
    }

    public void Handle(TransientPowerTestFinished evt)
    {
        if (!_active)
        {
            return;
        }

        StopLogging(evt.TestStartTime);
    }

    public void Handle(StaticPowerTestStarted evt)
    {
        if (_active)
        {
            return;
        }

        StartLogging();
    }

    public void Handle(StaticPowerTestFinished evt)
    {
        if (!_active)
        {
            return;
        }

        StopLogging(evt.TestStartTime);
    }

    public void Handle(LossesMeasurementStarted evt)
    {
        if (_active)
        {
            return;
        }

        StartLogging();
    }

    public void Handle(LossesMeasurementStopped evt)
    {
        if (!_active)
        {
            return;
        }

        StopLogging(evt.TestStartTime);
    }

    public void Handle(SourceDataEventReceived evt)
    {
        if (!_active)
        {
            return;
        }

        _sourceDataObservable!.Emit(evt);
    }

    private void StartLogging()
    {
        _activeLogStart = DateTime.Now;

        _sourceDataObservable = new Observable<SourceDataEventReceived>();
        // Every five seconds the events gathered so far go to OnBufferSample, which appends them
        // to the temp file.
        _sourceDataObservable
            .Buffer(TimeSpan.FromSeconds(5))
            .Subscribe(OnBufferSample);

        _active = true;
    }

    private void StopLogging(DateTime testDataTimestamp)
    {
        // A test's end leaves a manual recording it shared running.
        if (_manualLogging)
        {
            return;
        }

        var logFileName = GetLogFileName(testDataTimestamp, "channelslog", "json");
        StopLogging(logFileName);
    }

    private void StopLogging(string fileName)
    {
        _active = false;
        // Completing the stream ends the five-second buffering before the temp file is read back.
        _sourceDataObservable!.Complete();

        var tempFileName =  GetLogFileName(_activeLogStart, "templog", "json");
        // Blocks on the asynchronous read, so the calculation below sees the whole temp file.
        var sourceEvents = _logFileService.ReadLogFile<SourceDataEventReceived>(tempFileName).Result;

        var testData = _channelCalculationService.CalculateFromSourceEvents(sourceEvents!);
        testData = _channelCalculationService.ResetTimeChannel(testData);
        _logFileService.WriteLogFile(fileName, sourceEvents!, testData);
    }

    private void OnBufferSample(IList<SourceDataEventReceived> events)
    {
        // One JSON line per event, the same type that ReadLogFile later parses back.
        var logLines = events.Select(x => JsonSerializer.Serialize(x));
        var tempFileName =  GetLogFileName(_activeLogStart, "templog", "json");
        _logFileService.AppendToFile(tempFileName, logLines);
    }
    
    private string GetLogFileName(DateTime testDataTimestamp, string fileType, string extension)
    {
        // The timestamp is laid out day, month, year, hour, minute, second, so "ddMMyyyyHHmmss"
        // yields names like "…140509_channelslog.json".
        return $"{testDataTimestamp:ddMMyyyyHHmmss}_{fileType}.{extension}";
    }
}
