/*
 * Window code-behind that only loads its markup; all content and behaviour come from the XAML and
 * bindings.
 */
using System.Windows;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF.Views
{
    /// <summary>
    /// Interaction logic for ApplicationUpdateWindow.xaml
    /// </summary>
    public partial class ApplicationUpdateWindow : Window
    {
        public ApplicationUpdateWindow()
        {
            InitializeComponent();
        }
    }
}
