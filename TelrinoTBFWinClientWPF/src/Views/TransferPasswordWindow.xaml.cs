using System.Windows;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class TransferPasswordWindow : Window
    {
        public TransferPasswordWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A password box cannot be bound, so its secure password is handed to the view model.
        /// </summary>
        private void PasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as TransferPasswordViewModel;
            if (viewModel != null)
            {
                viewModel.TransferPassword = PasswordField.SecurePassword;
            }
        }
    }
}
