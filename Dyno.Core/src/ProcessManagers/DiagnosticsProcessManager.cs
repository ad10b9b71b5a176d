/*
 * Writes diagnostic logs of the message traffic. When EnableDiagnosticsMessageLogging is on at
 * construction, messages are batched every five seconds and handled-message records every two
 * seconds. Both are appended to files named from the construction time, and handled records are
 * also written as CSV. With the setting off, the observables stay null and those handlers do
 * nothing. Exception events are written at once to per-timestamp files, whatever the setting.
 */
using System.Reactive.Linq;
using System.Text.Json;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers;

public class DiagnosticsProcessManager
{
    /// <summary>
    /// Null when message logging is disabled. Emit is called through `?.`, so nothing is buffered
    /// then.
    /// </summary>
    private Observable<Message>? _messageObservable;
    private Observable<MessageHandled>? _messageHandledObservable;

    private DateTime _activeLogStart;
    private readonly LogFileService _logFileService;
    private readonly SettingsService _settingsService;

    public DiagnosticsProcessManager(LogFileService logFileService, SettingsService settingsService)
    {
        if (settingsService.Settings.EnableDiagnosticsMessageLogging)
        {
            _messageObservable = new Observable<Message>();
            _messageObservable
                .Buffer(TimeSpan.FromMilliseconds(5000))
                .Subscribe(OnMessageObservable);

            _messageHandledObservable = new Observable<MessageHandled>();
            _messageHandledObservable
                .Buffer(TimeSpan.FromMilliseconds(2000))
                .Subscribe(OnMessageHandledObservable);
        }

        // Fixed at construction, so every message log of one run appends to the same pair of
        // files.
        _activeLogStart = DateTime.Now;
        _logFileService = logFileService;
        _settingsService = settingsService;
    }

    public void Handle(Message message)
    {
        // An exact type comparison keeps MessageHandled records out of the general log, as they
        // have their own handler and files.
        if (message.GetType() != typeof(MessageHandled))
        {
            _messageObservable?.Emit(message);
        }
    }

    private void OnMessageObservable(IList<Message> messages)
    {
        // A time-based Buffer emits an empty list on ticks with no messages. Returning here avoids
        // appending nothing.
        if (messages.Count == 0)
        {
            return;
        }

        var jsonTexts = messages.Select(x =>
        {
            var messageType = x.GetType();
            // Each line is the creation time to the millisecond, the runtime type name, then the
            // JSON of that runtime type, for example "14:05:09:123 LoggingStarted: {...}".
            return $"{x.MessageCreated:HH:mm:ss:fff} {messageType.Name}: {JsonSerializer.Serialize(x, messageType)}";
        });

        _logFileService.AppendToFile(GetLogFileName("messagelog"), jsonTexts);
    }

    public void Handle(MessageHandled message)
    {
        _messageHandledObservable?.Emit(message);
    }

    private void OnMessageHandledObservable(IList<MessageHandled> messages)
    {
        if (messages.Count == 0)
        {
            return;
        }

        var jsonTexts = messages.Select(x => JsonSerializer.Serialize(x, x.GetType()));

        _logFileService.AppendToFile(GetLogFileName("messagehandledlog"), jsonTexts);

        // The same batch as semicolon-separated rows: start time, consumer, message type,
        // correlation id, elapsed ms, end time.
        var csv = messages.Select(x =>
            $"{x.ActionStart:HHmmssffff};{x.ConsumerName};{x.MessageType};{x.CorrelationId};{x.MsElapesd};{x.ActionEnd:HHmmssffff}");

        // Swaps the extension, giving "…_messagehandledlog.csv" beside the JSON file.
        _logFileService.AppendToFile(GetLogFileName("messagehandledlog").Replace("json", "csv"), csv);
    }

    public void Handle(HandlerExceptionOccurred message)
    {
        var jsonText = JsonSerializer.Serialize(message);
        // The file is named to the second, so exceptions with the same timestamp second append to
        // one file.
        _logFileService.AppendToFile($"{message.Timestamp:yyyyMMddHHmmss}_handlerexception.json", new[] { jsonText });
    }

    public void Handle(ApplicationExceptionOccurred message)
    {
        var jsonText = JsonSerializer.Serialize(message);
        _logFileService.AppendToFile($"{message.MessageCreated:yyyyMMddHHmmss}_appexception.json", new[] { jsonText });
    }

    private string GetLogFileName(string fileType)
    {
        return $"{_activeLogStart:yyyyMMddHHmmss}_{fileType}.json";
    }
}
