/*
 * Runs the login screen's view model: it validates the typed email and password, then signs in on
 * a background delegate so the window stays responsive. doLogin does the work, and loginEnded
 * catches anything it throws. After a successful sign-in, doLogin checks for a newer client
 * version and loads the profile's plan, user, storage, locations, configuration and recipients. It
 * then asks the UI dispatcher to switch to the main window. Stored settings hold the remembered
 * email, the encrypted password and the tray options, which decide both auto-login and whether
 * closing this window ends the app.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Views;
using System.Windows;
using System.Security;
using Telrino.TBF.ApiClient;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Reflection;
using Telrino.TBF.ApiClient.Utilities;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// Holds the login form's bound state and commands, and drives the switch from the login window
    /// to the main window once sign-in succeeds.
    /// </summary>
    public class LoginViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Each command field starts null and is filled on the first read of its property, so every
        /// binding shares the same command instance.
        /// </summary>
        private ICommand _loginCommand;
        private ICommand _navigateSignUpPageCommand;
        private ICommand _navigateForgotPasswordPageCommand;

        /// <summary>
        /// Raised by Show; whoever subscribes (typically the view) is expected to bring the login
        /// window forward.
        /// </summary>
        public event Action RequestShow;

        /// <summary>
        /// Reads the login window from the MainViewModel singleton, so that window must already
        /// exist when this view model is created.
        /// </summary>
        public LoginViewModel()
            : base()
        {
            var loginWindow = MainViewModel.Instance.LoginWindow;
            // Closing the login window shuts the whole app down only when no login is in progress
            // and neither the notification-area icon nor close-to-tray is enabled. Otherwise the
            // process keeps running, for example to reach the main window or stay in the tray.
            loginWindow.Closing += (sender, e) => {
                if (!_loggingIn && !Properties.Settings.Default.EnableNotificationAreaIcon
                    && !Properties.Settings.Default.CloseToTray)
                {
                    App.Current.Shutdown();
                }
            };

            // Seeds the form from stored settings, and RememberMe decides the auto-login below.
            Email = Properties.Settings.Default.Email;
            RememberMe = Properties.Settings.Default.RememberMe;

            // if there is a remembered email/password, log in using them
            if (_rememberMe) {
                // Mirrors login(): it marks the form busy before starting, so canLogin already
                // reports false while the remembered credentials are being checked.
                LoggingIn = true;
                Message = "Authenticating";
                var securePassword = SecureUtil.DecryptString(Properties.Settings.Default.Password);
                var loginDelegate = new LoginDelegate(doLogin);
                // BeginInvoke runs doLogin off the UI thread and passes the delegate itself as the
                // async state, which is how loginEnded finds the delegate to call EndInvoke on.
                loginDelegate.BeginInvoke(_email, securePassword, loginEnded, loginDelegate);
            }
        }

        #region Events

        /// <summary>
        /// Matches doLogin's signature so it can be started with BeginInvoke.
        /// </summary>
        private delegate void LoginDelegate(string email, SecureString password);
        
        /// <summary>
        /// Matches displayNewVersion so doLogin can marshal the prompt onto the UI dispatcher.
        /// </summary>
        private delegate void NewVersionDelegate(bool mandatory, Version version, string upgradeUrl);

        #endregion
        #region properties:

        private string _email;
        public string Email
        {
            get { return _email; }
            set 
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        private SecureString _password;
        /// <summary>
        /// Set from the view; no change notification is raised, and login() treats a null value as
        /// an empty password.
        /// </summary>
        public SecureString Password
        {
            get { return _password; }
            set
            {
                _password = value;
            }
        }

        private bool _rememberMe;
        public bool RememberMe
        {
            get
            {
                return _rememberMe;
            }
            set
            {
                _rememberMe = value;
                OnPropertyChanged("RememberMe");
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        private bool _loggingIn;
        /// <summary>
        /// True from the moment a login starts until it fails; canLogin reads it to disable the
        /// login command meanwhile.
        /// </summary>
        public bool LoggingIn
        {
            get { return _loggingIn; }
            set
            {
                _loggingIn = value;
                OnPropertyChanged("LoggingIn");
            }
        }

        #endregion
        #region commands:
        public ICommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                {
                    _loginCommand = new RelayCommand(() => this.login(), () => this.canLogin());
                }

                return _loginCommand;
            }
        }

        public ICommand NavigateSignUpPageCommand
        {
            get
            {
                if (_navigateSignUpPageCommand == null)
                {
                    _navigateSignUpPageCommand = new RelayCommand(() => this.navigateSignUpPage(), () => this.canNavigateSignUpPage());
                }

                return _navigateSignUpPageCommand;
            }
        }

        public ICommand NavigateForgotPasswordPageCommand
        {
            get
            {
                if (_navigateForgotPasswordPageCommand == null)
                {
                    _navigateForgotPasswordPageCommand = new RelayCommand(() => this.navigateForgotPasswordPage(), () => this.canNavigateForgotPasswordPage());
                }

                return _navigateForgotPasswordPageCommand;
            }
        }

        #endregion 

        private void login()
        {
            // A null password is replaced by an empty one, so the length check below reports it as
            // missing instead of failing.
            var password = _password ?? new SecureString();
            // Checks are done in order and stop at the first problem. The email is checked first,
            // so when both fields are blank only the email message appears.
            if (_email == string.Empty)
            {
                Message = "Please enter your email address.";
                return;
            }
            if (password.Length == 0)
            {
                Message = "Please enter your password.";
                return;
            }

            // Clears any previous error before the background attempt starts.
            Message = "";
            LoggingIn = true;
            var loginDelegate = new LoginDelegate(doLogin);
            loginDelegate.BeginInvoke(_email, password, loginEnded, loginDelegate);
        }


        #region login methods:

        /// <summary>
        /// Ends the background login; an exception thrown inside it is shown and the login command
        /// enabled again.
        /// </summary>
        private void loginEnded(IAsyncResult result)
        {
            try
            {
                ((LoginDelegate)result.AsyncState).EndInvoke(result);
            }
            catch (Exception)
            {
                // Shows the error and sets LoggingIn back to false through displayErrorMessage.
                // This is what re-enables the login button after an unexpected failure.
                displayErrorMessage("An error was encountered while logging in. Please try again.");
            }
        }

        /// <summary>
        /// Blocks on a Yes/No box and, on Yes, opens the upgrade page in the default browser. A
        /// mandatory prompt uses the warning icon and its own text. Otherwise the text includes the
        /// version number when one is given.
        /// </summary>
        private void displayNewVersion(bool mandatory, Version version = null, string upgradeUrl = null)
        {
            string message = string.Empty;
            if (mandatory)
            {
                message = "This version of the TransferBigFiles Desktop Client is no longer supported. You must download the latest version of the client to continue. Would you like to open your browser to download it now?";
            }
            else if (version != null) 
            {
                message = "A new version (" + version.ToString() + ") of the TransferBigFiles Desktop Client is available. Would you like to open your browser to download it now?";
            }
            else 
            {
                message = "A new version of the TransferBigFiles Desktop Client is available. Would you like to open your browser to download it now?";
            }
            
            if (MessageBox.Show(message, "New Version Available", MessageBoxButton.YesNo, mandatory ? MessageBoxImage.Warning : MessageBoxImage.None, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // A null or empty upgrade URL falls back to the WebUrl setting.
                if (upgradeUrl == null || upgradeUrl == string.Empty) upgradeUrl = Properties.Settings.Default.WebUrl;
                string url = upgradeUrl;
                var requestUri = new Uri(url, UriKind.Absolute);
                // Only http, https and ftp addresses are passed to Process.Start. Any other scheme
                // is quietly ignored.
                if (requestUri.Scheme == Uri.UriSchemeHttp || requestUri.Scheme == Uri.UriSchemeHttps || requestUri.Scheme == Uri.UriSchemeFtp)
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. Message and LoggingIn are set here again so the auto-login path
        /// and the manual path look the same. Credentials are saved only after Profile.Login
        /// succeeds.
        /// </summary>
        private void doLogin(string email, SecureString password)
        {
            var profile = Profile.Instance;
            LoggingIn = true;
            Message = "Authenticating";
            if (profile.Login(email, password))
            {
                saveLogin(email, password);
                var api = ApiClientFactory.GetApiWrapper();

                // A null response skips the version check entirely and the login continues.
                var versionResponse = api.GetCurrentVersionNumber();
                if (versionResponse != null)
                {
                    try
                    {
                        var newVersionNumber = new Version(versionResponse.VersionNumber);
                        var currentVersionNumber = Assembly.GetExecutingAssembly().GetName().Version;
                        //client has updates, version 2 is > version 1
                        if (currentVersionNumber.CompareTo(newVersionNumber) < 0)
                        {
                            // Invoke (not BeginInvoke) waits until the user has answered the
                            // dialog, so synchronization only continues after that.
                            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NewVersionDelegate(displayNewVersion), false, newVersionNumber, versionResponse.UpgradeUrl);
                        }
                    }
                    catch (Exception) { }
                }

                Message = "Synchronizing transfers";

                profile.GetCurrentPlan();
                profile.GetUserInfo();
                profile.GetStorageSpace();
                // If the locations call returns no response, the profile keeps whatever locations
                // it already had.
                profile.Locations = api.GetLocations().Response ?? profile.Locations;
                
                // Falls back to location id 1 when the list is empty; otherwise the first location
                // is preferred.
                profile.PreferredLocation = (profile.Locations.Count > 0) ? profile.Locations[0].LocationId : 1;
                profile.Data = UserConfiguration.Load();
                profile.Data.Synchronize();

                profile.Recipients = api.GetAllRecipients().Response;

                // LoggedIn is set before the UI work is queued. BeginInvoke does not wait, so the
                // Message reset below can run before the main window appears.
                MainViewModel.Instance.LoggedIn = true;
                // The window switch and the download list must touch WPF objects, so they run on
                // the dispatcher thread.
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                {
                    redirectForm();
                    MainViewModel.Instance.DownloadClient.LoadDownloads();
                    MainViewModel.Instance.DownloadsListViewModel.Populate();
                });

                Message = "";
            }
            else
            {
                // Maps the profile's error code to the text shown under the form; any code not
                // listed gets the generic retry message.
                switch (profile.ErrorCode)
                {
                    case TbfStatusCode.AccountSuspended:
                        Message = "The account has been suspended.";
                        break;
                    case TbfStatusCode.AccountCancelled:
                        Message = "This account has been canceled.";
                        break;
                    case TbfStatusCode.EmailPasswordInvalid:
                        Message = "Login credentials are invalid.";
                        break;
                    case TbfStatusCode.ApiKeyInvalid:
                        // An invalid API key is treated as an unsupported client. The mandatory
                        // update prompt is shown first and waited on, and only then is the message
                        // set.
                        App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NewVersionDelegate(displayNewVersion), true, null, null);
                        Message = "This version is no longer supported. Please download the latest version of the client from http://www.sharehub.example/tools.";
                        break;
                    case TbfStatusCode.ApiTokenInvalid:
                        Message = "An error was encountered while logging in. Please try again.";
                        break;
                    case TbfStatusCode.UserInactive:
                        Message = "The user is not active.";
                        break;
                    case TbfStatusCode.AccountPlanInactive:
                        Message = "The account plan is inactive.";
                        break;
                    case TbfStatusCode.AccountPlanDelinquent:
                        Message = "The account plan is delinquent.";
                        break;
                    case TbfStatusCode.UserNotConfirmed:
                        Message = "This user has not yet been confirmed.";
                        break;
                    case TbfStatusCode.UserSuspended:
                        Message = "This user has been suspended.";
                        break;
                    case TbfStatusCode.UserNoPassword:
                        Message = "This account does not have a client password set. Please login to sharehub.example and setup a password for use with the clients.";
                        break;
                    default:
                        Message = "An error was encountered while logging in. Please try again.";
                        break;
                }

                // Only the failure path clears LoggingIn here. On success the form stays busy
                // until redirectForm closes it.
                LoggingIn = false;
                MainViewModel.Instance.LoggedIn = false;
            }
        }

        private bool canLogin()
        {
            return !_loggingIn;
        }

        private void navigateSignUpPage()
        {
            LoginWindow main = MainViewModel.Instance.LoginWindow;
            string url = main.login.SignupLink.NavigateUri.ToString();
            var requestUri = new Uri(url, UriKind.Absolute);
            // Same scheme filter as displayNewVersion: only web or ftp links from the view's
            // hyperlink are opened.
            if (requestUri.Scheme == Uri.UriSchemeHttp || requestUri.Scheme == Uri.UriSchemeHttps || requestUri.Scheme == Uri.UriSchemeFtp)
            {
                Process.Start(new ProcessStartInfo(url));
            }
        }

        private bool canNavigateSignUpPage()
        {
            return true;
        }

        private void navigateForgotPasswordPage()
        {
            LoginWindow main = MainViewModel.Instance.LoginWindow;
            string url = main.login.ForgotPasswordLink.NavigateUri.ToString();
            var requestUri = new Uri(url, UriKind.Absolute);
            if (requestUri.Scheme == Uri.UriSchemeHttp || requestUri.Scheme == Uri.UriSchemeHttps || requestUri.Scheme == Uri.UriSchemeFtp)
            {
                Process.Start(new ProcessStartInfo(url));
            }
        }

        private bool canNavigateForgotPasswordPage()
        {
            return true;
        }

        /// <summary>
        /// Called only after a successful login. The email and the encrypted password are saved
        /// only when RememberMe is on; the flag is saved every time.
        /// </summary>
        private void saveLogin(string email, SecureString password)
        {
            if (_rememberMe)
            {
                Properties.Settings.Default.Email = email;
                Properties.Settings.Default.Password = SecureUtil.EncryptString(password);
            }
            else
            {
                Properties.Settings.Default.Email = "";
                Properties.Settings.Default.Password = "";
            }
            Properties.Settings.Default.RememberMe = _rememberMe;
            Properties.Settings.Default.Save();
        }

        private void displayErrorMessage(string error)
        {
            Message = error;
            LoggingIn = false;
        }

        private void redirectForm()
        {
            // Assumes the application's MainWindow is the MainWindow view type; Init prepares it
            // before it may be shown.
            MainWindow newForm = (Telrino.TBF.WinClientWPF.Views.MainWindow)App.Current.MainWindow;
            newForm.Init();

            // The main window stays hidden only when all three tray options are on:
            // MainViewModel's tray setting, hide-in-tray and the notification-area icon. In every
            // other case it is shown, activated and restored to maximized if that was the saved
            // state.
            if (!MainViewModel.Instance.UseTraySetting || !Properties.Settings.Default.ApplicationHideInTray
                || !Properties.Settings.Default.EnableNotificationAreaIcon)
            {
                newForm.Show();
                newForm.ShowInTaskbar = true;
                newForm.Activate();
                MainViewModel.Instance.MainWindowIsShown = true;
                if (Properties.Settings.Default.WindowState == WindowState.Maximized)
                {
                    newForm.WindowState = WindowState.Maximized;
                }

                // Once the window has been shown, the hide-in-tray setting is cleared and saved.
                Properties.Settings.Default.ApplicationHideInTray = false;
                Properties.Settings.Default.Save();
            }
            
            // MainViewModel is initialised whether or not the window was shown. This view model's
            // Close call comes last, after the main window is ready.
            MainViewModel.Instance.Init();

            Close();
        }


        #endregion

        /// <summary>
        /// Raises RequestShow only when at least one handler is attached; with none, nothing
        /// happens.
        /// </summary>
        public void Show()
        {
            if (RequestShow != null)
            {
                RequestShow();
            }
        }
    }
}
