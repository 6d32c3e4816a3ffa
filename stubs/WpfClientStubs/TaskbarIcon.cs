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
        /// <summary>
        /// The icon goes into the notification area as soon as the control is set up, window shown
        /// or not, as the client expects; H.NotifyIcon alone waits until it is loaded.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            ForceCreate(false);
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, symbol == BalloonIcon.Error ? NotificationIcon.Error : NotificationIcon.Info);
        }
    }
}
