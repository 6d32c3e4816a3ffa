/*
 * Lets the Enter key in the email field add a recipient by running the view model's add command,
 * as a button press would.
 */
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF.Views
{
    /// <summary>
    /// Interaction logic for AddRecipientsWindow.xaml
    /// </summary>
    public partial class AddRecipientsWindow : Window
    {
        public AddRecipientsWindow()
        {
            InitializeComponent();
        }

        private void EmailField_KeyUp(object sender, KeyEventArgs e)
        {
            // If the DataContext is not an AddRecipientViewModel, key presses do nothing.
            var viewModel = DataContext as AddRecipientViewModel;

            if (viewModel != null)
            {
                if (e.Key == Key.Return)
                {
                    // The command runs with a null parameter, and CanExecute is not checked first.
                    viewModel.AddRecipientCommand.Execute(null);
                }
            }
        }
    }
}
