// Stand-in for the Notifications.Wpf.Core library (no registry serves it): shows a notification as
// a small topmost window in a corner of the screen's work area that closes by itself.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Notifications.Wpf.Core.Controls;

namespace Notifications.Wpf.Core;

public class NotificationManager(NotificationPosition position)
{
    const double Width = 300, Margin = 10;
    static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(4);

    /// <summary>
    /// Shows the content and completes when it has closed again; call it on the UI thread.
    /// </summary>
    public async Task ShowAsync(NotificationContent content)
    {
        var text = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(Margin), TextWrapping = TextWrapping.Wrap };
        text.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(content.Title)));
        text.Inlines.Add(new System.Windows.Documents.LineBreak());
        text.Inlines.Add(content.Message);

        Rect area = SystemParameters.WorkArea;
        var window = new Window
        {
            Content = text,
            Width = Width,
            SizeToContent = SizeToContent.Height,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            Background = content.Type == NotificationType.Success ? Brushes.SeaGreen : Brushes.SteelBlue,
            Top = area.Top + Margin,
            Left = position == NotificationPosition.TopRight ? area.Right - Width - Margin : area.Left + Margin,
        };
        window.Show();
        await Task.Delay(ShowTime);
        window.Close();
    }
}

public class NotificationContent
{
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public NotificationType Type { get; set; }
}

public enum NotificationType
{
    Success,
}
