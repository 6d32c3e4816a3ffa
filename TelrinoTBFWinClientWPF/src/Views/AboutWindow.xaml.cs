using System.Windows;
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; this class adds no behaviour.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
