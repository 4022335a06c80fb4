using System.Reflection;
using System.Windows;
using SmartText.Views;

namespace SmartText.Common
{
    /// <summary>
    /// State and helpers shared by the windows and view models.
    /// </summary>
    public static class AppCommon
    {
        public static bool IsAppRegistered { get; set; }
        public static bool IsAppStarted { get; set; }
        public static bool IsFreeVersion { get; set; }

        public static string ProductVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString();

        /// <summary>
        /// Hands out the one main window and the one product key window.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        public const string EmailValidationRagex = @"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}$";

        public static void ShowMessage(string message, Views.MessageBoxImage image, bool displaySupportEmailId = false)
        {
            WpfMessageBox.Show(string.Empty, message, MessageBoxButton.OK, image, displaySupportEmailId);
        }

        public static void OpenAboutBox()
        {
            ((WndMain)ServiceProvider.GetService(typeof(WndMain))).ActivateTab("abt");
        }

        public static void OpenFeedbackWindow()
        {
            ShowMessage("We would love to hear your feedback. Please write to us.", Views.MessageBoxImage.Information, true);
        }
    }
}
