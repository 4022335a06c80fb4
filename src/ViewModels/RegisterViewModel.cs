/*
 * Tracks and displays the application's license state and runs the activation flows.
 * RegisterViewModel reads three machine identifiers when it is built and asks the license server
 * for status through APICommunicator. When that call throws, LoadLicenseOffline rebuilds a status
 * from LicenseEngine and TrialTrackerEngine instead. UpdateLicenseStatus copies a status response
 * into this instance and into shared SolutionCommon fields, UpdateRegistryEntries writes it back
 * through the engines, and UpdateProperties raises change notifications so that bound text such as
 * NotificationText and TrialBoxText is read again. The nested SignInViewModel backs the sign-in
 * window in product-key, login, key-selection and trial-start modes, validates input through
 * IDataErrorInfo, and on success applies the server status through a new RegisterViewModel.
 */
using Microsoft.Extensions.DependencyInjection;
using NLog;
using SmartText.Common;
using SmartText.Security;
using SmartText.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AppFeature = SmartText.Common.AppFeature;
using LicenseStatus = SmartText.ViewModels.MainWindowViewModel.LicenseStatus;

namespace SmartText.ViewModels
{

    public class RegisterViewModel : BaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// TrialBoxText returns this label for SubscriptionType 0, so the free state and the
        /// expired state show the same box text.
        /// </summary>
        private const string LicenceExpired = "Free Subscription";

        /// <summary>
        /// Inclusive countdown window used by OpenTrialWindow and by the annual and triennial
        /// texts. With 7, RemainingDays from 0 to 7 shows "expire in N days", while 8 or more, or
        /// the lifetime value -1, shows the plain subscription name.
        /// </summary>
        public const int DaysToShowLicenseExpireNotification = 7;
        /// <summary>
        /// LoadLicenseOffline chooses between these two limits. A trial whose local start timestamp
        /// is earlier than BuildReleaseDate gets 30 days, and any later one gets 15.
        /// </summary>
        public const int MaxTrialDays_Old = 30; // Previous build
        public const int MaxTrialDays = 15;  // Latest build
        /// <summary>
        /// LoadLicenseOffline subtracts the used days from these counts. Online,
        /// UpdateLicenseStatus uses them as upper bounds when it checks a server reply for
        /// plausibility.
        /// </summary>
        public const int OneYearLicenseDays = 365;
        public const int ThreeYearsLicenseDays = 1095;
        /// <summary>
        /// Cutoff compared against the trial start time read from TrialTrackerEngine to choose the
        /// trial length. It is static and writable, so every instance sees any change to it.
        /// </summary>
        public static DateTime BuildReleaseDate = new DateTime(2023, 05, 17);
        public DateTime LifeTimeDate = new DateTime(3999, 12, 31);
        /// <summary>
        /// Starts as trial (2) before any status is loaded. UpdateLicenseStatus and
        /// LoadLicenseOffline overwrite it, and NotificationText and TrialBoxText switch on it.
        /// </summary>
        public short SubscriptionType { get; set; } = 2; // 0=Free,1=1Year, 2=Trial, 3=3Years, -1=Lifetime,255=Unidentified(Unregistered)

        private readonly NLog.Logger log;
        /// <summary>
        /// Created in the constructor. Every server call in the outer class goes through it.
        /// </summary>
        private APICommunicator communicator;

        /// <summary>
        /// Filled online by UpdateLicenseStatus only when the reply has a key, and offline by
        /// LoadLicenseOffline for the lifetime, free, annual and triennial types, but not for a
        /// trial.
        /// </summary>
        public string ServerLicenseKey { get; set; }
        private string licenseKey;
        private string email;

        /// <summary>
        /// Normalizes any input into upper-case groups of five separated by dashes. For example,
        /// "abcde12345fg" loses no dashes, splits into "abcde", "12345" and "fg", and is stored as
        /// "ABCDE-12345-FG". The value must not be null, because Replace is called on it.
        /// </summary>
        public string LicenseKey
        {
            get => licenseKey;
            set
            {
                licenseKey = value.Replace("-", "");
                List<string> subStringLicenseKey = new List<string>();
                int i = 0;
                // Takes only whole five-character blocks. When the loop ends, i is the start of
                // the leftover characters.
                for (; i + 5 <= licenseKey.Length; i += 5)
                {
                    subStringLicenseKey.Add(licenseKey.Substring(i, 5));
                }
                // A leftover shorter than five characters becomes the last group. For a
                // 12-character key, i ends at 10 and 12 % 5 gives a 2-character tail.
                if (licenseKey.Length % 5 != 0)
                    subStringLicenseKey.Add(licenseKey.Substring(i, licenseKey.Length % 5));
                licenseKey = string.Empty;
                // Adds a dash after every group except the last one, so the result never ends with
                // a dash.
                for (int j = 0; j < subStringLicenseKey.Count - 1; j++)
                {
                    licenseKey += subStringLicenseKey[j] + "-";
                }

                // An empty input gives no groups, so the key stays an empty string.
                if (subStringLicenseKey.Count > 0)
                    licenseKey += subStringLicenseKey[subStringLicenseKey.Count - 1];
                licenseKey = licenseKey.ToUpper();

                OnPropertyChanged("LicenseKey");
                // Error depends on the key, so raising it makes bindings and the register
                // command's CanExecute evaluate again.
                OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// Raises Error as well, because Error validates the email after checking the key.
        /// </summary>
        public string Email
        {
            get => email; set
            {
                email = value;
                OnPropertyChanged("Email");
                OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// Set by UpdateLicenseStatus and LoadLicenseOffline without a change notification.
        /// UpdateProperties raises the properties derived from it, such as IsPaid and
        /// IsFreeVersion.
        /// </summary>
        public bool IsLicenseExpired { get; set; } = false;

        private bool _isRegistered;
        /// <summary>
        /// The setter is private and notifies only under its own name. IsNotRegistered reads the
        /// same field and raises no notification of its own.
        /// </summary>
        public bool IsRegistered
        {
            get => _isRegistered; private set
            {
                _isRegistered = value;
                OnPropertyChanged("IsRegistered");
            }
        }

        public bool IsNotRegistered
        {
            get => !_isRegistered;
        }

        /// <summary>
        /// Set to true by the trial branches of UpdateLicenseStatus and LoadLicenseOffline. Both
        /// methods first reset it to false.
        /// </summary>
        public bool IsTrialValid { get; private set; } = false;

        /// <summary>
        /// Mirrors the compile-time flag. RefreshLicenseInfo returns without contacting the server
        /// when this flag is false.
        /// </summary>
        public bool IsWebsiteBuild
        {
            get
            {
                return Common.SolutionCommon.CompileForWebsiteBuild ? true : false;
            }
        }

        public bool OpenTrialWindow
        {
            // True when the product is unregistered, when the license has expired, or when 0 to 7
            // days remain. A registered, unexpired license with 30 days left gives false; with 5
            // days left it gives true; with -1 (lifetime) it gives false.
            get => !IsRegistered || IsLicenseExpired || (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0);
        }

        /// <summary>
        /// RemainingDays -1 stands for lifetime. LoadLicenseOffline sets -1 for that type, and
        /// UpdateLicenseStatus logs a lifetime reply that has any other value.
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        public int RemainingDays { get; private set; }

        public string Version
        {
            get
            {
                return "Version " + AppCommon.ProductVersion;
            }
        }
        public string VersionType
        {
            get
            {
                // Reads the label that UpdateLicenseStatus last wrote to
                // SolutionCommon.ProductVersionType, so it changes only after a status update.
                return SolutionCommon.ProductVersionType;
            }
        }

        public string TrialOrFreeVersion2
        {
            get
            {
                return "Visibility Hidden";
            }
        }

        public string NotificationText
        {
            get
            {
                // Picks singular or plural: 1 gives "1 day", while 0 or 5 give "0 days" and "5
                // days".
                string dayStr = (RemainingDays == 1) ? string.Empty : "s";
                string txt = string.Empty;

                // A code outside the six listed cases leaves txt empty, so the notification text
                // is an empty string.
                switch (SubscriptionType)
                {
                    case -1: //Lifetime
                        txt = "SmartWindows started (Lifetime Subscription)";
                        break;
                    case 0: // Free
                        txt = "SmartWindows started (Free Subscription).";
                        break;  
                    case 1: //1 Year
                        if (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0){
                            txt = $"Your Annual subscription will expire in {RemainingDays} day{dayStr}.";
                        }else{
                            txt = "SmartWindows started (Annual Subscription).";
                        }
                        break;
                    case 2: // Trial
                        txt = $"You have {RemainingDays} day{dayStr} left in your Free trial subscription.";
                        break;
                    case 3: //3 Years
                        if (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0){
                            txt = $"Your Triennial subscription will expire in {RemainingDays} day{dayStr}.";
                        }else{
                            txt = "SmartWindows started (Triennial Subscription)";
                        }
                        break;
                    case 255: //255=Others / Unidentified(Unregistered)
                        txt = $"You have {RemainingDays} day{dayStr} left in your Free trial subscription (Extra).";
                        break;
                }
                return txt;
            }
        }

        /// <summary>
        /// Short label for the trial box. The default branch covers trial (2) and every unlisted
        /// code, so RemainingDays 3 shows "Continue 3 Days Trial".
        /// </summary>
        public string TrialBoxText
        {
            get
            {
                string dayStr = (RemainingDays == 1) ? string.Empty : "s";
                switch (SubscriptionType)
                {
                    case -1: //Lifetime
                        return "Lifetime Subscription" ;
                    case 0: // Free
                        return LicenceExpired;
                    case 1: //1 Year
                        if (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0){
                            return $"Subscription will expire in {RemainingDays} day{dayStr}";
                        }else{
                            return $"Annual Subscription";
                        } 
                    case 3: //3 Years
                        if (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0){
                            return $"Subscription will expire in {RemainingDays} day{dayStr}";
                        }else{
                            return $"Triennial Subscription";
                        } 
                    default:
                        return $"Continue {RemainingDays} Day{dayStr} Trial";
                }

            }
        }
        /// <summary>
        /// Three machine identifiers from FingerPrint. All three go to the status and login calls.
        /// newSystemIdUniversal is also sent with key validation and is passed to the LicenseEngine
        /// and TrialTrackerEngine calls.
        /// </summary>
        private string systemId = string.Empty;
        private string newSystemId = string.Empty;
        private string newSystemIdUniversal = string.Empty;
        private string _activationErrorMessage;
		/// <summary>
		/// If creating the communicator or reading any identifier throws, the identifiers not yet
		/// read keep their empty string, registration is cleared, RemainingDays is set to 0 and the
		/// error is logged. The object is still constructed.
		/// </summary>
		public RegisterViewModel()
		{
            log = NLog.LogManager.GetCurrentClassLogger();
            try
            {
                communicator = new APICommunicator(Constants.APIBaseURL);
                systemId = FingerPrint.GetSystemId();
                newSystemId = FingerPrint.GetNewSystemId();
                newSystemIdUniversal = FingerPrint.GetNewSystemId2();
            }
            catch (Exception e)
            {
                IsRegistered = false;
                RemainingDays = 0;
                log.Error("Error while Initializing Register View Model: " + e.Message);
            }
        }

        /// <summary>
        /// Reads and writes the static SolutionCommon flag, so every instance shares the value, and
        /// raises no change notification.
        /// </summary>
        public bool IsDisplayPromotion
        {
            get => Common.SolutionCommon.IsDisplayPromotion; set => Common.SolutionCommon.IsDisplayPromotion = value;
        }

        public string PromotionText1
        {
            get;
            set;
        }
        public string PromotionText2
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the catch block of RegisterProduct and cleared whenever ShowKeyValidationError
        /// becomes false.
        /// </summary>
        public string ActivationErrorMessage
        {
            get => _activationErrorMessage;
            set
            {
                _activationErrorMessage = value;
                OnPropertyChanged("ActivationErrorMessage");
            }
        }

        private SolidColorBrush _freeVersionColumnColor;
        public SolidColorBrush FreeVersionColumnColor { 
            get => _freeVersionColumnColor; 
            set{
                _freeVersionColumnColor = value;
                OnPropertyChanged("FreeVersionColumnColor");
            } 
        }

        private string tickPath;
        public string FreeVersionTickPath { 
            get => tickPath;
            set{
                tickPath = value;
                OnPropertyChanged("FreeVersionTickPath");
            } 
        }

        /// <summary>
        /// Each read builds a new command. UseShellExecute lets the shell open the address with its
        /// default handler; a failure is logged and nothing else happens.
        /// </summary>
        public ICommand OpenAppWebsiteCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => { return true; },
                    CommandAction = () =>
                    {
                        Process p = new Process();
                        try
                        {
                            p.StartInfo.UseShellExecute = true;
                            p.StartInfo.FileName = AppWebsite;
                            p.Start();
                        }
                        catch (Exception e)
                        {
                            log.Error("Error while opening website: " + e.Message);
                        }
                    }
                };
            }
        }

        private List<AppFeature> _aboutBoxPackageDetail;
    
        private bool _showKeyValidationError = false;
        private bool _showEmailValidationError = false;
        /// <summary>
        /// Setting it to true starts a one-shot System.Threading.Timer (5000 ms due time, period 0)
        /// that calls TimerTask, which sets it back to false. Setting it to false clears
        /// ActivationErrorMessage and disposes the current timer.
        /// </summary>
        public bool ShowKeyValidationError
        {
            get => _showKeyValidationError;
            private set
            {
                _showKeyValidationError = value;
                // hideErrorTimer is static, so all instances share one timer reference, and the
                // timer callback runs on a thread-pool thread.
                if (_showKeyValidationError)
                    hideErrorTimer = new System.Threading.Timer(TimerTask, null, 5000, 0);
                else{
                    ActivationErrorMessage = "";
                    if (hideErrorTimer != null)
                        hideErrorTimer.Dispose();
                }
                OnPropertyChanged("ShowKeyValidationError");
                OnPropertyChanged("LicenseKey"); // to Apply style for HighLight Border of TextBox
            }
        }

        private bool _isBusy;
        /// <summary>
        /// RegisterLicenseKeyCommand sets it to true before awaiting RegisterProduct, and the
        /// finally block of RegisterProduct resets it. The back and register commands read it in
        /// CanExecute.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy; private set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Static fields, so they are shared by every RegisterViewModel instance, including the
        /// temporary ones created by SignInViewModel.
        /// </summary>
        private static System.Threading.Timer hideErrorTimer;
        private static System.Threading.Timer refreshFeatureListTimer;

        /// <summary>
        /// Each read also writes the result into AppCommon.IsFreeVersion. Unregistered with a valid
        /// trial gives false; unregistered without a valid trial gives true; registered but expired
        /// gives true.
        /// </summary>
        public bool IsFreeVersion { get {
                bool freeVersion = (!IsTrialValid && IsNotRegistered) || IsLicenseExpired;
                AppCommon.IsFreeVersion = freeVersion;
                return freeVersion;
            } }
        /// <summary>
        /// Paid means registered and not expired. A free or trial status that still carries a key
        /// also counts as paid.
        /// </summary>
        public bool IsPaid
        {
            get
            {
                return IsRegistered && !IsLicenseExpired;
            }
        }

        /// <summary>
        /// Drives EnterProductKeyText: paid users see "Update Product Key", everyone else sees
        /// "Activate Using Product Key".
        /// </summary>
        public bool IsTrialOrFreeVersion { get => IsFreeVersion || IsTrialValid; }
        public string AppWebsite { get => "https://www.product-site.example/"; }


        /// <summary>
        /// Runs the two loaders in order and only then raises notifications, so bindings read the
        /// values the loaders produced.
        /// </summary>
        internal async Task Initialize()
        {
            await LoadAppStoreLicense();
            await RefreshFeaturesList();

            UpdateProperties();
        }

        /// <summary>
        /// IDataErrorInfo object-level error, where null means valid. RegisterLicenseKeyCommand is
        /// enabled only when this returns null or an empty string.
        /// </summary>
        public string Error
        {
            get
            {
                // Reading Error with a blank key also sets ShowKeyValidationError to true, which
                // starts the five-second hide timer.
                if (string.IsNullOrWhiteSpace(LicenseKey)
                        )
                {
                    ShowKeyValidationError = true;
                    return "Error";
                }

                // Validates the email with checkForEmpty set to true, so an empty email also
                // counts as an error.
                if (!string.IsNullOrWhiteSpace(OnValidate("Email")))
                    return "Error";

                return null;
            }
        }

        /// <summary>
        /// While ShowKeyValidationError is true, every column reports its own name as its error,
        /// which marks each bound field invalid. Otherwise only "Email" has rules.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (ShowKeyValidationError)
                    return columnName;
                else
                    return OnValidate(columnName);

            }
        }
        /// <summary>
        /// Returns an empty string for any column other than "Email". For the email it checks for a
        /// blank value first and then matches AppCommon.EmailValidationRagex.
        /// </summary>
        private string OnValidate(string columnName, bool checkForEmpty = true)
        {
            if (columnName == "Email")
            {
                if (checkForEmpty && string.IsNullOrWhiteSpace(Email))
                    return "Email Required";
                else if (!System.Text.RegularExpressions.Regex.IsMatch(Email, AppCommon.EmailValidationRagex))
                    return "Invalid Email ID";
            }

            return string.Empty;
        }

        internal async Task LoadAppStoreLicense()
        {
            await Task.Delay(1);
        }
        /// <summary>
        /// Works only in website builds; other builds return with no change. Online, it applies the
        /// server reply and then writes it back through UpdateRegistryEntries. Any exception in
        /// that path switches to LoadLicenseOffline and applies the result with offline set to
        /// true, which skips the key copy and the plausibility logging and does not write back.
        /// </summary>
        internal async Task RefreshLicenseInfo()
        {
            LicenseInfoResponse resp = new LicenseInfoResponse();

            try
            {
                if(!SolutionCommon.CompileForWebsiteBuild)
                    return;
                resp = await communicator.GetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, string.Empty);
                UpdateLicenseStatus(resp, false);
                UpdateRegistryEntries(resp);
            }
            catch (Exception e)
            {
                log.Error("Error While loading license Info from Server: " + e.Message);
                resp = LoadLicenseOffline();
                UpdateLicenseStatus(resp, true);
            }
        }
        /// <summary>
        /// Rebuilds a status from LicenseEngine and TrialTrackerEngine. Besides filling the
        /// returned response, it sets IsTrialValid, IsLicenseExpired, SubscriptionType and
        /// ServerLicenseKey on this instance directly. Callers pass the result to
        /// UpdateLicenseStatus afterwards.
        /// </summary>
        private LicenseInfoResponse LoadLicenseOffline()
        {
            LicenseInfoResponse resp = new LicenseInfoResponse();
            log.Error("Loading License Info from local resource");
            try
            {
				(resp.has_license_key, resp.license_key) = LicenseEngine.IsLicensed(newSystemId, newSystemIdUniversal);

				(int usedDays, resp.subscription_type, DateTime starttimestamp) = TrialTrackerEngine.GetUsedDays(newSystemId, newSystemIdUniversal);

				// Both flags are reset before the switch, so only the matching case turns one of
				// them on.
				IsTrialValid = false;
                IsLicenseExpired = false;

                // If this assignment throws, code 255 is used, and the switch's default branch
                // then turns it into trial (2).
                try
                {
                    SubscriptionType = resp.subscription_type;
                }
                catch (Exception)
                {
                    SubscriptionType = 255;
                }
                switch(SubscriptionType)
                {
                    case -1: //Lifetime License
                        // -1 is the lifetime marker that OpenTrialWindow and the countdown checks
                        // treat as outside the 0 to 7 day window.
                        resp.remaining_days = -1;
                        ServerLicenseKey = resp.license_key;
                        break;
                    case 0: //Expired License / Free License
                        // The free or expired case marks the license expired with no days left, so
                        // IsFreeVersion becomes true.
                        IsLicenseExpired = true;
                        resp.remaining_days = 0;
                        resp.license_expired = true;
                        ServerLicenseKey = resp.license_key;
                        break;
                    case 1: //1-Year
                        ServerLicenseKey = resp.license_key;
                        // Remaining days are clamped at zero. With 370 days used, 365 - 370 = -5
                        // becomes 0.
                        resp.remaining_days = OneYearLicenseDays - usedDays;
                        if (resp.remaining_days < 0) resp.remaining_days = 0;
                        break;
                    case 2: //Trial
                        // Worked example: a trial started before the cutoff with 20 days used gets
                        // 30 - 20 = 10 days. A later trial with 20 days used gets 15 - 20 = -5,
                        // which is clamped to 0, ends the trial and sets SubscriptionType to 0 on
                        // this instance.
                        IsTrialValid = true;
                        int _tmpMaxTrialDays = MaxTrialDays;
                        if(starttimestamp < BuildReleaseDate)
                        {
                            _tmpMaxTrialDays = MaxTrialDays_Old;
                        }
                        resp.remaining_days =  _tmpMaxTrialDays - usedDays;
                        if (resp.remaining_days < 0)
                        {
                            resp.remaining_days = 0;
                            IsTrialValid = false;
                            // Only the instance property changes here; resp.subscription_type
                            // keeps the value read from TrialTrackerEngine.
                            SubscriptionType = 0;
                        }
                        break;
                    case 3: //3-years
                        resp.remaining_days = ThreeYearsLicenseDays - usedDays;
                        if (resp.remaining_days < 0) resp.remaining_days = 0;
                        ServerLicenseKey = resp.license_key;
                        break;
                    default: // 255
                        // Any other code, 255 included, is treated as a trial. Only the instance
                        // property changes, and the values are logged.
                        SubscriptionType = 2;
                        log.Error($"Undefined License. --SubsType:{SubscriptionType} --IsReg:{IsRegistered} --RemDays:{RemainingDays} --LicExp:{IsLicenseExpired} --ExpDt:{ExpiryDate} --TrSt:{resp.trial_start_time} --RegTm:{resp.register_time}");
                        break;
                }
                // The expiry date comes from TrialTrackerEngine for every type.
                resp.expiry_date = TrialTrackerEngine.GetExpiryDate();
            }
            catch (Exception le)
            {
                // If any local read throws, a fresh trial is returned: no key, MaxTrialDays (15)
                // days left, start time now, expiry DateTime.MinValue, and a message stating the
                // days left.
                resp.has_license_key = false;
                resp.expiry_date = DateTime.MinValue;
                resp.license_expired = false;
                resp.remaining_days = MaxTrialDays;
                resp.trial_start_time = DateTime.Now;
                SubscriptionType = 2;
                resp.subscription_type = 2;
                resp.message = $"Your trial period has been started. {MaxTrialDays} days are left.";

                log.Error("Error while loading Local License info: " + le.Message);
            }
            return resp;
        }

        internal async Task RefreshFeaturesList()
        {
        }

        internal void RefreshPackageListProperty()
        {
            OnPropertyChanged("AboutBoxPackageDetail");
        }

        /// <summary>
        /// Raises change notifications in bulk for display properties that are computed or set
        /// without notifying. Call it after UpdateLicenseStatus so that texts such as
        /// NotificationText and TrialBoxText are read again with the new state.
        /// </summary>
        internal void UpdateProperties()
        {
            if (IsFreeVersion)
            {
                FreeVersionTickPath = @"..\Images\small_tick_white.png";
                FreeVersionColumnColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }
            else
            {
                FreeVersionTickPath = @"..\Images\small_tick_white.png";
                FreeVersionColumnColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }
            OnPropertyChanged("TrialBoxText");
            OnPropertyChanged("RemainingDays");
            OnPropertyChanged("Version");
            OnPropertyChanged("VersionType");
            OnPropertyChanged("Version_Statusbar");
            OnPropertyChanged("VersionType_Statusbar");
            OnPropertyChanged("NotificationText");
            OnPropertyChanged("ServerLicenseKey");
            OnPropertyChanged("IsPaid");
            OnPropertyChanged("IsFreeVersion");
            OnPropertyChanged("IsTrialValid");
            OnPropertyChanged("IsTrialOrFreeVersion");
        }

        /// <summary>
        /// Writes the key through LicenseEngine, or unregisters when the response has no key. It
        /// then records the start time, the current time, the expiry date and the subscription type
        /// through TrialTrackerEngine.
        /// </summary>
        internal void UpdateRegistryEntries(LicenseInfoResponse trialResponse)
        {
            if (trialResponse.license_key != null)
                LicenseEngine.RegisterWithKey(trialResponse.license_key, newSystemIdUniversal);
            else
                LicenseEngine.UnregisterKey();

            // _licenseStartTime and ExpiryDate are set by UpdateLicenseStatus, so that method has
            // to run first on this instance. Otherwise DateTime.MinValue and a stale expiry date
            // are written.
            TrialTrackerEngine.UpdateRegistryEntries(_licenseStartTime, DateTime.Now, ExpiryDate, newSystemIdUniversal, trialResponse.subscription_type);
        }

        /// <summary>
        /// Stays DateTime.MinValue until UpdateLicenseStatus runs.
        /// </summary>
        private DateTime _licenseStartTime = DateTime.MinValue;
        /// <summary>
        /// Applies a status response to this instance and to the shared SolutionCommon fields. A
        /// null response changes nothing. The offline flag only suppresses the key copy and the
        /// plausibility logging, and every branch still applies the state it was given.
        /// </summary>
        internal void UpdateLicenseStatus(LicenseInfoResponse trialResponse, bool offline)
        {
            if (trialResponse != null)
            {
                // Offline, LicenseKey keeps its previous value, and the stored key is not read
                // back into it.
                if (!offline && trialResponse.has_license_key){
                    ServerLicenseKey = trialResponse.license_key;
                    LicenseKey = trialResponse.license_key;
                }   
                Email = trialResponse.email;
                RemainingDays = trialResponse.remaining_days;
                IsRegistered = trialResponse.has_license_key;
                IsLicenseExpired = trialResponse.license_expired;
                ExpiryDate = trialResponse.expiry_date;
                // Reset here because only the trial case and the default case set it to true
                // again.
                IsTrialValid = false;
                
                string dayStr = (RemainingDays == 1) ? string.Empty : "s";
                // This trial label stays only for unknown codes; every listed case replaces it.
                string _tmpLicTyp = $"(Trial Subscription {RemainingDays} Day{dayStr} Left)";
                switch (trialResponse.subscription_type)
                {
                    case -1: //Lifetime
                        SubscriptionType = -1;
                        _tmpLicTyp = "(Lifetime Paid Subscription)";
                        if(!offline){
                            // A lifetime reply is expected to be registered, unexpired and to
                            // carry RemainingDays -1. Any mismatch is logged only.
                            if(IsLicenseExpired || !IsRegistered || (RemainingDays != -1)){
                                log.Error($"Invalid License status from server. --LicStatus:{SubscriptionType} --SubType2:{trialResponse.subscription_type} --HasLicKey:{trialResponse.has_license_key} --IsReg:{IsRegistered} --RemDays:{RemainingDays} --LicExp:{IsLicenseExpired} --ExpDt:{ExpiryDate} --TrSt:{trialResponse.trial_start_time} --RegTm:{trialResponse.register_time}");
                            }
                        }
                        break;
                    case 0:
                        SubscriptionType = 0;
                        _tmpLicTyp = "(Free Subscription";
                        // The label gets a period only when the call succeeded, the license is not
                        // expired and no days are left, giving "(Free Subscription.)"; otherwise
                        // it is "(Free Subscription)".
                        if (trialResponse.success && !IsLicenseExpired && RemainingDays == 0){
                            _tmpLicTyp += ".";
                        }
                        _tmpLicTyp += ")";
                        if(!offline){
                            string _exceptionMsg = $"Invalid License status from server. --LicStatus:{SubscriptionType} --SubType2:{trialResponse.subscription_type} --ExpDt:{ExpiryDate} --TrSt:{trialResponse.trial_start_time} --RegTm:{trialResponse.register_time}";
                            // l records the base message length. The log entry is written only if
                            // one of the checks below appended detail, for example RemainingDays
                            // 3, or an expired reply without a key.
                            int l = _exceptionMsg.Length;
                            if(RemainingDays > 0)
                                _exceptionMsg += $" --RemDays:{RemainingDays} ";
                            if(trialResponse.license_expired && !trialResponse.has_license_key)
                                _exceptionMsg += $" --IsRgstrd:{trialResponse.has_license_key} --IsExpired:{trialResponse.license_expired}";
                            if(_exceptionMsg.Length > l)
                                log.Error(_exceptionMsg);                            
                        }
                        break;
                    case 1:
                        SubscriptionType = 1;
                        // Inside the 0 to 7 day window a countdown is shown. Otherwise the expiry
                        // date is formatted with the full month name, then day and year separated
                        // by slashes.
                        if (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0){
                            _tmpLicTyp = $"(Annual Subscription will expire in {RemainingDays} day{dayStr})";
                        }else{
                            _tmpLicTyp = "(Annual Subscription - Expires on " + ExpiryDate.ToString("MMMM/dd/yyyy") + ")";
                        } 
                        if(!offline){
                            // An annual reply is logged as implausible if it is expired,
                            // unregistered, or has RemainingDays outside 0 to 365.
                            if(IsLicenseExpired || !IsRegistered || RemainingDays < 0 || RemainingDays > OneYearLicenseDays){
                                log.Error($"Invalid License status from server. --LicStatus:{SubscriptionType} --SubType2:{trialResponse.subscription_type} --HasLicKey:{trialResponse.has_license_key} --IsReg:{IsRegistered} --RemDays:{RemainingDays} --LicExp:{IsLicenseExpired} --ExpDt:{ExpiryDate} --TrSt:{trialResponse.trial_start_time} --RegTm:{trialResponse.register_time}");
                            }
                        }
                        break;
                    case 2:
                        SubscriptionType = 2;
                        // The trial case is one of only two places that make IsTrialValid true,
                        // which then sends the precedence chain below to LicenseStatus.Trial.
                        IsTrialValid = true;
                        _tmpLicTyp = $"(Trial Subscription will expire in {RemainingDays} day{dayStr})";
                        if(!offline){
                            // A trial reply is logged when it carries a registration or when
                            // RemainingDays falls outside 0 to MaxTrialDays.
                            if(IsRegistered || RemainingDays < 0 || RemainingDays > MaxTrialDays || RemainingDays > MaxTrialDays_Old){
                                log.Error($"Invalid License status from server. --LicStatus:{SubscriptionType} --SubType2:{trialResponse.subscription_type} --HasLicKey:{trialResponse.has_license_key} --IsReg:{IsRegistered} --RemDays:{RemainingDays} --LicExp:{IsLicenseExpired} --ExpDt:{ExpiryDate} --TrSt:{trialResponse.trial_start_time} --RegTm:{trialResponse.register_time}");
                            }
                        }
                        break;
                    case 3:
                        SubscriptionType = 3;
                        if (RemainingDays <= DaysToShowLicenseExpireNotification && RemainingDays >= 0){
                            _tmpLicTyp = $"(Triennial Subscription will expire in {RemainingDays} day{dayStr})";
                        }else{
                            _tmpLicTyp = "(Triennial Subscription - Expires on " + ExpiryDate.ToString("MMMM/dd/yyyy") + ")";
                        }
                        if(!offline){
                            // A triennial reply is logged if it is expired, unregistered, or has
                            // RemainingDays outside 0 to 1095.
                            if(IsLicenseExpired || !IsRegistered || RemainingDays < 0 || RemainingDays > ThreeYearsLicenseDays){
                                log.Error($"Invalid License status from server. --LicStatus:{SubscriptionType} --SubType2:{trialResponse.subscription_type} --HasLicKey:{trialResponse.has_license_key} --IsReg:{IsRegistered} --RemDays:{RemainingDays} --LicExp:{IsLicenseExpired} --ExpDt:{ExpiryDate} --TrSt:{trialResponse.trial_start_time} --RegTm:{trialResponse.register_time}");
                            }
                        }
                        break;
                    default:
                        // An unknown code is treated as a trial, and the shared status is set to
                        // Trial right away. The chain below sets it to Trial again unless the
                        // license is expired.
                        SubscriptionType = 2;
                        SolutionCommon.SubscriptionType = LicenseStatus.Trial;
                        IsTrialValid = true;
                        log.Error($"Undefined License. --SubsType4mSrvr:{trialResponse.subscription_type} --IsReg:{IsRegistered} --RemDays:{RemainingDays} --LicExp:{IsLicenseExpired} --ExpDt:{ExpiryDate} --TrSt:{trialResponse.trial_start_time} --RegTm:{trialResponse.register_time}");
                        break;
                }

                // A registered license dates from its registration time, and anything else dates
                // from its trial start time.
                _licenseStartTime = IsRegistered ? trialResponse.register_time:  trialResponse.trial_start_time ;

                // Adds one period online and two offline. For example, a lifetime license produces
                // "(Lifetime Paid Subscription)." online and "(Lifetime Paid Subscription).."
                // offline.
                SolutionCommon.ProductVersionType = _tmpLicTyp + "." + (offline ? "." : "");
                // With no key entered, "Trial" is stored in place of an empty key.
                SolutionCommon.LicenseKey = string.IsNullOrEmpty(LicenseKey) ? "Trial" : LicenseKey; 
                SolutionCommon.Email = Email;
                SolutionCommon.ActivatedOn = _licenseStartTime.ToShortDateString() ;
                SolutionCommon.licenseExpireTime = ExpiryDate.ToShortDateString();

                // Shared status by precedence: expired first, then neither trial nor paid, then
                // trial, then the paid code. An unregistered free reply becomes Expired. A
                // registered annual reply becomes AnnualLicense. A registered free reply that is
                // not expired matches no branch and keeps the previous shared status.
                if (IsLicenseExpired) {
                    SolutionCommon.SubscriptionType = LicenseStatus.Expired;
                    SolutionCommon.UpdateImagePath = @"../images/roundred.png";
                    return;
                }
                if (!IsTrialValid && !IsPaid){
                    SolutionCommon.SubscriptionType = LicenseStatus.Expired;
                    SolutionCommon.UpdateImagePath = @"../images/roundred.png";
                    return;
                }
                if (IsTrialValid) {
                    SolutionCommon.SubscriptionType = LicenseStatus.Trial;
                    SolutionCommon.UpdateImagePath = @"../images/roundgreentick.png";
                    return;
                }
                if (trialResponse.subscription_type == 1) {
                    SolutionCommon.SubscriptionType = LicenseStatus.AnnualLicense;
                    SolutionCommon.UpdateImagePath = @"../images/roundgreentick.png";
                    return;
                }
                if (trialResponse.subscription_type == 3) {
                    SolutionCommon.SubscriptionType = LicenseStatus.ThreeYearsSubscription;
                    SolutionCommon.UpdateImagePath = @"../images/roundgreentick.png";
                    return;
                }
                if (trialResponse.subscription_type == -1) {
                    SolutionCommon.SubscriptionType = LicenseStatus.LifetimeLicensed;
                    SolutionCommon.UpdateImagePath = @"../images/roundgreentick.png";
                }
            }
        }
        public bool DialogResult { get; internal set; }

        /// <summary>
        /// Runs once on the timer's thread-pool thread five seconds after the error was shown.
        /// Clearing the flag also clears the message and disposes the timer.
        /// </summary>
        private void TimerTask(Object timerState)
        {
            ShowKeyValidationError = false;
        }
        private async void RefreshFeatureTimerTask(Object timerState)
        {
            await RefreshFeaturesList();
        }
        /// <summary>
        /// Hides, rather than closes, the last visible window in Application.Current.Windows order
        /// and keeps a reference to it in lastClosedWindow. When no window is visible, nothing
        /// happens.
        /// </summary>
        private void CloseWindow()
        {
            Window lastWindow = System.Windows.Application.Current.Windows
                                         .OfType<Window>()
                                         .Reverse() /// Choosing the window on Top as last Window
                                         .FirstOrDefault(x => x.Visibility == Visibility.Visible);

            if (lastWindow != null)
            {
                lastClosedWindow = lastWindow;
                lastWindow.Visibility = Visibility.Collapsed;
            }
        }
        Window lastClosedWindow;

        /// <summary>
        /// Validates the key with the server, registers it locally, reloads status and notifies
        /// bindings. The window closes and the about box opens only if the product is no longer
        /// free.
        /// </summary>
        private async Task RegisterProduct(string p)
        {
            try
            {
                bool isValid = await communicator.ValidateLicenseKey(p, Email, newSystemIdUniversal);

                if (isValid)
                {
                    LicenseEngine.RegisterWithKey(p, newSystemIdUniversal);
                    // In builds where RefreshLicenseInfo returns early, the state does not change,
                    // so an instance that was free stays free and the else branch shows the error.
                    await RefreshLicenseInfo();
                    UpdateProperties();
                    if (!IsFreeVersion)
                    {
                        CloseWindow();
                        AppCommon.OpenAboutBox();
                    }
                    else
                    {
                        ShowKeyValidationError = true;
                    }
                }
                else
                {
                    // Thrown so that the invalid-key case reaches the catch block below and shows
                    // its message.
                    throw new SmartText.Common.InvalidKeyException("Product activation failed: Please enter valid key");
                }
            }

            catch (Exception e)
            {
                // Exact type comparisons, so a subclass of these exceptions gets the generic
                // "Please try again" message.
                if (e.GetType() == typeof(NoInternetException))
                {
                    ActivationErrorMessage = "Product activation failed: Timeout or No internet";
                }
                else if (e.GetType() == typeof(SmartText.Security.InvalidKeyException) || e.GetType() == typeof(SmartText.Common.InvalidKeyException))
                {
                    ActivationErrorMessage = e.Message;
                }
                else
                {
                    ActivationErrorMessage = "Product activation failed: Please try again";
                }
                // Showing the error starts the five-second timer that clears the message again.
                ShowKeyValidationError = true;

                // The log entry includes the stack trace and the inner message, which the user
                // does not see.
                string msg = e.Message;
                msg += Environment.NewLine + "Trace: " + e.StackTrace;

                if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
                {
                    msg += Environment.NewLine + "Inner: " + e.InnerException.Message;
                }
                log.Error(msg);
            }
            finally
            {
                // Pairs with the IsBusy = true set in RegisterLicenseKeyCommand, so the buttons
                // are enabled again after both success and failure.
                IsBusy = false;
            }
        }

        public ICommand OpenEnterKeyWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => { return true; },
                    CommandAction = () =>
                    {
                        // Clears any earlier error before the modal key window opens. The main
                        // window gets its blur effect first, and ShowDialog blocks until the key
                        // window closes.
                        ShowKeyValidationError = false;
                        ((WndMain)AppCommon.ServiceProvider.GetService(typeof(WndMain))).ApplyBlurEffect(true);
                        ((WndEnterProductKey)AppCommon.ServiceProvider.GetService(typeof(WndEnterProductKey))).ShowDialog();
                    }
                };
            }
        }

        public string EnterProductKeyText
        {
            get
            {
                if (!IsTrialOrFreeVersion)
                    return "Update Product Key";
                else
                    return "Activate Using Product Key";
            }
        }

        public ICommand OpenViewKeyWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => { return true; },
                    CommandAction = () =>
                    {
                        // Hides the topmost visible window first, so the key window replaces it
                        // instead of stacking over it.
                        CloseWindow();
                        var window = (WndEnterProductKey)AppCommon.ServiceProvider.GetService(typeof(WndEnterProductKey));
                        ((WndMain)AppCommon.ServiceProvider.GetService(typeof(WndMain))).ApplyBlurEffect(true);
                        window.ShowDialog();
                    }
                };
            }
        }

        public ICommand BackButtonOnEnterKeyWindowCommand
        {
            get
            {

                return new DelegateCommand
                {
                    CanExecuteFunc = () => { return !IsBusy; },
                    CommandAction = () =>
                    {
                        CloseWindow();
                        ShowKeyValidationError = false;
                    }
                };
            }
        }

        public ICommand RegisterLicenseKeyCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandActionParameterized = async p =>
                    {
                        // Checked again inside the action because a DelegateCommand may run
                        // without CanExecute being re-queried. A null or empty parameter is
                        // ignored.
                        if (IsBusy)
                            return;
                        if (p != null && !string.IsNullOrEmpty(p.ToString()))
                        {
                            // The error is cleared and the busy flag set before the await, and
                            // RegisterProduct resets the busy flag when it finishes.
                            ShowKeyValidationError = false;
                            IsBusy = true;
                            await RegisterProduct(p.ToString());
                        }
                    },
                    CanExecuteFunc = () => { return !IsBusy && string.IsNullOrEmpty(Error); }
                };
            }
        }

        public ICommand ShowFeedBackWindowCommand { get => new DelegateCommand
            { 
                CanExecuteFunc = () => { 
                    return true; 
                }, 
                CommandAction = () => 
                { 
                    AppCommon.OpenFeedbackWindow();
                } 
            }; }


        /// <summary>
        /// Assigned in GetAppRegistrationStatus and used as the owner of the sign-in window. It
        /// stays null until that method has shown the options dialog.
        /// </summary>
        private WndSignInOptions signInOptWnd;

        public ICommand ShowActivationActionWindowCommand { get => new DelegateCommand { 
                CanExecuteFunc = () => { return true; }, 
                CommandActionParameterized = async (parameter) => 
                { 
                    // A null parameter opens the trial-start mode. Any other parameter is
                    // converted with Convert.ToInt32, so non-numeric text throws FormatException.
                    WndType = (parameter == null) ? (int)Constants.ACTIVATE_START_TRAIL_WND : Convert.ToInt32(parameter.ToString());
                    
                    WndSignIn _wndSignIn = new();
                    // The new window's DataContext must be a SignInViewModel; ApplySettings sets
                    // up its layout before the window is shown modally.
                    RegisterViewModel.SignInViewModel signInVM = (RegisterViewModel.SignInViewModel)_wndSignIn.DataContext;
                    signInVM.ApplySettings(WndType);
                    
                    try
                    {
                        signInVM.cancellationTokenSource.Cancel();
                    }
                    catch(Exception)
                    {

                    }

                    _wndSignIn.Owner = signInOptWnd;
                    _wndSignIn.ShowDialog();
                } 
        }; }
        public int WndType = (int)Constants.ACTIVATE_BY_PRODUCTKEY_WND;
        /// <summary>
        /// Returns true when a REGISTERED or NOT_REQUIRED status was applied, or when the sign-in
        /// options dialog returns true. Returns false when the server fails and there is no usable
        /// local tracker record. Returns null when the dialog is cancelled, the status is
        /// unrecognized, or an unexpected error occurs.
        /// </summary>
        internal async Task<bool?> GetAppRegistrationStatus()
        {
            try
            {
                bool isOffline = false;
                LicenseInfoResponse loginResp = new() ;
                try{
                    LicenseInfoResponse sw_LoginResp = await communicator.SWGetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, string.Empty);
                    // The first endpoint's reply is used only when it reports a paid type (-1, 1
                    // or 3). Any other reply triggers the second status call, whose answer is used
                    // instead.
                    if(sw_LoginResp.subscription_type == -1 || sw_LoginResp.subscription_type == 1 || sw_LoginResp.subscription_type == 3){
                        loginResp = sw_LoginResp;
                    }else{
                        loginResp = await communicator.GetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, string.Empty);
                    }
                    log.Debug($"RegStatus4mSrvr: {loginResp.app_status}:{loginResp.subscription_type}");
                    // The tracker record is refreshed from every successful online reply, before
                    // the status is checked.
                    TrialTrackerEngine.UpdateRegistry_UserTracker(newSystemIdUniversal, loginResp.email, loginResp.app_status);
                }
                catch (Exception e)
                {
                    log.Error("Error While loading RegStatus from Server: " + e.Message);

                    var (_tmpInstID, _email, _appstatus) = TrialTrackerEngine.ReadRegistry_UserTracker(newSystemIdUniversal);
                    isOffline = true;
                    // The offline fallback needs a stored status and a stored identifier that
                    // matches the current universal identifier, ignoring case. Otherwise an error
                    // is shown and false is returned.
                    if (string.IsNullOrWhiteSpace(_appstatus) || (!(_tmpInstID.ToLower().Equals(newSystemIdUniversal.ToLower())))){
                        AppCommon.ShowMessage(Constants.LicenseInfoReadError, SmartText.Views.MessageBoxImage.Error, true);
                        return false;
                    }else{
                        // The status is rebuilt from local data, with the app status and email
                        // taken from the tracker record.
                        loginResp = LoadLicenseOffline();
                        loginResp.app_status = _appstatus.ToString();
                        loginResp.email = _email.ToString();
                    }
                }

                // These two statuses mean the user still has to sign in or start a trial, so the
                // options dialog is shown. A false or null dialog result falls through to return
                // null.
                if (loginResp.app_status.Equals(AppStatus.REQUIRED_INIT.ToString()) || loginResp.app_status.Equals(AppStatus.REQUIRED_WAITING.ToString()))
                {
                    signInOptWnd = new();
                    bool? res = signInOptWnd.ShowDialog();
                    if (res.GetValueOrDefault()){
                        return true;
                    }
                }
                else if (loginResp.app_status.Equals(AppStatus.NOT_REQUIRED.ToString()) || loginResp.app_status.Equals(AppStatus.REGISTERED.ToString()))
                {
                    // Applies the status with the offline flag, and writes tracker and license
                    // records only when the data came from the server.
                    UpdateLicenseStatus(loginResp, isOffline);
                    if(!isOffline){
                        TrialTrackerEngine.UpdateRegistry_UserTracker(newSystemIdUniversal, loginResp.email, loginResp.app_status);
                        UpdateRegistryEntries(loginResp);
                    }
                    return true;
                    
                }
            }
            catch (Exception e)
            {
                // Any failure outside the inner server block, for example a null app_status, shows
                // the read error and returns null.
                log.Error("Error While loading LicStatus from Server: " + e.Message);

                AppCommon.ShowMessage(Constants.LicenseInfoReadError, SmartText.Views.MessageBoxImage.Error, true);
            }
            return null;
        }
        /// <summary>
        /// Backs one sign-in window. WndType selects the mode, the Apply methods reset the layout
        /// for that mode, Error decides whether the main button is enabled, and
        /// StartFreeTrialCommand performs the mode's server action.
        /// </summary>
        public class SignInViewModel : BaseViewModel, IDataErrorInfo
        {
            /// <summary>
            /// Filled from a login reply that lists two or more keys; the user picks one in
            /// key-selection mode.
            /// </summary>
            private string[] productKeysList;
            private bool isSuccess=false;
            private bool CanStartFreeVersion = false;
            private bool applyTabIndexSetting = false;
            private bool isEmailForTrialStartSentSuccess = false;
            /// <summary>
            /// Raised true and then false in login setup, so it produces two notifications without
            /// staying set.
            /// </summary>
            private bool clearPasswordField = false;
            private string registerStatusText;
            private double windowHeight;
            private Brush registerStatusForground;
            private bool productKeysListPanelVisibility;
            private bool productKeyPanelVisibility;
            private bool passwordPanelVisibility;
            private bool emailPanelVisibility;

            const string _StartTrialHeading = "Start your Free Trial!";
            string _StartTrialDesc = "Please enter a valid email to start your free trial";
            const string _ActivateByProductKeyHeading = "Activate Using Product Key";
            string _ActivateByProductKeyDesc = "Please enter a valid product key & email to activate.";
            const string _ActivateBySigninHeading = "Login to your Account";
            string _ActivateBySigninDesc = "Login to your account to start using Smart Windows.";

            APICommunicator communicator;
            private string systemId;
            private string newSystemId;
            private string newSystemIdUniversal;

            /// <summary>
            /// The last status response fetched by StartFreeTrialCommand. The polling loop replaces
            /// it on each request.
            /// </summary>
            internal LicenseInfoResponse resp;
            /// <summary>
            /// Session token from a login reply. It is kept so that the key-selection request can
            /// send it in place of the email and password.
            /// </summary>
            private string token;
            private string heading = "";
            private string desc = "";
            private string emailid = "";
            private string productKey = "";
            private string actionButtonTxt = "";
            private readonly NLog.Logger log;
            private string selectedLicKey = "";
            private int txtDescriptionRowHeight = 40;
            private string rowStatusLabelHeight = "auto";
            private bool isProcessCompleted = true;
            private System.Windows.Visibility isVisibleBackButton = System.Windows.Visibility.Hidden;
            private int mainButtonWidth = 348;
            /// <summary>
            /// Replaced as a whole by the setter. Changes made inside the same SecureString raise
            /// no notification.
            /// </summary>
            private System.Security.SecureString password = new SecureString();
            private Visibility regProgressBarVisibility = Visibility.Collapsed;
            public int WndType = (int)Constants.ACTIVATE_START_TRAIL_WND;
            /// <summary>
            /// Replaced when email polling starts. Cancelling it ends the polling loop.
            /// </summary>
            internal CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            /// <summary>
            /// Unlike the outer constructor, this one has no try block, so a failure to read an
            /// identifier propagates to whoever creates the view model.
            /// </summary>
            public SignInViewModel()
            {
                systemId = FingerPrint.GetSystemId();
                newSystemId = FingerPrint.GetNewSystemId();
                newSystemIdUniversal = FingerPrint.GetNewSystemId2();
                communicator = new APICommunicator(Constants.APIBaseURL);
                log = NLog.LogManager.GetCurrentClassLogger();
            }

            /// <summary>
            /// Stores the type even when it is unknown, in which case the layout is left as it was.
            /// Key-selection mode is not reached through here; only ApplySelectProductKeySetting
            /// sets it.
            /// </summary>
            internal void ApplySettings(int _wndType)
            {

                WndType = _wndType;
                switch (WndType)
                {
                    case (int)Constants.ACTIVATE_BY_PRODUCTKEY_WND:
                            ApplyActivateByProductKeySetting();
                            break;
                    case (int)Constants.ACTIVATE_BY_LOGIN_WND:
                            ApplyActivateByLoginSetting();
                            break;
                    case (int)Constants.ACTIVATE_START_TRAIL_WND:
                            ApplyTrailStartSetting();
                            break;
                    default:
                            break;
                }
            }

            /// <summary>
            /// Trial mode shows only the email panel and uses a 340-unit window.
            /// </summary>
            private void ApplyTrailStartSetting()
            {
                TxtHeading = _StartTrialHeading;
                TxtDescription = _StartTrialDesc;
                TxtDescriptionRowHeight = 40;
                RowStatusLabelHeight = "auto";
                ProductKeyPanelVisibility = false;
                PasswordPanelVisibility = false;
                ProductKeysListPanelVisibility = false;
                EmailPanelVisibility = true;
                SetStatusTextWithFgColor(string.Empty, System.Windows.Media.Brushes.White);
                ActionButtonTxt = "Start your Free Trial";
                EmailId = string.Empty;
                WindowHeight = 340;
                RegProgressBarVisibility = Visibility.Hidden;
                IsApplyTabIndexSetting = true;
                IsVisibleBackButton = Visibility.Hidden;
                MainButtonWidth = 348;
            }
            /// <summary>
            /// Product-key mode shows the key and email panels, clears both values, and uses a
            /// 420-unit window.
            /// </summary>
            private void ApplyActivateByProductKeySetting()
            {
                TxtHeading = _ActivateByProductKeyHeading;
                TxtDescription = _ActivateByProductKeyDesc;
                TxtDescriptionRowHeight = 40;
                RowStatusLabelHeight = "auto";
                ProductKeyPanelVisibility = true;
                PasswordPanelVisibility = false;
                ProductKeysListPanelVisibility = false;
                EmailPanelVisibility = true;
                SetStatusTextWithFgColor(string.Empty, System.Windows.Media.Brushes.White);
                ActionButtonTxt = "Activate Now";
                LicKey = string.Empty;
                EmailId = string.Empty;
                WindowHeight = 420;
                RegProgressBarVisibility = Visibility.Hidden;
                IsApplyTabIndexSetting = true;
                IsVisibleBackButton = Visibility.Hidden;
                MainButtonWidth = 348;
            }
            private void ApplyActivateByLoginSetting()
            {
                // Pulsed from true to false around the layout changes, so a view watching it sees
                // a true notification followed by a false one.
                ClearPasswordField = true;
                TxtHeading = _ActivateBySigninHeading;
                TxtDescription = _ActivateBySigninDesc;
                TxtDescriptionRowHeight = 40;
                RowStatusLabelHeight = "auto";
                ProductKeyPanelVisibility = false;
                PasswordPanelVisibility = true;
                ProductKeysListPanelVisibility = false;
                EmailPanelVisibility = true;
                SetStatusTextWithFgColor(string.Empty, System.Windows.Media.Brushes.White);
                ActionButtonTxt = "Login";
                EmailId = string.Empty;
                WindowHeight = 420;
                RegProgressBarVisibility = Visibility.Hidden;
                IsApplyTabIndexSetting = true;
                IsVisibleBackButton = Visibility.Hidden;
                MainButtonWidth = 348;
                ClearPasswordField = false;
            }
            /// <summary>
            /// Sets WndType itself, shows only the key list, collapses the description and status
            /// rows to 0, shows the back button and narrows the main button to 128.
            /// </summary>
            private void ApplySelectProductKeySetting()
            {
                WndType = (int)Constants.SELECT_PRODUCT_KEY_WND;
                TxtHeading = "Choose Product Key";
                TxtDescription = _ActivateBySigninDesc;
                TxtDescriptionRowHeight = 0;
                ProductKeyPanelVisibility = false;
                PasswordPanelVisibility = false;
                ProductKeysListPanelVisibility = true;
                EmailPanelVisibility = false;
                SetStatusTextWithFgColor(string.Empty, System.Windows.Media.Brushes.White);
                ActionButtonTxt = "Continue";
                // Set after SetStatusTextWithFgColor, which reopens the status row as "auto", so
                // the row stays collapsed in this mode.
                RowStatusLabelHeight = "0";
                WindowHeight = 310;
                RegProgressBarVisibility = Visibility.Hidden;
                IsApplyTabIndexSetting = true;
                IsVisibleBackButton = Visibility.Visible;
                MainButtonWidth = 128;
            }
            public bool IsProcessCompleted
            {
                get => isProcessCompleted;
                set
                {
                    isProcessCompleted = value;
                    OnPropertyChanged("IsProcessCompleted");
                }
            }

            /// <summary>
            /// Notifies only when the value actually changes. Becoming true also sets DialogResult
            /// to true, and nothing here sets it back to false.
            /// </summary>
            public bool IsRegisterSuccess
            {
                get => isSuccess;
                set
                {
                    if(isSuccess != value)
                    {
                        isSuccess = value;
                        if (isSuccess)
                            DialogResult = true;
                        OnPropertyChanged("IsRegisterSuccess");
                    }
                }
            }

            public bool IsApplyTabIndexSetting
            {
                get => applyTabIndexSetting;
                set{
                    applyTabIndexSetting = value;
                    OnPropertyChanged("IsApplyTabIndexSetting");
                }
            }

            public bool IsEmailForTrialStartSentSuccess 
                        { 
                            get => isEmailForTrialStartSentSuccess;
                            set
                            {
                                isEmailForTrialStartSentSuccess = value;
                                OnPropertyChanged("IsEmailForTrialStartSentSuccess");
                            }
                        }

            public bool DialogResult { get; private set; }
            public string RegisterStatusText
            {
                get => registerStatusText;
                set
                {
                    registerStatusText = value;
                    OnPropertyChanged("RegisterStatusText");
                }
            }
            public Brush RegisterStatusForground
            {
                get => registerStatusForground;
                set
                {
                    registerStatusForground = value;
                    OnPropertyChanged("RegisterStatusForground");
                }
            }

            public Visibility RegProgressBarVisibility
            {
                get => regProgressBarVisibility;
                set
                {
                    regProgressBarVisibility = value;
                    OnPropertyChanged("RegProgressBarVisibility");
                }
            }

            public double WindowHeight
            {
                get => windowHeight;
                set
                {
                    windowHeight = value;
                    OnPropertyChanged("WindowHeight");
                }
            }

            public string EmailId
            {
                get => emailid;
                set
                {
                    emailid = value;
                    OnPropertyChanged("EmailId");
                    OnPropertyChanged("Error");
                }
            }
            /// <summary>
            /// Same normalization as the outer LicenseKey: "ab-cd-efghij" becomes "abcdefghij",
            /// splits into two full groups and is stored as "ABCDE-FGHIJ". The value must not be
            /// null.
            /// </summary>
            public string LicKey
            {
                get => productKey;
                set
                {
                    productKey = value.Replace("-", "");
                    List<string> subStringLicenseKey = new List<string>();
                    int i = 0;
                    for (; i + 5 <= productKey.Length; i += 5)
                    {
                        subStringLicenseKey.Add(productKey.Substring(i, 5));
                    }
                    if (productKey.Length % 5 != 0)
                        subStringLicenseKey.Add(productKey.Substring(i, productKey.Length % 5));
                    productKey = string.Empty;
                    for (int j = 0; j < subStringLicenseKey.Count - 1; j++)
                    {
                        productKey += subStringLicenseKey[j] + "-";
                    }

                    if (subStringLicenseKey.Count > 0)
                        productKey += subStringLicenseKey[subStringLicenseKey.Count - 1];
                    productKey = productKey.ToUpper();

                    OnPropertyChanged("LicKey");

                    OnPropertyChanged("Error");
                }
            }

            /// <summary>
            /// Raises neither its own name nor Error, so the enabled state of the Continue button
            /// in selection mode changes only when the command's CanExecute is queried again.
            /// </summary>
            public string SelectedLicKey
            {
                get => selectedLicKey;
                set
                {
                    selectedLicKey = value;
                }
            }

            public string[] ProductKeysList
            {
                get => productKeysList;
                set
                {
                    productKeysList = value;
                    OnPropertyChanged("ProductKeysList");
                }
            }


            public System.Security.SecureString Password
            {
                get => password;
                set
                {
                    password = value;
                    OnPropertyChanged("Password");
                    OnPropertyChanged("Error");
                }
            }

            public string TxtHeading
            {
                get => heading;
                set
                {
                    heading = value;
                    OnPropertyChanged("TxtHeading");
                }
            }
            public string TxtDescription
            {
                get => desc;
                set
                {
                    desc = value;
                    OnPropertyChanged("TxtDescription");
                }
            }

            public int TxtDescriptionRowHeight
            {
                get => txtDescriptionRowHeight;
                set
                {
                    txtDescriptionRowHeight = value;
                    OnPropertyChanged("TxtDescriptionRowHeight");
                }
            }

            public string RowStatusLabelHeight
            {
                get => rowStatusLabelHeight;
                set
                {
                    rowStatusLabelHeight = value;
                    OnPropertyChanged("rowStatusLabelHeight");
                }
            }
            public string ActionButtonTxt
            {
                get => actionButtonTxt;
                set
                {
                    actionButtonTxt = value;
                    OnPropertyChanged("ActionButtonTxt");
                }
            }
            public bool EmailPanelVisibility
            {
                get => emailPanelVisibility;
                set
                {
                    emailPanelVisibility = value;
                    OnPropertyChanged("EmailPanelVisibility");
                }
            }
            public bool ProductKeysListPanelVisibility
            {
                get => productKeysListPanelVisibility;
                set
                {
                    productKeysListPanelVisibility = value;
                    OnPropertyChanged("ProductKeysListPanelVisibility");
                }
            }
            public bool ProductKeyPanelVisibility
            {
                get => productKeyPanelVisibility;
                set
                {
                    productKeyPanelVisibility = value;
                    OnPropertyChanged("ProductKeyPanelVisibility");
                }
            }
            public bool PasswordPanelVisibility
            {
                get => passwordPanelVisibility;
                set
                {
                    passwordPanelVisibility = value;
                    OnPropertyChanged("PasswordPanelVisibility");
                }
            }

            /// <summary>
            /// Enabled under the same condition as StartFreeTrialCommand: no validation error and
            /// no operation in progress.
            /// </summary>
            public ICommand StartFreeCommand => new DelegateCommand
            {
                CanExecuteFunc = () => { return CanRegister() && IsProcessCompleted; },
                CommandAction = () =>
                {
                }
            };

            public ICommand BackButtonCommand => new DelegateCommand
            {
                CanExecuteFunc = () => { return IsProcessCompleted; },
                CommandAction = () =>
                {
                    // Returns from key selection to the login layout, which clears the email and
                    // pulses the password-clearing flag.
                    ApplySettings((int)Constants.ACTIVATE_BY_LOGIN_WND);
                }
            };

            public ICommand OpenLinkPasswordResetCommand => new DelegateCommand
            {
                CommandAction = async () =>
                {
                    // Opens the address through the shell. A failure is logged only.
                    Process p = new Process();
                    try
                    {
                        p.StartInfo.UseShellExecute = true;
                        p.StartInfo.FileName = Constants.ForgotPasswordUrl;
                        p.Start();
                    }
                    catch (Exception e)
                    {
                        log.Error("Error while opening website: " + e.Message);
                    }
                }
            };

            /// <summary>
            /// Runs the action for the current mode. IsProcessCompleted disables this command and
            /// the back command while it runs, and the finally block below re-enables them.
            /// Exceptions are shown in red and logged.
            /// </summary>
            public ICommand StartFreeTrialCommand => new DelegateCommand
            {
                CanExecuteFunc = () => { return CanRegister() && IsProcessCompleted; },
                CommandAction = async () =>
                {
                    try
                    {
                        IsRegisterSuccess = false;
                        IsProcessCompleted = false;
                        IsEmailForTrialStartSentSuccess = false;
                        RegProgressBarVisibility = Visibility.Visible;
                        switch (WndType)
                        {
                            // Product-key mode: once the key is valid, the status is fetched
                            // again, and only REGISTERED counts as success. Any other outcome
                            // leaves the window open, with progress hidden by the finally block.
                            case (int)Constants.ACTIVATE_BY_PRODUCTKEY_WND:
                                {
                                    SetStatusTextWithFgColor("Please wait...", System.Windows.Media.Brushes.White);
                                    log.Info($"ActivateByProductKey");
                                    bool isValid = await communicator.ValidateLicenseKey(LicKey, EmailId, newSystemIdUniversal);
                                    if (isValid)
                                    {
                                        resp = await communicator.GetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, string.Empty);
                                        // The tracker record is written before the status is
                                        // checked, so it is updated even when the status is not
                                        // REGISTERED.
                                        TrialTrackerEngine.UpdateRegistry_UserTracker(newSystemIdUniversal, resp.email, resp.app_status);
                                        if (resp.app_status.Equals(AppStatus.REGISTERED.ToString()))
                                        {
                                            log.Info($"Registration Success");
                                            RegProgressBarVisibility = Visibility.Hidden;
                                            IsProcessCompleted = true;
                                            // Status and records are written before
                                            // IsRegisterSuccess flips DialogResult, so they are
                                            // already current when the window reports success.
                                            UpdateLicenseStatus_Registry(resp);
                                            IsRegisterSuccess = true;
                                            return;
                                        }
                                    }
                                }
                                break;

                            // Login and key selection share this branch. The visible key list
                            // tells them apart: selection sends the saved token and the chosen key
                            // with blank credentials, while login sends the email and the
                            // processed password and clears any earlier selection.
                            case (int)Constants.ACTIVATE_BY_LOGIN_WND:
                            case (int)Constants.SELECT_PRODUCT_KEY_WND:
                                {
                                    SetStatusTextWithFgColor("Signing in...", System.Windows.Media.Brushes.White);
                                    log.Info($"ActivationByLogin");
                                    bool IsSuccessFulLogin = false;
                                    LoginAppResponse loginResp = new();
                                    if (ProductKeysListPanelVisibility)
                                    {
                                        log.Info($"Sending SelectedLicenseKey");
                                        loginResp = await communicator.LoginApplicationByLoginCredentials(systemId, newSystemId, newSystemIdUniversal, string.Empty, string.Empty, token, SelectedLicKey);
                                    }
                                    else
                                    {

                                        // Email and password are checked again here and reported
                                        // in red in the status row. These checks return before any
                                        // server call.
                                        if (string.IsNullOrWhiteSpace(EmailId)) {
                                            SetStatusTextWithFgColor("Email is required", System.Windows.Media.Brushes.Red);
                                            return;
                                        }
                                        string passwd = PlaintTextPassword(Password);
                                        if (string.IsNullOrWhiteSpace(passwd)) {
                                            SetStatusTextWithFgColor("Password is required", System.Windows.Media.Brushes.Red);
                                            return;
                                        }

                                        log.Info($"Sending Credentials");
                                        SelectedLicKey = string.Empty;
                                        // Only the result of AESEncryption.Encrypt_PBKDF2 is sent;
                                        // the plain password string is not sent.
                                        string encStr = AESEncryption.Encrypt_PBKDF2(passwd, "PASSWORD_ENCRYPTION_KEY_PLACEHOLDER");
                                        loginResp = await communicator.LoginApplicationByLoginCredentials(systemId, newSystemId, newSystemIdUniversal, EmailId, encStr, string.Empty, string.Empty);
                                    }

                                    // The token is stored whenever the reply carries one, even if
                                    // success is false.
                                    if (!string.IsNullOrWhiteSpace(loginResp.token)){
                                        token = loginResp.token;
                                    }

                                    if (loginResp.success)
                                    {
                                        if (!string.IsNullOrWhiteSpace(loginResp.token))
                                        {
                                            // A token means the account has to choose a key. Null,
                                            // 0 or 1 keys are logged as an invalid reply and fall
                                            // through to the message. With 3 keys, the list is
                                            // shown and the method returns so the user can choose.
                                            if(loginResp.license_keys == null || (loginResp.license_keys.Length>=0 && loginResp.license_keys.Length < 2)){
                                                log.Error(@$"Registration invalid reply: Having token with keys:{((loginResp.license_keys == null) ? "Null" : (object)loginResp.license_keys.Length)}, Message:{loginResp.message}");
                                            }else{
                                                log.Info($"Displaying User to Product keys list");
                                                ProductKeysList = loginResp.license_keys;
                                                IsProcessCompleted = true;
                                                ApplySelectProductKeySetting();
                                                SetStatusTextWithFgColor(loginResp.message, System.Windows.Media.Brushes.White);
                                                RowStatusLabelHeight = "0";
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // Without a token, success requires an empty key list
                                            // and the app status REGISTERED.
                                            if ((loginResp.license_keys == null || loginResp.license_keys.Length == 0)
                                                && !string.IsNullOrWhiteSpace(loginResp.app_status) && loginResp.app_status.Equals(SmartText.Security.AppStatus.REGISTERED.ToString()))
                                            {
                                                log.Info("Registration Success");
                                                IsSuccessFulLogin = true;
                                            }
                                            else
                                            {
                                                log.Error("Invalid Response: " + loginResp.app_status + ", " + loginResp.message);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        log.Error("Invalid Response: " + loginResp.app_status + ", " + loginResp.message);
                                    }
                                    // The server's message is shown whatever the outcome, in
                                    // white.
                                    SetStatusTextWithFgColor(loginResp.message, System.Windows.Media.Brushes.White);
                                    if (IsSuccessFulLogin)
                                    {
                                        // After a successful login the status is fetched again,
                                        // and registration is confirmed only when it reports
                                        // REGISTERED.
                                        resp = await communicator.GetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, string.Empty);
                                        TrialTrackerEngine.UpdateRegistry_UserTracker(newSystemIdUniversal, resp.email, resp.app_status);
                                        if (resp.app_status.Equals(AppStatus.REGISTERED.ToString()))
                                        {
                                            log.Info($"Registration Success");
                                            RegProgressBarVisibility = Visibility.Hidden;
                                            IsProcessCompleted = true;
                                            UpdateLicenseStatus_Registry(resp);
                                            IsRegisterSuccess = true;
                                            return;
                                        }
                                    }
                                }
                                break;
                            // Trial-start mode: only this status call sends EmailId, and the other
                            // calls pass an empty string. REGISTERED or NOT_REQUIRED finishes at
                            // once, REQUIRED_WAITING starts email polling, and any other status
                            // just hides the progress bar and returns.
                            case (int)Constants.ACTIVATE_START_TRAIL_WND:
                                {
                                    SetStatusTextWithFgColor("Please wait...", System.Windows.Media.Brushes.White);
                                    log.Info($"ActivateByTrialStart");

                                    resp = await communicator.GetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, EmailId);
                                    TrialTrackerEngine.UpdateRegistry_UserTracker(newSystemIdUniversal, resp.email, resp.app_status);
                                    log.Info($"{resp.app_status}");
                                    if (resp.app_status.Equals(AppStatus.REGISTERED.ToString())
                                        || resp.app_status.Equals(AppStatus.NOT_REQUIRED.ToString())
                                        )
                                    {
                                        RegProgressBarVisibility = Visibility.Hidden;
                                        UpdateLicenseStatus_Registry(resp);
                                        IsRegisterSuccess = true;
                                    }
                                    else if (resp.app_status.Equals(AppStatus.REQUIRED_WAITING.ToString()))
                                    {
                                        SetStatusTextWithFgColor(resp.message ?? "", System.Windows.Media.Brushes.White);

                                        int currentTry = 1;
                                        // A new token source is created for each polling run; the
                                        // code that cancels it stops this loop.
                                        cancellationTokenSource = new CancellationTokenSource();
                                        var cancellationToken = cancellationTokenSource.Token;

                                        // The message box gets this view model as its DataContext.
                                        // It is shown only when the reply succeeded and its
                                        // message contains the expected substring.
                                        SmartText.Views.EmailSentMessageBox msgBox = new() { DataContext = this };
                                        if (resp.success && !string.IsNullOrWhiteSpace(resp.message) && resp.message.Contains("successfull"))
                                        {
                                            IsEmailForTrialStartSentSuccess = true;
                                            msgBox.Show();
                                            msgBox.Activate();
                                        }


                                        // Polls on a thread-pool thread until the token is
                                        // cancelled. Each pass shows the latest message, waits 30
                                        // seconds and fetches the status again. On REGISTERED the
                                        // loop cancels its own token to exit. If verification
                                        // happens 70 seconds in, the fetches at 30 and 60 seconds
                                        // still miss it and the fetch at 90 seconds sees it.
                                        var task = Task.Run(async () =>
                                        {
                                            while (!cancellationToken.IsCancellationRequested)
                                            {
                                                if(!string.IsNullOrEmpty(resp.message))
                                                    SetStatusTextWithFgColor(resp.message + ".", System.Windows.Media.Brushes.White);

                                                if (!resp.app_status.Equals(AppStatus.REGISTERED.ToString()))
                                                {

                                                    if (cancellationToken.IsCancellationRequested)
                                                        continue;
                                                    // Six waits of 5 seconds make 30 seconds between
                                                    // fetches. The token is checked between waits, so an
                                                    // outside cancel takes effect within about 5
                                                    // seconds.
                                                    for (int i = 0; i < 6; i++)
                                                    {
                                                        if (cancellationToken.IsCancellationRequested)
                                                            break;
                                                        await Task.Delay(TimeSpan.FromSeconds(5));
                                                    }

                                                    //if progress dialog is closed
                                                    if (cancellationToken.IsCancellationRequested)
                                                        continue;
                                                
                                                    // An exception from this call ends the task and
                                                    // reaches the outer catch block through the await
                                                    // below.
                                                    resp = await communicator.GetAppStatus_TrialRegister_RemainingSubscription(systemId, newSystemId, newSystemIdUniversal, string.Empty);
                                                    currentTry+=1;
                                                    log.Info($"CurrentTry:{currentTry}");
                                                }
                                                if (resp.app_status.Equals(AppStatus.REGISTERED.ToString()))
                                                {
                                                    cancellationTokenSource.Cancel();
                                                }
                                            }
                                        });

                                        // Only OperationCanceledException is handled here, shown
                                        // in red; other exceptions go to the command's outer catch
                                        // block.
                                        try
                                        {
                                            await task;
                                        }
                                        catch (OperationCanceledException ex)
                                        {
                                            SetStatusTextWithFgColor(ex.Message ?? "", System.Windows.Media.Brushes.Red);
                                            log.Error(ex);
                                        }
                                        // The final resp decides the outcome. REGISTERED applies
                                        // the status and reports success.
                                        if (resp.app_status.Equals(AppStatus.REGISTERED.ToString()))
                                        {
                                            RegProgressBarVisibility = Visibility.Hidden;
                                            IsProcessCompleted = true;
                                            UpdateLicenseStatus_Registry(resp);
                                            IsRegisterSuccess = true;
                                        }
                                        else
                                        {
                                            RegProgressBarVisibility = Visibility.Hidden;
                                            if (!cancellationToken.IsCancellationRequested){
                                                SetStatusTextWithFgColor("Email verification failed. Please try again.", System.Windows.Media.Brushes.Red);
                                            }
                                        }
                                    }

                                    RegProgressBarVisibility = Visibility.Hidden;
                                    return;
                                }
                            default:
                                // An unknown mode is only logged; the finally block still
                                // re-enables the window.
                                log.Error($"Invalid WndType:{WndType}");
                                break;
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        SetStatusTextWithFgColor(ex.Message ?? "", System.Windows.Media.Brushes.Red);
                        log.Error(ex);
                    }
                    finally
                    {
                        IsProcessCompleted = true;
                        RegProgressBarVisibility = Visibility.Hidden;
                    }
                }
            };

            /// <summary>
            /// Applies the status through a new outer RegisterViewModel, with freshly read
            /// identifiers and its own communicator. Only the shared SolutionCommon fields and the
            /// engine records change, not any other RegisterViewModel instance.
            /// </summary>
            private void UpdateLicenseStatus_Registry(LicenseInfoResponse resp)
            {
                RegisterViewModel _tmpRegVM = new RegisterViewModel();
                _tmpRegVM.UpdateLicenseStatus(resp, false);
                _tmpRegVM.UpdateRegistryEntries(resp);
            }

            
            /// <summary>
            /// A null text becomes an empty string. The status row is reopened to "auto" each time,
            /// so callers that want it collapsed set the height afterwards.
            /// </summary>
            private void SetStatusTextWithFgColor(string txt, Brush Fg)
            {
                RowStatusLabelHeight = "auto";
                RegisterStatusText = txt ?? "";
                RegisterStatusForground = Fg;
            }

            /// <summary>
            /// Field-level validation runs with checkForEmpty false, so an empty field shows no
            /// error while typing; only a malformed non-empty email does. Empty required fields are
            /// caught by Error, which keeps the button disabled.
            /// </summary>
            public string this[string columnName] => OnValidate(columnName);
            private string OnValidate(string columnName, bool checkForEmpty = false)
            {
                string error = string.Empty;
                if (columnName == "LicKey")
                {
                    if (checkForEmpty)
                    {
                        // A key that is blank once spaces are removed is also treated as missing.
                        if (string.IsNullOrWhiteSpace(LicKey)
                        || string.IsNullOrEmpty(LicKey.Replace(" ", "")))
                            error = "License Key is mandatory";
                    }
                }

                if (columnName == "SelectedLicKey")
                {
                    if (checkForEmpty && string.IsNullOrWhiteSpace(SelectedLicKey))
                        error = "License Key selection is mandatory";
                }

                if (columnName == "Password")
                {
                    // The SecureString is converted to a plain string to test it for blank
                    // content.
                    if (checkForEmpty && IsNullOrWhiteSpace(Password))
                        error = "Password Key is mandatory";
                }

                if (columnName == "EmailId")
                {
                    // A malformed non-empty email is rejected even when empties are not being
                    // checked.
                    if (checkForEmpty && string.IsNullOrWhiteSpace(EmailId))
                        error = "Email Required";
                    else if (!string.IsNullOrWhiteSpace(EmailId) && !Regex.IsMatch(EmailId, SmartText.Common.AppCommon.EmailValidationRagex))
                        error = "Invalid Email ID";
                }

                return error;
            }
            private bool CanRegister()
            {
                return string.IsNullOrEmpty(Error) ? true : false;
            }

            /// <summary>
            /// Required fields depend on the mode, and the first failure is returned, with the
            /// email checked first. In login mode with a valid email and an empty password, this
            /// returns "Password Key is mandatory". An unknown mode returns an empty string, which
            /// enables the button.
            /// </summary>
            public string Error
            {
                get
                {
                    string error = string.Empty;
                    switch (WndType)
                    {
                        case (int)Constants.ACTIVATE_BY_PRODUCTKEY_WND:
                            error = OnValidate("EmailId",true);
                            if (!string.IsNullOrEmpty(error))
                                return error;
                            error = OnValidate("LicKey", true);
                            if (!string.IsNullOrEmpty(error))
                                return error;
                            break;

                        case (int)Constants.ACTIVATE_BY_LOGIN_WND:
                            error = OnValidate("EmailId", true);
                            if (!string.IsNullOrEmpty(error))
                                return error;
                            error = OnValidate("Password", true);
                            if (!string.IsNullOrEmpty(error))
                                return error;
                            break;

                        case (int)Constants.ACTIVATE_START_TRAIL_WND:
                            error = OnValidate("EmailId", true);
                            if (!string.IsNullOrEmpty(error))
                                return error;
                            break;

                        case (int)Constants.SELECT_PRODUCT_KEY_WND:
                            error = OnValidate("SelectedLicKey", true);
                            if (!string.IsNullOrEmpty(error))
                                return error;
                            break;

                        default:
                            return string.Empty;
                    }

                    return string.Empty;
                }
            }

            public System.Windows.Visibility IsVisibleBackButton
            {
                get => isVisibleBackButton;
                set
                {
                    isVisibleBackButton = value;
                    OnPropertyChanged("IsVisibleBackButton");
                }

            }
            public int MainButtonWidth
            {
                get => mainButtonWidth;
                set
                {
                    mainButtonWidth = value;
                    OnPropertyChanged("MainButtonWidth");
                }
            }

            public bool ClearPasswordField
            {
                get => clearPasswordField;
                set
                {
                    clearPasswordField = value;
                    OnPropertyChanged("ClearPasswordField");
                }
            }
            /// <summary>
            /// Copies the SecureString into an unmanaged Unicode buffer, builds a managed string
            /// from it, and zeroes and frees the buffer in finally even if the conversion throws. A
            /// null input gives an empty string.
            /// </summary>
            private string PlaintTextPassword(SecureString secureString)
            {
                if (secureString == null)
                    return string.Empty;
    
                IntPtr unmanagedPointer = IntPtr.Zero;

                try
                {
                    unmanagedPointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    return Marshal.PtrToStringUni(unmanagedPointer);
                }
                finally
                {
                    if (unmanagedPointer != IntPtr.Zero)
                        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedPointer);
                }
            }
            private bool IsNullOrWhiteSpace(SecureString secureString)
            {
                return string.IsNullOrWhiteSpace(PlaintTextPassword(secureString));
            }
        }
    }
}
