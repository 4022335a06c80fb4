/*
 * Enforces a single running instance through a named mutex: a second launch restores and
 * foregrounds the first instance's main window, then shuts itself down. The first instance applies
 * pending EF Core migrations, builds the shared service provider that holds WndMain and
 * WndEnterProductKey as singletons, logs startup, and switches to explicit shutdown so closing
 * windows does not end the process. On exit, the mutex is released and disposed only if this
 * process created it.
 */
using NLog;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SmartText.Common;
using SmartText.DB;
using SmartText.Helper;
using SmartText.Views;

namespace SmartText
{
    public partial class App : Application
    {
        /// <summary>
        /// Win32 ShowWindow command that restores a minimized or maximized window to its normal
        /// size and position.
        /// </summary>
        private const int SW_RESTORE = 9;
        /// <summary>
        /// Held for the life of the first instance; it is nulled in a second instance so that
        /// OnExit's null-conditional calls do nothing there.
        /// </summary>
        static Mutex mutex = null;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // The first process to create this name owns it at once; createdNew is false when
            // another process already created it.
            mutex = new Mutex(true, "SmartText_SingleInstance", out createdNew);
            if (!createdNew)
            {
                // This process never owned the mutex, and ReleaseMutex throws for a non-owner, so
                // it is disposed and cleared before shutdown.
                mutex.Dispose();
                mutex = null;
                BringExistingInstanceToFront();
                Application.Current.Shutdown();
                // Returning skips the migrations and the service setup for the duplicate instance.
                return;
            }

            base.OnStartup(e);

            using (var db = new AppDbContext())
            {
                // Runs before any window can read the database, so the schema matches the model
                // first.
                db.Database.Migrate(); // Apply migrations at startup
            }

            // Built before the Splash window from StartupUri asks it for the main window.
            AppCommon.ServiceProvider = new ServiceCollection()
                .AddSingleton<WndMain>()
                .AddSingleton<WndEnterProductKey>()
                .BuildServiceProvider();

            LoggerService.LogInfo("Application Started Successfully.");

            // From here, the process ends only when Shutdown is called, as Splash does for an
            // unregistered app.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Info("Application is closing.");
            mutex?.ReleaseMutex(); // Release the mutex when the application exits
            mutex?.Dispose();
            base.OnExit(e);
        }

        private void BringExistingInstanceToFront()
        {
            var currentProcess = Process.GetCurrentProcess();
            // Matches other processes by this executable's process name, excluding this one by Id.
            var runningProcesses = Process.GetProcessesByName(currentProcess.ProcessName)
                .Where(p => p.Id != currentProcess.Id);

            foreach (Process process in runningProcesses)
            {
                // A process with no main window has a zero handle and is skipped; only the first
                // one that has a window is brought forward.
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    ShowWindow(process.MainWindowHandle, SW_RESTORE); // Restore if minimized
                    SetForegroundWindow(process.MainWindowHandle); // Bring to front
                    return; // Exit after bringing the first instance to front
                }
            }
        }

        private void RegisterHotkeys()
        {
            using (var db = new AppDbContext())
            {
                var equations = db.Equations.ToList();
                var textReplacements = db.TextReplacements.ToList();

                foreach (var equation in equations)
                {
                }

                foreach (var replacement in textReplacements)
                {
                }
            }
        }

        private void UnregisterHotkeys()
        {
            using (var db = new AppDbContext())
            {
                var equations = db.Equations.ToList();
                var textReplacements = db.TextReplacements.ToList();

                foreach (var equation in equations)
                {
                }

                foreach (var replacement in textReplacements)
                {
                }
            }
        }

        /// <summary>
        /// Puts the equation's generated syntax on the clipboard through ClipboardHelper.
        /// </summary>
        private void ExecuteEquation(Models.EquationModel equation)
        {
            // Logic to execute the equation
            ClipboardHelper.SetClipboardText(equation.GenerateSyntax());
        }

        /// <summary>
        /// Puts the replacement phrase on the clipboard.
        /// </summary>
        private void ExecuteTextReplacement(Models.TextReplacementModel replacement)
        {
            // Logic to execute the text replacement
            ClipboardHelper.SetClipboardText(replacement.Phrase);
        }
    }
}
