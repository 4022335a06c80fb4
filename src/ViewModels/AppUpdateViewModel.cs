/*
 * Checks whether a newer version of the app has been published and shows the result as bindable
 * status text, image path and button text. The constructor runs one check at once, then a
 * DispatcherTimer repeats it every 12 hours. Each check downloads the published version text,
 * reads the installed version from the local-machine registry, and compares the two as plain
 * strings. DelegateCommand is the ICommand wrapper that both commands build, and CanCheckForUpdate
 * gates them. Neither command does anything unless SolutionCommon.CompileForWebsiteBuild is true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Input;
using Microsoft.Win32;
using NLog;
using SmartText.Common;
using SmartText.Views;
using System.Windows.Threading;

namespace SmartText.ViewModels
{
    /// <summary>
    /// Execute runs the parameterless CommandAction when it is set and calls
    /// CommandActionParameterized only when CommandAction is null. CanExecute ignores its argument,
    /// and a command with no CanExecuteFunc is always executable.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Action<object> CommandActionParameterized { get; set; }
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            if (CommandAction != null)
            {
                CommandAction();
            }
            else
            {
                CommandActionParameterized(parameter);
            }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        /// <summary>
        /// CanExecuteChanged is routed to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute on its own input events and the command never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }

    public class AppUpdateViewModel : BaseViewModel
    {
        private readonly Logger log;
        /// <summary>
        /// Interval and handler are set once in the constructor; the timer runs for the life of the
        /// view model.
        /// </summary>
        private DispatcherTimer AppUpdateCheckTimer;

        private string updateStatus = string.Empty;
        private string updateImagePath = string.Empty;
        private string currentVersion = string.Empty;
        private string lastChecked = string.Empty;
        private string lastCheckedDate = string.Empty;
        private string updateButtonText = string.Empty;
        /// <summary>
        /// Starts true, so both commands are enabled before any check has run.
        /// </summary>
        private bool canCheckForUpdate = true;

        public AppUpdateViewModel()
        {
            log = LogManager.GetCurrentClassLogger();
            // Calling Execute directly skips CanExecute. The true argument is ignored because
            // CommandAction is set.
            CheckAppUpdateAvailability.Execute(true);
            AppUpdateCheckTimer = new DispatcherTimer();
            AppUpdateCheckTimer.Tick += AppUpdateCheckTimer_Tick;
            // After the check at construction, the next automatic check comes 12 hours later and
            // then every 12 hours.
            AppUpdateCheckTimer.Interval = TimeSpan.FromHours(12);
            AppUpdateCheckTimer.Start();
        }

        public string UpdateStatus
        {
            get => updateStatus;
            set
            {
                updateStatus = value;
                OnPropertyChanged(nameof(UpdateStatus));
            }
        }

        public string CurrentVersion
        {
            get => currentVersion;
            set
            {
                currentVersion = value;
                OnPropertyChanged(nameof(CurrentVersion));
            }
        }

        public string LastChecked
        {
            get => lastChecked;
            set
            {
                lastChecked = value;
                OnPropertyChanged(nameof(LastChecked));
            }
        }

        public string UpdateButtonText
        {
            get => updateButtonText;
            set
            {
                updateButtonText = value;
                OnPropertyChanged(nameof(UpdateButtonText));
            }
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so bound command buttons learn of a change only
        /// when CommandManager re-queries CanExecute.
        /// </summary>
        public bool CanCheckForUpdate
        {
            get => canCheckForUpdate;
            set { canCheckForUpdate = value; }
        }

        public string UpdateImagePath
        {
            get => updateImagePath;
            set
            {
                updateImagePath = value;
                OnPropertyChanged(nameof(UpdateImagePath));
            }
        }

        /// <summary>
        /// On a 64-bit OS the path goes through the WOW6432Node subtree; otherwise it is the plain
        /// SOFTWARE path. GetInstalledVersion opens it under HKEY_LOCAL_MACHINE.
        /// </summary>
        private string RegistryAddress
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return "SOFTWARE\\WOW6432Node\\RenteTor Technologies\\SmartText";
                }

                return "SOFTWARE\\RenteTor Technologies\\SmartText";
            }
        }

        /// <summary>
        /// The whole response body from Constants.UpdateFileAddress is taken as the version text.
        /// Any exception is logged and turned into an empty string, which the check reports as
        /// "Update check failed".
        /// </summary>
        private string GetVersionToBeInstalled()
        {
            try
            {
                WebClient webClient = new WebClient();
                // This assignment sets ServicePointManager.SecurityProtocol for the whole process,
                // not only for this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;
                return webClient.DownloadString(Constants.UpdateFileAddress);
            }
            catch (Exception ex)
            {
                log.Error("GetVersionToBeInstalled: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the key's "Version" value as a string, or an empty string when the key or the
        /// value is missing. An empty result can never match, because an empty remote version is
        /// handled first.
        /// </summary>
        private string GetInstalledVersion()
        {
            string ver = string.Empty;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryAddress))
            {
                if (key != null)
                {
                    object value = key.GetValue("Version");
                    if (value != null)
                    {
                        ver = value.ToString();
                    }
                }
            }

            return ver;
        }

        private void AppUpdateCheckTimer_Tick(object sender, EventArgs e)
        {
            CheckAppUpdateAvailability.Execute(true);
        }

        /// <summary>
        /// Each read of this property builds a new DelegateCommand, so the constructor and the
        /// timer each run a fresh instance.
        /// </summary>
        public ICommand CheckAppUpdateAvailability
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = async () =>
                    {
                        try
                        {
                            if (SolutionCommon.CompileForWebsiteBuild)
                            {
                                System.Threading.Thread.Sleep(1000);
                                UpdateStatus = "Checking for Updates.....";
                                UpdateImagePath = "../Images/update_red.png";
                                CanCheckForUpdate = false;

                                // Trim strips surrounding whitespace such as a trailing newline
                                // from the downloaded text, so "2.1.0\r\n" becomes "2.1.0" and can
                                // equal the registry value.
                                string versionToBeInstalled = GetVersionToBeInstalled().Trim();

                                // Update LastChecked timestamp
                                LastChecked = "Last Checked: Today, " + DateTime.Now.ToString("HH:mm");
                                // The match is exact string equality: "2.1" against an installed
                                // "2.1.0" counts as a new version, and the status then reads
                                // "Version 2.1 is available".
                                if (string.IsNullOrEmpty(versionToBeInstalled))
                                {
                                    UpdateImagePath = "../Images/update_red.png";
                                    UpdateStatus = "Update check failed";
                                }
                                else if (versionToBeInstalled == GetInstalledVersion())
                                {
                                    UpdateImagePath = "../Images/update_green.png";
                                    UpdateStatus = "You're up to date";
                                }
                                else
                                {
                                    UpdateImagePath = "../Images/update_red.png";
                                    UpdateStatus = $"Version {versionToBeInstalled} is available";
                                }
                                UpdateButtonText = "Check for Updates";

                                // Update Current Version
                                CurrentVersion = $"Version {AppCommon.ProductVersion}";
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception also shows a message box, logs at Debug level and
                            // resets the status, image and button text to the failed state.
                            AppCommon.ShowMessage(ex.Message, MessageBoxImage.Error);
                            log.Debug("Update Check Error: " + ex.Message);
                            UpdateStatus = "Update check failed";
                            UpdateImagePath = "../Images/update_red.png";
                            UpdateButtonText = "Check for Updates";
                        }
                        finally
                        {
                            // The finally block re-enables checking on every path, including the
                            // one where the website-build flag is false.
                            CanCheckForUpdate = true;
                        }
                    },
                    CanExecuteFunc = () => this.CanCheckForUpdate
                };
            }
        }

        /// <summary>
        /// Starts UpdaterSmartWindows.exe from the app's base directory with /checknow. Close only
        /// releases the Process handle; the updater keeps running and is not awaited.
        /// </summary>
        public ICommand CheckForUpdatesCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = async () =>
                    {
                        try
                        {
                            if (SolutionCommon.CompileForWebsiteBuild)
                            {
                                Process.Start(System.IO.Path.Combine(AppContext.BaseDirectory, "UpdaterSmartWindows.exe"), "/checknow").Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure to start the updater, for example a missing executable,
                            // only shows the exception message.
                            AppCommon.ShowMessage(ex.Message, MessageBoxImage.Error);
                        }
                    },
                    CanExecuteFunc = () => this.CanCheckForUpdate
                };
            }
        }
    }
}
