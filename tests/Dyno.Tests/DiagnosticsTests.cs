using Dyno.Core.Eventing.Events;

namespace Dyno.Tests;

public class DiagnosticsTests
{
    [Fact]
    public async Task MessageLoggingSettingWritesEveryPublishedMessageToTheMessageLog()
    {
        using var on = new EngineHost(s => s.EnableDiagnosticsMessageLogging = true);
        using var off = new EngineHost(s => s.EnableDiagnosticsMessageLogging = false);
        foreach (var host in new[] { on, off })
        {
            host.Bus.Publish(new RemoteControlCommandReceived { TestButtonClicked = true });
            host.Bus.Publish(new ApplicationInitialized());
        }

        string[] MessageLogs(EngineHost host) => Directory.GetFiles(host.Paths.LogFilesFolderPath, "*_messagelog.json");
        string[] LoggedLines() => MessageLogs(on).SelectMany(File.ReadAllLines).ToArray();
        var until = DateTime.Now.AddSeconds(15);
        while (LoggedLines().Length < 2 && DateTime.Now < until) await Task.Delay(100);

        var lines = File.ReadAllLines(Assert.Single(MessageLogs(on)));
        Assert.Single(lines, l => l.Contains(" RemoteControlCommandReceived: "));
        Assert.Single(lines, l => l.Contains(" ApplicationInitialized: "));
        Assert.Empty(MessageLogs(off));
    }
}
