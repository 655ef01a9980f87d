/*
 * Starts the WinUI client. The constructor sets the database session info and starts the logger
 * before any window exists. It also routes the process's exception events to the logger. Launch
 * shows the login window, and OpenMainWindow later swaps it for the main window.
 */
using Microsoft.UI.Xaml;
using Velrero.Client.AppWindows;
using Velrero.Client.Dialogs;
using Velrero.Client.Helpers;
using Velrero.Data.Database;

namespace Velrero.Client
{
    public partial class App : Application
    {
        private LoginWindow? _loginWindow;
        private MainWindow? _mainWindow;

        public App()
        {
            InitializeComponent();

            // Runs before any window is created, so DB.ClientSessionInfo is already set for the
            // first database work.
            DB.ClientSessionInfo = AppSessionInfo.CreateDbClientSessionInfo();
            Logger.Initialize();

            AppDomain.CurrentDomain.UnhandledException += Logger.OnException;
            // FirstChanceException fires for every thrown exception, including ones caught later,
            // so the logger sees more than real failures.
            AppDomain.CurrentDomain.FirstChanceException += Logger.OnException;
            TaskScheduler.UnobservedTaskException += Logger.OnException;
            UnhandledException += Logger.OnException;
            // Flushes buffered log output when the process exits.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Logger.FlushAndClose();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            _loginWindow = new LoginWindow();
            _loginWindow.PrepareBeforeShow();
            _loginWindow.Activate();
        }

        public void OpenMainWindow()
        {
            _mainWindow = new MainWindow();
            // The main window is activated before the login window closes, so a window stays open
            // throughout the switch.
            _mainWindow.Activate();

            _loginWindow?.Close();
            _loginWindow = null;
        }
    }
}
