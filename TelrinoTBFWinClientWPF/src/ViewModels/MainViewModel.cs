/*
 * Singleton view model that ties together the main window, login window, transfer lists, tray
 * behaviour, the per-user startup registry entry and taskbar progress. The constructor reads the
 * Run registry key to set WillStartup. Init then loads the queued, sent and received lists, builds
 * the taskbar timer and jump list, resumes queued transfers and opens a new transfer window for
 * any files held in Profile. Commands are built lazily on first get, and several are enabled only
 * by LoggedIn, which comes from the profile's API token. Showing and hiding the main window is
 * delegated to whoever subscribes to RequestShow and RequestHide.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using Telrino.TBF.ApiClient;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Views;
using Hardcodet.Wpf.TaskbarNotification;

namespace Telrino.TBF.WinClientWPF.ViewModels {
	public class MainViewModel : WorkspaceViewModel {
		const int MAX_NEW_TRANSFER_TABS = 10;
		/// <summary>
		/// Volatile so the double-checked lock in Instance never hands out a reference to a partly
		/// constructed object.
		/// </summary>
		private static volatile MainViewModel _instance;
		/// <summary>
		/// Numbers the default titles of new transfer windows. It starts at 1 and only increases
		/// when a window is given a default title.
		/// </summary>
		private int _tabCounter;
		static object _syncRoot = new Object();
		private DownloadListWindow _downloadsListWindow;
		private DownloadListViewModel _downloadsListViewModel;
		private SentTransferListViewModel _sentTransferListViewModel;
		private ReceivedTransferListViewModel _receivedTransferListViewModel;
		private QueuedTransferListViewModel _queuedTransferListViewModel;

		private bool _willStartup;
		private bool _loggedIn;
		private TaskbarItemProgressState _progressState;
		private long _activeBytesTransferred;
		private long _activeBytesTotal;
		/// <summary>
		/// Created in Init with a 75 ms interval, but Init does not start it. The tick handler
		/// stops it once no transfer is active.
		/// </summary>
		public DispatcherTimer TaskbarTimer { get; set; }

		public static MainViewModel Instance
		{
			get {
				// The outer check skips the lock on every call after the first. The inner check
				// stops two threads that both saw null from each building an instance.
				if (_instance == null) {
					lock (_syncRoot) {
						if (_instance == null)
							_instance = new MainViewModel();
					}
				}

				return _instance;
			}
		}

		#region Binding Class methods

		/// <summary>
		/// Clearing the singleton makes the next Instance access build a fresh view model, and that
		/// constructor reads the registry again.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			lock (_syncRoot) {
				_instance = null;
			}
		}

		#endregion Binding Class methods

		/// <summary>
		/// When true, the login window stays hidden while the app is set to hide in the tray and
		/// the notification area icon is enabled.
		/// </summary>
		public bool UseTraySetting { get; set; }

		/// <summary>
		/// Raised by showMainWindow. If nothing subscribes, the window is not shown and
		/// MainWindowIsShown is not notified.
		/// </summary>
		public event Action RequestShow;

		public event Action RequestHide;

		/// <summary>
		/// This and the three list view models below are created on first access. The check is not
		/// locked, so the first access should come from one thread.
		/// </summary>
		public DownloadListViewModel DownloadsListViewModel
		{
			get
			{
				if (_downloadsListViewModel == null)
				{
					_downloadsListViewModel = new DownloadListViewModel();
				}
				return _downloadsListViewModel;
			}
		}

		public SentTransferListViewModel SentTransferListViewModel
		{
			get
			{
				if (_sentTransferListViewModel == null)
				{
					_sentTransferListViewModel = new SentTransferListViewModel();
				}
				return _sentTransferListViewModel;
			}
		}

		public ReceivedTransferListViewModel ReceivedTransferListViewModel {
			get {
				if (_receivedTransferListViewModel == null) {
					_receivedTransferListViewModel = new ReceivedTransferListViewModel();
				}
				return _receivedTransferListViewModel;
			}
		}

		public QueuedTransferListViewModel QueuedTransferListViewModel {
			get {
				if (_queuedTransferListViewModel == null) {
					_queuedTransferListViewModel = new QueuedTransferListViewModel();
				}

				return _queuedTransferListViewModel;
			}
		}

		private MainViewModel() {
			_tabCounter = 1;
			WillStartup = false;
			try {
				// Opened with write access. Any exception here, including a denied open, is
				// swallowed and leaves WillStartup false.
				var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

				if (regKey != null) {
					var regString = (string)regKey.GetValue(Properties.Settings.Default.RegistryKeyName);

					var uri = new Uri(System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase);
					var path = uri.LocalPath;

					// A case-insensitive substring match, so a stored value such as "C:\App\x.exe"
					// /startup, written with its quotes by toggleStartup, still counts as enabled.
					WillStartup = regString != null && regString.IndexOf(path, StringComparison.OrdinalIgnoreCase) != -1;
					regKey.Close();
				}
			}
			catch (Exception) {
			}
			// Runs after the try block, so the download client exists even when the registry read
			// fails.
			DownloadClient = new DownloadClient();
		}

		public void Init() {
			MainWindowIsShown = true;
			// The queued list is loaded here and resumed further down, after the jump list is
			// applied.
			QueuedTransferListViewModel.LoadTransfers();
			SentTransferListViewModel.LoadTransfers();
			ReceivedTransferListViewModel.LoadTransfers();
			ProgressState = TaskbarItemProgressState.None;
			// Bound to the application dispatcher, so ticks run on the UI thread that raises the
			// bound property notifications.
			TaskbarTimer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
			TaskbarTimer.Tick += TaskbarTimer_Tick;
			TaskbarTimer.Interval = TimeSpan.FromMilliseconds(75);

			// Adds a "New Transfer" task that launches the same executable with /newtransfer.
			JumpList jumpList = new JumpList();

			JumpList.SetJumpList(Application.Current, jumpList);

			JumpTask newTransferJumpItem = new JumpTask();

			newTransferJumpItem.IconResourcePath = System.Reflection.Assembly.GetEntryAssembly().Location;
			newTransferJumpItem.Title = "New Transfer";
			newTransferJumpItem.ApplicationPath = System.Reflection.Assembly.GetEntryAssembly().Location;
			newTransferJumpItem.Arguments = "/newtransfer";
			jumpList.JumpItems.Add(newTransferJumpItem);
			jumpList.Apply();
			QueuedTransferListViewModel.ResumeTransfers();
			QueuedTransferListViewModel.Init();
			// The paths are copied to an array before Clear, so they open only once and later Init
			// calls do not reopen them.
			if (Profile.Instance.FilePaths.Count > 0) {
				HandleFiles(Profile.Instance.FilePaths.ToArray());
				Profile.Instance.FilePaths.Clear();
			}
		}

		/// <summary>
		/// All files go into one new transfer window. The result is always true.
		/// </summary>
		public bool HandleFiles(string[] files)
		{
			var newTransfer = this.InitNewTransfer();

			newTransfer.AddFiles(files);

			return true;
		}

		public bool WillStartup
		{
			get { return _willStartup; }
			set {
				_willStartup = value;
				OnPropertyChanged("WillStartup");
			}
		}

		public LoginWindow LoginWindow { get; set; }

		public DownloadClient DownloadClient { get; set; }

		public bool LoggedIn
		{
			// The getter ignores _loggedIn. Setting LoggedIn, even to false, only raises change
			// notifications for the dependent visibility properties and does not log anyone out.
			get { return Profile.Instance.Credentials != null && Profile.Instance.Credentials.ApiToken != Guid.Empty; }
			set {
				_loggedIn = value;
				OnPropertyChanged("LoggedIn");
				OnPropertyChanged("ShowVisibility");
				OnPropertyChanged("LoginVisibility");
				OnPropertyChanged("LogoutVisibility");
			}
		}

		public bool MainWindowIsShown
		{
			get
			{
				// Reads the live visibility of the main window. The setter ignores its value and
				// only raises notifications, so it must be assigned after the window has actually
				// changed state.
				var mainWindow = (MainWindow)Application.Current.MainWindow;
				return mainWindow.IsVisible;
			}
			set
			{
				OnPropertyChanged("MainWindowIsShown");
				OnPropertyChanged("ShowVisibility");
			}
		}

		public TaskbarItemProgressState ProgressState
		{
			get { return _progressState; }
			set {
				_progressState = value;
				OnPropertyChanged("ProgressState");
			}
		}

		public long ActiveBytesTransferred {
			get { return _activeBytesTransferred; }
			set {
				_activeBytesTransferred = value;
				OnPropertyChanged("ActiveBytesTransferred");
				OnPropertyChanged("ProgressValue");
			}
		}

		public long ActiveBytesTotal
		{
			get {
				return _activeBytesTotal;
			}
			set {
				_activeBytesTotal = value;
				OnPropertyChanged("ActiveBytesTotal");
				OnPropertyChanged("ProgressValue");
			}
		}

		public double ProgressValue
		{
			get
			{
				// Without this guard, 0 over 0 in double arithmetic gives NaN. Otherwise the
				// result is a fraction, e.g. 250 of 1000 bytes gives 0.25.
				if (_activeBytesTotal == 0)
				{
					return 0;
				}
				return (double)_activeBytesTransferred / (double)_activeBytesTotal;
			}
		}

	
		public Visibility LoginVisibility
		{
			get
			{
				if (!LoggedIn)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		public Visibility LogoutVisibility
		{
			get
			{
				if (LoggedIn)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		private ICommand _loginCommand;

		public ICommand LoginCommand
		{
			get
			{
				if (_loginCommand == null) {
					// Enabled only while logged out.
					_loginCommand = new RelayCommand(() => login(), () => (!LoggedIn));
				}
				return _loginCommand;
			}
		}

		private ICommand _refreshCommand;

		public ICommand RefreshCommand
		{
			get
			{
				if (_refreshCommand == null)
				{
					// Both list refreshes run on the calling thread. The storage and location
					// fetch runs on a background task.
					_refreshCommand = new RelayCommand(() => {
						ReceivedTransferListViewModel.RefreshTransferListCommand.Execute(null);
						SentTransferListViewModel.RefreshTransferListCommand.Execute(null);

						Task.Factory.StartNew(() => {
							Profile.Instance.GetStorageSpace();
							var apiWrapper = ApiClientFactory.GetApiWrapper();
							// If the API returns no locations, the previous list is kept.
							Profile.Instance.Locations = apiWrapper.GetLocations().Response ?? Profile.Instance.Locations;
						});

					}, () => LoggedIn);
				}
				return _refreshCommand;
			}
		}

		private ICommand _showCommand;

		public ICommand ShowCommand
		{
			get
			{
				if (_showCommand == null)
				{
					_showCommand = new RelayCommand(() => showMainWindow(), () => LoggedIn);
				}
				return _showCommand;
			}
		}

		private ICommand _hideCommand;

		public ICommand HideCommand
		{
			get
			{
				if (_hideCommand == null)
				{
					// Available only while the notification area icon is enabled, since that icon
					// is where the window is restored from.
					_hideCommand = new RelayCommand(() => hideInTray(), () => Properties.Settings.Default.EnableNotificationAreaIcon);
				}
				return _hideCommand;
			}
		}

		private ICommand _doubleClickCommand;

		public ICommand DoubleClickCommand
		{
			get
			{
				if (_doubleClickCommand == null)
				{
					// Always enabled. It opens the main window when logged in, or the login form
					// otherwise.
					_doubleClickCommand = new RelayCommand(() => showOrLogin(), () => true);
				}
				return _doubleClickCommand;
			}
		}

		private ICommand _checkForUpdatesCommand;

		public ICommand CheckForUpdatesCommand
		{
			get
			{
				if (_checkForUpdatesCommand == null)
				{
					_checkForUpdatesCommand = new RelayCommand(() => checkForUpdates(), () => true);
				}
				return _checkForUpdatesCommand;
			}
		}

		private ICommand _toggleStartupCommand;

		public ICommand ToggleStartupCommand
		{
			get
			{
				if (_toggleStartupCommand == null)
				{
					_toggleStartupCommand = new RelayCommand(() => toggleStartup(), () => LoggedIn);
				}
				return _toggleStartupCommand;
			}
		}

		private ICommand _newTransferCommand;

		public ICommand NewTransferCommand
		{
			get
			{
				if (_newTransferCommand == null)
				{
					_newTransferCommand = new RelayCommand(() => InitNewTransfer(), () => true);
				}
				return _newTransferCommand;
			}
		}

		public NewTransferViewModel InitNewTransfer()
		{
			var mainWindow = (MainWindow)Application.Current.MainWindow;
			var newTransfer = new NewTransferWindow();
			var newTransferViewModel = new NewTransferViewModel(newTransfer);

			newTransfer.DataContext = newTransferViewModel;
			newTransfer.Owner = mainWindow;

			// A default title is given only when the view model leaves Title empty. The first two
			// untitled windows become "New Transfer 1" and "New Transfer 2".
			if (newTransferViewModel.Title == string.Empty) {
				newTransferViewModel.Title = "New Transfer " + _tabCounter;
				_tabCounter++;
			}
			newTransfer.Show();

			return newTransferViewModel;
		}

		private ICommand _logoutCommand;

		public ICommand LogoutCommand
		{
			get
			{
				if (_logoutCommand == null)
				{
					_logoutCommand = new RelayCommand(() => logout(), () => LoggedIn);
				}
				return _logoutCommand;
			}
		}

		private ICommand _quitCommand;

		public ICommand QuitCommand
		{
			get
			{
				if (_quitCommand == null)
				{
					_quitCommand = new RelayCommand(() => quit(), () => true);
				}
				return _quitCommand;
			}
		}

		private void quit()
		{
			// Saving first persists settings that were changed without a save, such as the
			// ApplicationHideInTray flag set by hideInTray.
			Properties.Settings.Default.Save();
			Application.Current.Shutdown();
		}

		private ICommand _aboutCommand;

		public ICommand AboutCommand
		{
			get
			{
				if (_aboutCommand == null)
				{
					_aboutCommand = new RelayCommand(() => showAbout(), () => true);
				}
				return _aboutCommand;
			}
		}

		private ICommand _openSettingsCommand;

		public ICommand OpenSettingsCommand
		{
			get
			{
				if (_openSettingsCommand == null)
				{
					_openSettingsCommand = new RelayCommand(() => showSettings(), () => true);
				}
				return _openSettingsCommand;
			}
		}

		private ICommand _openDownloadsListCommand;

		public ICommand OpenDownloadsListCommand
		{
			get
			{
				if (_openDownloadsListCommand == null)
				{
					_openDownloadsListCommand = new RelayCommand(() => showDownloadsWindow(), () => true);
				}
				return _openDownloadsListCommand;
			}
		}

		private void login() {
			// Assigning false only refreshes the login-related visibility bindings before the form
			// appears.
			LoggedIn = false;
			ShowLoginForm();
		}

		public void ShowLoginForm()
		{
			var mainWindow = (MainWindow)Application.Current.MainWindow;

			// An existing login window is reused rather than creating a second one.
			foreach (Window window in Application.Current.Windows) {
				if (window is LoginWindow) {
					LoginWindow = (LoginWindow)window;

					// The window is shown unless all three tray conditions hold: UseTraySetting,
					// hide in tray, and the notification icon enabled.
					if(!UseTraySetting || !Properties.Settings.Default.ApplicationHideInTray || !Properties.Settings.Default.EnableNotificationAreaIcon) {
						window.Show();
						window.Activate();
					}
					return;
				}
			}
			var loginForm = new LoginWindow();
			LoginWindow = loginForm;
			var viewModel = new LoginViewModel();

			// The view model controls the window through these events: RequestShow shows and
			// activates it, and RequestClose closes it.
			Action loginFormRequestShowHandler = () => {
				loginForm.Show();
				loginForm.Activate();
			};

			viewModel.RequestShow += loginFormRequestShowHandler;
			viewModel.RequestClose += loginForm.Close;
			loginForm.DataContext = viewModel;

			if (!UseTraySetting || !Properties.Settings.Default.ApplicationHideInTray || !Properties.Settings.Default.EnableNotificationAreaIcon) {
				viewModel.Show();
			}

			LoggedIn = false;
		}

		private void logout()
		{
			// The profile is reset before the lists are disposed and their windows closed.
			Profile.Instance.Init();
			SentTransferListViewModel.Dispose();
			ReceivedTransferListViewModel.Dispose();
			QueuedTransferListViewModel.Dispose();
			var parentWindow = (MainWindow)Application.Current.MainWindow;
			// Iterates backwards because closing a window removes it from OwnedWindows. A forward
			// loop would skip entries.
			for (var i = parentWindow.OwnedWindows.Count - 1; i >= 0; i--) {
				var window = parentWindow.OwnedWindows[i];
				if (window != null)
				{
					window.Close();
				}
			}
			// Clears the stored credentials so the next login form does not reuse them.
			Properties.Settings.Default.RememberMe = false;
			Properties.Settings.Default.Email = "";
			Properties.Settings.Default.Password = "";
			Properties.Settings.Default.Save();

			HideMainWindow();
			login();
		}

		private void showAbout()
		{
			var window = new AboutWindow();
			var viewModel = new AboutViewModel();
			viewModel.RequestClose += window.Close;
			// The website address is taken from the window's own hyperlink.
			viewModel.WebsiteUrl = window.WebLink.NavigateUri;
			window.DataContext = viewModel;
			// Modal and owned by the main window, so it blocks until closed.
			window.Owner = Window.GetWindow(Application.Current.MainWindow);
			window.ShowDialog();
		}

		private void showSettings()
		{
			var window = new SettingsWindow();
			var viewModel = new SettingsViewModel();
			viewModel.RequestClose += window.Close;
			window.DataContext = viewModel;
			window.Owner = Window.GetWindow(Application.Current.MainWindow);
			window.ShowDialog();
		}

		private void showDownloadsWindow()
		{
			var downloadsListViewModel = DownloadsListViewModel;

			// Only one downloads window exists at a time. The Closed handler clears the field so
			// the next open builds a new window around the same view model.
			if (_downloadsListWindow == null)
			{
				_downloadsListWindow = new DownloadListWindow();
				_downloadsListWindow.Closed += (sender, e) => _downloadsListWindow = null;
				downloadsListViewModel.RequestClose += _downloadsListWindow.Close;
				_downloadsListWindow.DataContext = downloadsListViewModel;
			}
			_downloadsListWindow.Show();
			_downloadsListWindow.Activate();
		}

		private void showMainWindow() {
			if (RequestShow != null) {
				// Notifies after showing so the getter reads the window's new, shown state.
				RequestShow();
				MainWindowIsShown = true;
			}
		    // Runs even with no RequestShow subscriber, so the hide-in-tray flag is cleared and
		    // saved either way.
		    Properties.Settings.Default.ApplicationHideInTray = false;
		    Properties.Settings.Default.Save();
		}

		private void hideInTray() {
		    // Not saved here. The flag is persisted by quit or by a later save.
		    Properties.Settings.Default.ApplicationHideInTray = true;
			HideMainWindow();
		}

		public void HideMainWindow()
		{
			// With no subscriber, nothing is hidden and no notification is raised.
			if (RequestHide != null) {
				RequestHide();
				MainWindowIsShown = false;
			}
		}

		private void showOrLogin() {
			Properties.Settings.Default.ApplicationHideInTray = false;
			Properties.Settings.Default.Save();
			if (LoggedIn) {
				this.showMainWindow();
			} else {
				LoggedIn = false;
				ShowLoginForm();
			}
		}

		private void checkForUpdates() {
			var window = new ApplicationUpdateWindow();
			var viewModel = new ApplicationUpdateViewModel { Window = window };
			viewModel.RequestClose += window.Close;
			window.DataContext = viewModel;
			window.Owner = Window.GetWindow(Application.Current.MainWindow);
			// The check starts before the dialog opens. A malformed VersionsXmlUrl makes the Uri
			// constructor throw.
			viewModel.CheckForUpdates(new Uri(Properties.Settings.Default.VersionsXmlUrl));
			window.ShowDialog();
		}

		/// <summary>
		/// Treats the current _willStartup as the state the user asked for. It writes or removes
		/// the Run entry to match, and flips WillStartup back if the write fails.
		/// </summary>
		private void toggleStartup() {
			Microsoft.Win32.RegistryKey regKey;

			try {
				regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			}
			catch (Exception) {
				// Opening the key failed, so the requested state is reverted.
				WillStartup = !_willStartup;
				MessageBox.Show("Unable to save setting.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (regKey != null) {
				var regIdentifierString = Properties.Settings.Default.RegistryKeyName;

				try {
					if (_willStartup) {
						var regString = (string)regKey.GetValue(regIdentifierString);

						var uri = new Uri(System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase);
						var path = uri.LocalPath;
						// The entry is written only when no value already contains this
						// executable's path.
						if (regString == null || regString.IndexOf(path, StringComparison.OrdinalIgnoreCase) == -1) {
							regKey.CreateSubKey(regIdentifierString);
							// Stores the quoted path plus a switch, e.g. "C:\App\x.exe" /startup.
							regKey.SetValue(regIdentifierString, "\"" + path + "\" /startup");
							WillStartup = true;
						}
					} else {
						// The false arguments keep a missing value or subkey from throwing.
						regKey.DeleteValue(regIdentifierString, false);
						regKey.DeleteSubKey(regIdentifierString, false);
						WillStartup = false;
					}
				}
				catch (System.Security.SecurityException) {
					// Each failure reverts the requested state and reports it. Permission errors
					// get a more specific message.
					WillStartup = !_willStartup;
					MessageBox.Show("Permission denied.", "Permission Denied", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (UnauthorizedAccessException) {
					WillStartup = !_willStartup;
					MessageBox.Show("Permission denied.", "Permission Denied", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (Exception) {
					WillStartup = !_willStartup;
					MessageBox.Show("Unable to save setting.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				// Closed after every outcome inside the try, including the handled failures.
				regKey.Close();
			}
		}

		public void TaskbarTimer_Tick(object sender, EventArgs e) {
			// A null or empty list goes to the else branch, which zeroes progress and stops the
			// timer.
			if (Profile.Instance.Data.IncompleteTransfers != null && Profile.Instance.Data.IncompleteTransfers.Count > 0) {
				long activeBytesTransferred = 0;
				long activeBytesTotal = 0;

				bool finished = true;
				bool paused = true;
				// finished stays true only if no transfer is InProgress, Paused or Finalizing.
				// paused stays true only if every incomplete transfer is Paused. For example, one
				// InProgress at 400 of 1000 bytes plus one Paused at 100 of 500 gives 500 of 1500,
				// about 0.33, with state Normal.
				foreach (var transfer in Profile.Instance.Data.IncompleteTransfers) {
					if (transfer.DetailStatus == TransferDetailStatus.InProgress || transfer.DetailStatus == TransferDetailStatus.Paused
						|| transfer.DetailStatus == TransferDetailStatus.Finalizing) {
						activeBytesTransferred += transfer.ActiveBytesTransferred;
						activeBytesTotal += transfer.Size;
						finished = false;
					}
					if (transfer.DetailStatus != TransferDetailStatus.Paused) {
						paused = false;
					}
				}
				ActiveBytesTotal = activeBytesTotal;
				ActiveBytesTransferred = activeBytesTransferred;

				if (finished) {
					ProgressState = TaskbarItemProgressState.None;
					// Stops the timer that raised the tick, which in Init is TaskbarTimer.
					var timer = sender as DispatcherTimer;
					timer.Stop();
					return;
				}
				ProgressState = paused ? TaskbarItemProgressState.Paused : TaskbarItemProgressState.Normal;
			}
			else {
				ActiveBytesTotal = 0;
				ActiveBytesTransferred = 0;
				ProgressState = TaskbarItemProgressState.None;
				var timer = sender as DispatcherTimer;
				timer.Stop();
				return;
			}
		}

		public void ShowNotification(string title, string message, BalloonIcon icon = BalloonIcon.Info) {
			// Balloons go through the main window's NotifyIcon and appear only when application
			// notifications are enabled in settings.
			if (Properties.Settings.Default.EnableApplicationNotifications) {
				var mainWindow = (MainWindow)Application.Current.MainWindow;
				mainWindow.NotifyIcon.ShowBalloonTip(title, message, icon);
			}
		}
	}
}
