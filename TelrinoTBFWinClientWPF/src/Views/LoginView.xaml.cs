using System.Windows;
using System.Windows.Controls;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A password box cannot be bound, so its secure password is handed to the view model.
        /// </summary>
        private void PasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LoginViewModel;
            if (viewModel != null)
            {
                viewModel.Password = PasswordField.SecurePassword;
            }
        }
    }
}
