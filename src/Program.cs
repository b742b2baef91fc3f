/*
 * Launcher entry point. Main takes a named mutex so that only one instance runs, loads the remote
 * configuration, and checks for the WebView2 runtime, offering an install and then exiting if it
 * is missing. Next it shows the splash while configuration loads, checks for updates, and only
 * after that shows MainForm and runs the message loop. Async work started from Main is waited on
 * by polling IsCompleted while calling Application.DoEvents, which keeps windows painting and lets
 * continuations posted to the UI thread run. A finally block logs and releases the mutex on every
 * exit from the try block.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using NativeFlashLauncher.Services;
using NativeFlashLauncher.Models;
using NativeFlashLauncher.Forms;

namespace NativeFlashLauncher
{
    static class Program
    {
        /// <summary>
        /// The named operating-system mutex is what later launcher processes detect; this reference
        /// is kept for the lifetime of Main so it can be released at exit.
        /// </summary>
        private static Mutex singleInstanceMutex;
        private const string MUTEX_NAME = "ValriTra_Launcher_SingleInstance_Mutex";
        
        // Event to signal existing instance to show
        public static EventWaitHandle ShowWindowEvent;
        /// <summary>
        /// The name lets another process open the same kernel event that Main creates; only the
        /// first instance creates it, because a second instance returns earlier.
        /// </summary>
        public const string SHOW_WINDOW_EVENT_NAME = "ValriTra_Launcher_ShowWindow_Event";

        /// <summary>
        /// Enables DPI awareness so Windows doesn't scale the form.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main()
        {
            // Make app DPI-aware so Windows doesn't blur/scale the UI
            SetProcessDPIAware();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Inisialisasi single instance mutex
            bool createdNew;
            // With initiallyOwned true, createdNew is false when another process already created
            // the mutex; in that case this thread does not own it.
            singleInstanceMutex = new Mutex(true, MUTEX_NAME, out createdNew);

            if (!createdNew)
            {
                // Launcher telah dibuka - tunjukkan notifikasi bahawa launcher sudah dibuka
                Services.Logger.Info("Another instance is already running. Showing notification...");
                
                // ShowDialog runs its own modal message loop, so the notification works without
                // Application.Run, and Main returns right after it closes.
                using (var notificationForm = new SingleInstanceForm())
                {
                    notificationForm.ShowDialog();
                }
                
                // Exit after showing notification
                return;
            }

            // Buat Event handle to listen for activation requests
            ShowWindowEvent = new EventWaitHandle(false, EventResetMode.AutoReset, SHOW_WINDOW_EVENT_NAME);

            try
            {
                Services.Logger.Info("Application starting...");
                
                // Initialize UrlConfig singleton first
                var _ = UrlConfig.Instance;  // Trigger singleton init
                
                // Load remote config once at startup
                Services.Logger.Info("Loading remote configuration...");
                // Result is read only after IsCompleted is true, so it does not block. If the task
                // faulted, Result throws an AggregateException, which the catch below treats as a
                // fatal error.
                var configTask = RemoteConfigService.LoadRemoteConfigAsync();
                while (!configTask.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                if (configTask.Result)
                {
                    Services.Logger.Info("Remote config loaded successfully");
                }
                else
                {
                    Services.Logger.Info("Using default configuration (remote load failed)");
                }

                // Check WebView2 Runtime FIRST before loading user config
                if (!WebView2RuntimeChecker.IsWebView2RuntimeInstalled())
                {
                    // Both answers to the prompt lead to the return below, so the launcher never
                    // starts its UI in this run; after an install the user has to launch it again.
                    Services.Logger.Info("WebView2 Runtime not found, prompting install...");

                    var result = MessageBox.Show(
                        "WebView2 Runtime diperlukan untuk menjalankan launcher.\n\n" +
                        "Klik 'Yes' untuk memuat turun dan memasang secara automatik.\n" +
                        "Klik 'No' untuk membatalkan.",
                        "WebView2 Runtime Diperlukan",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Information);

                    if (result == DialogResult.Yes)
                    {
                        // Show progress while downloading
                        using (var progressForm = new Form
                        {
                            Text = "Memasang WebView2...",
                            Size = new Size(400, 150),
                            StartPosition = FormStartPosition.CenterScreen,
                            FormBorderStyle = FormBorderStyle.FixedDialog,
                            MaximizeBox = false,
                            MinimizeBox = false
                        })
                        {
                            var progressLabel = new Label
                            {
                                Text = "Memuat turun WebView2 Runtime...",
                                AutoSize = false,
                                TextAlign = ContentAlignment.MiddleCenter,
                                Dock = DockStyle.Fill
                            };
                            progressForm.Controls.Add(progressLabel);

                            progressForm.Show();
                            Application.DoEvents();

                            // Progress captures the synchronization context current at
                            // construction; its handlers are posted to the UI thread and run
                            // during the DoEvents calls in the wait loop below, so the label
                            // updates are made on that thread.
                            var progress = new Progress<string>(msg =>
                            {
                                progressLabel.Text = msg;
                                Application.DoEvents();
                            });

                            var installTask = WebView2RuntimeChecker.InstallWebView2RuntimeAsync(progress);

                            // Wait for install to complete
                            while (!installTask.IsCompleted)
                            {
                                Application.DoEvents();
                                Thread.Sleep(50);
                            }

                            if (installTask.Result)
                            {
                                MessageBox.Show(
                                    "WebView2 Runtime berjaya dipasang!\n\nSila restart launcher.",
                                    "Berjaya",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                            }
                            else
                            {
                                MessageBox.Show(
                                    "Gagal memasang WebView2 Runtime.\n\n" +
                                    "Sila muat turun secara manual dari:\n" +
                                    "https://developer.microsoft.com/en-us/microsoft-edge/webview2/",
                                    "Ralat",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                            }
                        }
                    }
                    return; // Exit after prompt (either install or cancel)
                }

                // WebView2 Runtime is installed, show Splash
                using (var splash = new SplashForm())
                {
                    // Show followed by one DoEvents paints the splash before the polling loop
                    // starts.
                    splash.Show();
                    Application.DoEvents();
                    
                    // Load config asynchronously
                    var splashTask = splash.InitializeAsync();
                    
                    // Wait for config to load
                    while (!splashTask.IsCompleted)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    
                    splash.Close();
                }
                
                // Check for updates
                // Pumped like the waits above: the splash installed the WinForms synchronization
                // context, so a blocking wait would keep the await from resuming on this thread.
                var updateTask = CheckAndPromptUpdateAsync();
                while (!updateTask.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // False means an update dialog was shown, and Main then returns without starting
                // the main form.
                bool canStart = updateTask.Result;

                if (!canStart)
                {
                     Services.Logger.Info("Update in progress or user chose to exit, closing...");
                     return;
                }
                
                // Start MainForm
                Services.Logger.Info("Starting main form...");
                // Application.Run with no form argument keeps the loop running until
                // Application.Exit or ExitThread is called; closing mainForm alone does not end
                // it.
                var mainForm = new MainForm();
                mainForm.Show();
                
                // Run application
                Application.Run();
            }
            catch (Exception ex)
            {
                // Catches exceptions from every startup step, including those rethrown through
                // task Results, and reports them in a dialog before the finally block runs.
                Services.Logger.Error("Fatal error", ex);
                MessageBox.Show(
                    $"Ralat kritikal: {ex.Message}",
                    "Ralat",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                Services.Logger.Info("Application exiting...");
                
                // Release mutex
                if (singleInstanceMutex != null)
                {
                    // ReleaseMutex must run on the thread that acquired the mutex; Main stays on
                    // the STA thread that created it with initial ownership.
                    try
                    {
                        singleInstanceMutex.ReleaseMutex();
                        singleInstanceMutex.Dispose();
                    }
                    catch { }
                }
            }
        }
        
        /// <summary>
        /// Returns true to let startup continue and false once an update dialog has been shown. A
        /// failed update check also returns true, so problems with the check never block the
        /// launcher.
        /// </summary>
        private static async Task<bool> CheckAndPromptUpdateAsync()
        {
            try
            {
                Services.Logger.Info("Checking for updates...");
                
                var (hasUpdate, latestVersion, downloadUrl) = await AutoUpdateService.CheckForUpdateAsync();
                
                if (!hasUpdate)
                {
                    Services.Logger.Info("No update available, continuing...");
                    return true;
                }
                
                Services.Logger.Info($"Update available: {latestVersion}");
                
                // Show update form
                using (var updateForm = new UpdateProgressForm(latestVersion, downloadUrl))
                {
                    // The modal dialog runs its own message loop; after it closes, the method
                    // returns false whatever the dialog did.
                    updateForm.ShowDialog();
                }
                
                // Always return false after showing update dialog
                return false;
            }
            catch (Exception ex)
            {
                Services.Logger.Error("Update check failed", ex);
                return true; // Continue on error
            }
        }
    }
}
