/*
 * Starts the WPF client. It sets up process-wide AutoMapper maps between API responses and client
 * models, binds the main window's views to the singleton MainViewModel, and saves window state to
 * user settings whenever the window is hidden. Startup arguments decide tray use, and any argument
 * not starting with a slash or dash is queued as a file path. Missing credentials send the user to
 * the login form. Unhandled exceptions go to ReportUnknownError, which posts a crash report and
 * swallows any failure of its own.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.ViewModels;
using Telrino.TBF.WinClientWPF.Views;
using Telrino.TBF.WinClientWPF.Properties;
using AutoMapper;
using System.Reflection;

namespace Telrino.TBF.WinClientWPF
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed first so that exceptions escaping the later startup steps can still reach
            // the crash reporter.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
            // Static AutoMapper configuration that must run before any Mapper.Map call. ForMember
            // links properties whose names differ, e.g. TransferId to Id, and same-named members
            // map by convention.
            Mapper.Initialize(cfg =>
            {
                cfg.CreateMap<TransferDetailResponse, ServerTransfer>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.TransferId))
                    .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.TransferType))
                    .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.TransferStatus))
                    .ForMember(dest => dest.Recipients, opt => opt.MapFrom(src => src.TransferRecipients))
                    .ForMember(dest => dest.SentTo, opt => opt.MapFrom(src => src.RecipientEmail));

                cfg.CreateMap<FileDetailResponse, ServerFile>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.FileId))
                    .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.FileStatus));

                cfg.CreateMap<TransferRecipientResponse, ServerTransferRecipient>()
                    .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.TransferRecipientStatus));

                // Reverse map that turns a client file back into its API form, with Description
                // explicitly left unmapped.
                cfg.CreateMap<ServerFile, FileDetailResponse>()
                    .ForMember(dest => dest.FileId, opt => opt.MapFrom(src => src.Id))
                    .ForMember(dest => dest.FileStatus, opt => opt.MapFrom(src => src.Status))
                    .ForMember(dest => dest.Description, opt => opt.Ignore());
            });
            
            var window = new MainWindow();
            var vm = MainViewModel.Instance;
            // Restores the saved window state, but a saved Minimized becomes Normal so the window
            // is visible once shown.
            vm.RequestShow += (() =>
            {
                window.Show();
                window.ShowInTaskbar = true;
                window.WindowState = Settings.Default.WindowState != WindowState.Minimized
                    ? Settings.Default.WindowState
                    : WindowState.Normal;
                window.Activate();
            }); 
            // Never overwrites the saved state with Minimized, so the next show restores the last
            // visible layout. Settings are saved before the window is hidden.
            vm.RequestHide += (() =>
            {
                if (window.WindowState != WindowState.Minimized)
                {
                    Settings.Default.WindowState = window.WindowState;
                }
                Settings.Default.Save();
                window.Hide();
                window.ShowInTaskbar = false;
            });
            // List and detail views of the same kind share one list view model instance.
            window.DataContext = vm;
            window.SentTransferListView.DataContext = vm.SentTransferListViewModel;
            window.SentTransferDetailView.DataContext = vm.SentTransferListViewModel;
            window.ReceivedTransferListView.DataContext = vm.ReceivedTransferListViewModel;
            window.ReceivedTransferDetailView.DataContext = vm.ReceivedTransferListViewModel;
            window.QueuedTransferListView.DataContext = vm.QueuedTransferListViewModel;
            window.DownloadListView.DataContext = vm.DownloadsListViewModel;

            // Click events bubbling up from buttons inside each transfer list, such as column
            // headers, go to that list's view model.
            window.SentTransferListView.TransferListView.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                new RoutedEventHandler(vm.SentTransferListViewModel.GridViewColumnHeaderClickedHandler));
            window.ReceivedTransferListView.TransferListView.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, 
                new RoutedEventHandler(vm.ReceivedTransferListViewModel.GridViewColumnHeaderClickedHandler));
            // Applies the saved state before any show request runs.
            window.WindowState = Settings.Default.WindowState;
            // True only if some argument equals "/startup" ignoring case, e.g. "/STARTUP".
            vm.UseTraySetting = Array.Exists(e.Args, s => s.Equals("/startup", StringComparison.OrdinalIgnoreCase));
            var profile = Profile.Instance;
            // No credentials or an empty API token means no usable session, so the main window is
            // hidden and the login form shown.
            if (profile.Credentials == null || profile.Credentials.ApiToken == Guid.Empty)
            {
                vm.HideMainWindow();
                vm.ShowLoginForm();
                vm.LoggedIn = false;
            }

            // Any argument that does not start with "/" or "-" is taken as a file path:
            // C:\docs\a.pdf is added, while /startup is skipped.
            if (e.Args.Length > 0)
            {
                for (var i = 0; i < e.Args.Length; i++)
                {
                    if (!e.Args[i].StartsWith("/") && !e.Args[i].StartsWith("-"))
                    {
                        Profile.Instance.FilePaths.Add(e.Args[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Brings the app forward by running the main view model's double-click command with no
        /// parameter.
        /// </summary>
        public void Activate()
        {
            MainViewModel.Instance.DoubleClickCommand.Execute(null);
        }
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ReportUnknownError(e.Exception);
        }

        /// <summary>
        /// ExceptionObject need not be an Exception; in that case null is passed and placeholder
        /// texts are reported.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ReportUnknownError(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// A catch-all wraps everything, so a failure while reporting never throws from inside an
        /// exception handler.
        /// </summary>
        private void ReportUnknownError(Exception exception)
        {
            try
            {
                MessageBox.Show("An unexpected error occurred. We will try to send the error message to our servers now. If you continue experiencing issues please report it to www.sharing-service.example", "Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Posted with the current profile credentials, which may be null if no one has
                // logged in.
                var request = new TbfApiRequest(String.Format("{0}/crash?subject=Windows%20500%20error", Settings.Default.WebApiUrl), "POST") { Credentials = Profile.Instance.Credentials };
                // Only the stack trace is capped: a 1,200-character trace keeps its first 500
                // characters, while the messages are sent whole.
                var maxCrashDataLength = 500;
                var exceptionMessage = exception != null ? exception.Message : "(unknown exception)";
                var innerExceptionMessage = exception != null && exception.InnerException != null ? exception.InnerException.Message : "(no inner exception)";
                var stackTrace = exception != null && exception.StackTrace != null ?
                    exception.StackTrace.Length > maxCrashDataLength ?
                    exception.StackTrace.Substring(0, maxCrashDataLength) :
                    exception.StackTrace : null;
                var crashData = String.Format("Version: {0}. Unexpected error. Exception Msg: {1} Inner Exception Msg: {2} StackTrace {3}", Assembly.GetExecutingAssembly().GetName().Version, exceptionMessage, innerExceptionMessage, stackTrace);
                var messageBody = SerializerUtil.SerializeGeneric(new CreateCrashRequest { CrashData = crashData });
                request.SetMessageBody(messageBody);
                request.Execute();
                request.Dispose();
                MessageBox.Show("The error information has been sent. The application will close now.", "Unknown error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
            }
        }
    }
}
