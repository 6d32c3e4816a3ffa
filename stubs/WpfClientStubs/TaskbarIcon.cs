// Stand-in for the Hardcodet.Wpf.TaskbarNotification package (stubs/), which is not served: the
// tray icon is H.NotifyIcon's, and a balloon tip is shown as its notification.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, symbol == BalloonIcon.Error ? NotificationIcon.Error : NotificationIcon.Info);
        }
    }
}
