using System.Collections.Concurrent;
using System.Reactive.Subjects;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;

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

    [Fact]
    public async Task HandlersRegisteredWhileMessagesArePublishedLeavePublishingIntact()
    {
        var bus = new MessageBus();
        var received = 0;
        bus.RegisterHandler<ApplicationInitialized>(_ => Interlocked.Increment(ref received), "Counter");
        // A screen registers and unregisters its handlers while the engine publishes.
        var publishing = Task.Run(() => { for (var i = 0; i < 20000; i++) bus.Publish(new ApplicationInitialized()); });
        while (!publishing.IsCompleted)
        {
            bus.RegisterHandler<ApplicationInitialized>(_ => { }, "Screen");
            bus.UnregisterHandler<ApplicationInitialized>("Screen");
        }
        await publishing;

        for (var i = 0; i < 100 && received < 20000; i++) await Task.Delay(50);
        Assert.Equal(20000, received);
    }

    [Fact]
    public async Task AFailingExceptionHandlerIsNotReportedToItself()
    {
        var bus = new MessageBus();
        var reported = new ConcurrentQueue<HandlerExceptionOccurred>();
        bus.RegisterHandler<ApplicationInitialized>(_ => throw new InvalidOperationException("handler"), "Failing");
        bus.RegisterHandler<HandlerExceptionOccurred>(e => { reported.Enqueue(e); throw new InvalidOperationException("exception handler"); }, "FailingOnExceptions");

        bus.Publish(new ApplicationInitialized());
        await Task.Delay(500);

        Assert.Single(reported);
    }

    [Fact]
    public void AFailedSubscriptionLeavesOtherSubscriptionsRunning()
    {
        var bus = new MessageBus();
        var failing = new Subject<ApplicationInitialized>();
        var other = new Subject<ApplicationInitialized>();
        var received = 0;
        failing.SubscribeWithErrorHandler(_ => throw new InvalidOperationException(), bus);
        other.SubscribeWithErrorHandler(_ => received++, bus);

        failing.OnNext(new ApplicationInitialized());
        other.OnNext(new ApplicationInitialized());

        Assert.Equal(1, received);
    }
}
