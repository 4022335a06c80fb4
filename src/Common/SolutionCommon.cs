using static SmartText.ViewModels.MainWindowViewModel;

namespace SmartText.Common
{
    /// <summary>
    /// The licence state that the main window displays.
    /// </summary>
    public static class SolutionCommon
    {
        /// <summary>
        /// This code is the website build; the store-licence path is empty.
        /// </summary>
        public const bool CompileForWebsiteBuild = true;

        public static string ProductVersionType { get; set; }
        public static string LicenseKey { get; set; }
        public static string UpdateImagePath { get; set; }
        public static string Email { get; set; }
        public static string ActivatedOn { get; set; }
        public static string licenseExpireTime { get; set; }
        public static LicenseStatus SubscriptionType { get; set; } = LicenseStatus.Undefined;
        public static bool IsDisplayPromotion { get; set; }
    }
}
