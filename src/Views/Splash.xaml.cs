/*
 * A startup window that records the executable path and checks registration through a
 * RegisterViewModel. If the app is registered, it initializes the view model, hides itself, and
 * shows the WndMain singleton from AppCommon.ServiceProvider as the application's main window. It
 * then opens either the expiry window or the profile tab. If the app is not registered, it shuts
 * the application down, because App uses explicit shutdown.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using SmartText.Common;
using SmartText.Security;
using SmartText.ViewModels;

namespace SmartText.Views
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Set true while registration is being checked and false before initialization.
        /// </summary>
        public bool IsBusy;

        public List<string> Args;
        private ILogger logger;
        private RegisterViewModel registerViewModel;
        public Splash()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores arguments and a logger supplied by the caller; Window_Loaded does not depend on
        /// them.
        /// </summary>
        public void InitSplash(List<string> _args, ILogger _logger)
        {
            Args = _args;
            logger = _logger;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetPathRegistry.SetExecutablePath();
            this.Visibility = Visibility.Visible;
            IsBusy = true;
            registerViewModel = new RegisterViewModel();
            var isRegistered = await registerViewModel.GetAppRegistrationStatus();
            // Any result other than true takes the shutdown branch.
            if (isRegistered == true)
            {
                AppCommon.IsAppRegistered = true;
                await LoadDefaultProfileAndDisplayAboutBoxOrNotification();
            }
            else
            {
                // Under explicit shutdown mode, this call is what ends the process; ?. covers a
                // missing Application.Current.
                Application.Current?.Shutdown();
            }
        }

        private async Task LoadDefaultProfileAndDisplayAboutBoxOrNotification()
        {
            IsBusy = false;

            // Initialization must finish before the license flags below are read.
            await registerViewModel.Initialize();
            this.Visibility = Visibility.Hidden;
            IsBusy = false;

            // Resolves the singleton registered in App.OnStartup, so OnStartup must have built the
            // provider first.
            var mainWnd = (WndMain)AppCommon.ServiceProvider.GetService(typeof(WndMain));
            Application.Current.MainWindow = mainWnd;
            mainWnd.Show();
            AppCommon.IsAppStarted = true;
            // Check trial and paid status, show expiry window if needed
            if (registerViewModel.IsLicenseExpired)
            {
                // An expired license opens the expiry window regardless of trial or paid status.
                mainWnd.ActivateExpiryWindow();
            }
            else if (!registerViewModel.IsTrialValid && !registerViewModel.IsPaid)
            {
                // With no valid trial and no payment, the expiry window also opens.
                mainWnd.ActivateExpiryWindow();
            }
            else
            {
                if (registerViewModel.IsTrialValid)
                {
                    mainWnd.ActivateTab("prfl", 0);
                }
                else
                {
                    mainWnd.ActivateTab("prfl", 0);
                }
                // The notification is only considered when neither expiry case applied.
                if (NotificationTrackerEngine.ShouldShowNotification())
                {
                    AppCommon.ShowMessage(registerViewModel.NotificationText, MessageBoxImage.Information);
                }
            }

        }

        private void StartTimer()
        {

        }
    }
}
