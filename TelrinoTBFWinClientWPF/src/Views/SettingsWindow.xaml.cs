/*
 * Code-behind for the settings window; only loads its XAML.
 */
using System.Windows;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
