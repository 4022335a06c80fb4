namespace SmartText.Common
{
    public static class Constants
    {
        /// <summary>
        /// The licence API; a field so that a test can point it at the licence stand-in.
        /// </summary>
        public static string APIBaseURL = "https://licensing.example/wp-json/licensing/v1/";
        public const string UpdateFileAddress = "https://vendor-site.example/SmartText/version.txt";
        public const string ForgotPasswordUrl = "https://www.product-site.example/my-account/lost-password/";
        public const string LicenseInfoReadError = "The licence information could not be read. Please check your internet connection and try again.";

        // Kinds of the sign-in window.
        public const int ACTIVATE_BY_PRODUCTKEY_WND = 1;
        public const int ACTIVATE_BY_LOGIN_WND = 2;
        public const int ACTIVATE_START_TRAIL_WND = 3;
        public const int SELECT_PRODUCT_KEY_WND = 4;
    }
}
