// Stand-in for the Notifications.Wpf.Core library (no registry serves it): where a
// NotificationManager places its notifications.
namespace Notifications.Wpf.Core.Controls;

public enum NotificationPosition
{
    TopRight,
}
