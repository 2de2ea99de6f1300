/*
 * Enforces a single running instance, configures logging, chart licensing, theming and saved
 * settings, then on startup shows a splash screen while the test database is checked and upgraded
 * before the main window opens. The static constructor runs first and may end the process. The
 * instance constructor then sets up the libraries. OnStartup drives the splash, awaits UpgradeDb,
 * and either swaps in the main window or reports the failure and shuts down. OnExit disposes the
 * license manager singleton.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using AltaRo.Common;
using AltaRo.Framework.Model;
using AltaRo.Framework.Utilities;
using AltaRo.Framework.Views;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using NLog;
using SciChart.Charting.Visuals;
using AltaRo.Framework.License;
using AltaRo.Framework.ViewModel;

namespace AltaRo.Framework
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        //using semaphore because of showing the error when user is not part of administrator group.

        private static readonly Semaphore SingleInstanceWatcher;
        /// <summary>
        /// Set by the Semaphore constructor: true only when this process created the named
        /// semaphore. The static field keeps the semaphore handle alive for the life of the
        /// process.
        /// </summary>
        private static readonly bool CreatedNew;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private LanguageManager _languageManager;

        #region Constructor

        static App()
        {
            // The name comes from the executing assembly, so every copy of this program opens the
            // same system-wide semaphore. The counts 0 and 1 only make a name holder, since this
            // class never waits on it.
            SingleInstanceWatcher = new Semaphore(0, 1, Assembly.GetExecutingAssembly().GetName().Name, out CreatedNew);
            if (!CreatedNew)
            {
                Process currentProcess = Process.GetCurrentProcess();
                // Other instances are found by matching the process name. The first one whose Id
                // differs from this process is brought to the front, maximized.
                Process[] procs = Process.GetProcessesByName(currentProcess.ProcessName);
                foreach (Process p in procs)
                {
                    if (p.Id != currentProcess.Id)
                    {
                        NativeMethods.SetForegroundWindow(p.MainWindowHandle);
                        NativeMethods.ShowWindow(p.MainWindowHandle, WindowShowStyle.ShowMaximized);
                        break;
                    }
                }
                // Exits with code -2 from inside the static constructor, before any App instance
                // or window exists.
                Environment.Exit(-2);
            }
        }

        public App()
        {
            // Logging is configured first, so the settings upgrade below can already write its
            // Debug entry.
            NLog.LogManager.Setup().LoadConfigurationFromFile("NLog.config");

            /* force legacy way of usage.*/
            ApplicationThemeHelper.UseLegacyDefaultTheme = true;

            ShellHelper.TryCreateShortcut(Views.MainWindow.ApplicationID, "DradeLix", null);

            // Set in the constructor so the key is in place before later windows create any chart
            // surface.
            SciChartSurface.SetRuntimeLicenseKey("YOUR-SCICHART-RUNTIME-LICENSE-KEY");

            // Settings.Upgrade copies user settings from an earlier installed version. Clearing
            // RequireUpgrade and saving makes this migration run once, not on every start.
            if (AltaRo.Framework.Properties.Settings.Default.RequireUpgrade)
            {
                AltaRo.Framework.Properties.Settings.Default.Upgrade();
                AltaRo.Framework.Properties.Settings.Default.RequireUpgrade = false;
                AltaRo.Framework.Properties.Settings.Default.Save();
                _logger.Debug("Config update is completed...");
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Log the exception
            RaygunService.SendInBackground(e.Exception);
            _logger.Error($"{sender}: {e.Exception}", e.Exception);
        }
        #endregion

        protected override void OnExit(ExitEventArgs e)
        {
            // The license manager singleton is disposed before base.OnExit raises the Exit event.
            LicenseManager.Instance.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Main method expected by Windows*
        /// Used to control the splash screen
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            _logger.Debug("OnStartup... Mode=RELEASE....");
            // The single-argument constructor switches no language; it only gives the manager the
            // application to use for resource lookups.
            _languageManager = new LanguageManager(Current);

            /*Set the Rendering mode so as to best work with Live graphs */
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // ProcessRenderMode applies to the whole process and is set before any window is
            // shown.
            base.OnStartup(e);
            ProgressViewModel progressFake = new ProgressViewModel();
            // The same ProgressViewModel goes to the splash and to UpgradeDb, so progress text
            // that UpgradeDb writes shows on the splash.
            var splashScreen = new Views.SplashScreen() { DataContext = progressFake };
            splashScreen.Show();
            //checking whether if db required update to new version.
            if (await UpgradeDb(progressFake))
            {
                // The main window is built before the splash closes. Under the default
                // OnLastWindowClose shutdown mode, this means a window still exists when the
                // splash goes away.
                var w = new MainWindow();
                splashScreen.Close();
                // The splash, made first, was the application's main window until it closed.
                Current.MainWindow = w;
                w.Show();
            }
            else
            {
                // Reached when the data path is in error, the stored version is missing, or
                // UpdateDB fails. The message is shown, then the application shuts down.
                Views.MainWindow.ShowMessageBox(new DialogEventArgs(LanguageManagerBase.GetLocalizedString("LOCMain_DPUpdateErrorMessage"),
                                      LanguageManagerBase.GetLocalizedString("LOCMain_Title"),
                                      MessageBoxButton.OK, MessageBoxImage.Hand));
                Current.Shutdown();
            }
        }
        private async Task<bool> UpgradeDb(ProgressViewModel progressExtended)
        {
            // Stays false on every path except an up-to-date version or a successful UpdateDB.
            bool canOpen = false;
            var _dataSource = new ForceTestDataSource();
            // With PathError set, nothing is opened and false is returned without touching the
            // connection.
            if (!_dataSource.PathError)
            {
                _dataSource.SetConnection(false);
                string testVersion = string.Empty;
                if (_dataSource.VersionExist(out testVersion))
                {
                    var eODBCurrentVersion = new Version(_dataSource.CurrentVersion);
                    // Version compares component by component as numbers, so a stored "1.2"
                    // against a current "1.10" counts as older and triggers the upgrade. A string
                    // that Version cannot parse throws out of this method into the awaiting
                    // OnStartup.
                    if (new Version(testVersion) < eODBCurrentVersion)
                    {
                        progressExtended.Update(0, "Upgrading Test database...");
                        // UpdateDB runs on the thread pool so the UI thread can keep drawing the
                        // splash. The lambda writes canOpen, and the await also covers the
                        // continuation, so canOpen is final when checked below. The progress text
                        // changes whether or not the update succeeded.
                        await Task.Run(() => canOpen = _dataSource.UpdateDB(testVersion)).
                            ContinueWith(p => progressExtended.Update(0, $"Loading Test files..."));
                        if (canOpen)
                            _logger.Info("ForceTest database updated.");
                    }
                    else canOpen = true;
                }
                else
                {
                    _logger.Error("Very old version of ForceTest database");
                }
                // Closed on every path that opened the connection, unless an exception escapes
                // first.
                _dataSource.CloseConnection();
            }
            return canOpen;
        }
    }
}
