using System.Windows;
using System.Windows.Controls;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class NewTransferWindow : Window
    {
        public NewTransferWindow()
        {
            InitializeComponent();
        }

        private NewTransferViewModel ViewModel
        {
            get { return DataContext as NewTransferViewModel; }
        }

        /// <summary>
        /// Puts the account's default password in both boxes and the view model's blackout dates
        /// on the calendar, neither of which can be bound.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            PasswordField.Password = ConfirmPasswordField.Password = ViewModel.DefaultPassword ?? string.Empty;
            // An empty default raises no PasswordChanged, so the view model is given the boxes here.
            PasswordField_PasswordChanged(this, e);
            foreach (var range in ViewModel.BlackoutDates)
            {
                ExpirationPicker.BlackoutDates.Add(range);
            }
        }

        private void PasswordField_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.Password = PasswordField.SecurePassword;
                ViewModel.ConfirmPassword = ConfirmPasswordField.SecurePassword;
            }
        }

        /// <summary>
        /// SelectedItems cannot be bound, so the view model's SelectedFiles follows it here.
        /// </summary>
        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (IncompleteTransferFile file in e.RemovedItems)
            {
                ViewModel.SelectedFiles.Remove(file);
            }
            foreach (IncompleteTransferFile file in e.AddedItems)
            {
                ViewModel.SelectedFiles.Add(file);
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                ViewModel.AddFiles((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }
    }
}
