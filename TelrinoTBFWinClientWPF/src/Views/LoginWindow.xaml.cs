/*
 * Login window code-behind. When it closes while closing to the tray is off and the profile holds
 * no credentials, it shuts down the whole application; otherwise only the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Telrino.TBF.WinClientWPF.Properties;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!Settings.Default.CloseToTray && Profile.Instance.Credentials == null)
                App.Current.Shutdown();
        }
    }
}
