/*
 * Checks how licence answers reach the main window, and how activation reacts to a licence server
 * that refuses everything. LicenceDisplayTests passes a LicenseInfoResponse to
 * RegisterViewModel.UpdateLicenseStatus, which writes the static SolutionCommon state, and then
 * reads that state back through a new MainWindowViewModel. ActivationRefusedTests share one
 * LicenseServerStub on a free loopback port through an xUnit class fixture, and point the app or
 * an APICommunicator at it. Because the state is static, these tests rely on the assembly-wide
 * switch-off of parallel runs set in EquationTests.cs.
 */
using System.Net;
using System.Net.Sockets;
using LicenseServer;
using SmartText.Common;
using SmartText.Security;
using SmartText.ViewModels;
using Xunit;
using static SmartText.ViewModels.MainWindowViewModel;

namespace SmartText.Tests
{
    public class LicenceDisplayTests
    {
        /// <summary>
        /// The main view model is built after UpdateLicenseStatus has run, so it shows the new
        /// state. ProductVersionType is read straight from SolutionCommon.
        /// </summary>
        private static (MainWindowViewModel main, string productVersionType) Display(LicenseInfoResponse response, bool offline = false)
        {
            new RegisterViewModel().UpdateLicenseStatus(response, offline);
            return (new MainWindowViewModel(), SolutionCommon.ProductVersionType);
        }

        [Fact]
        public void AnnualLicence_ShowsTheSubscriptionKeyAndExpiry()
        {
            // The expected text formats the date with the same MMMM/dd/yyyy pattern, so in an
            // English culture it reads "July/01/2027" and the assertion does not depend on the
            // culture.
            var expiry = new DateTime(2027, 7, 1);
            var (main, versionType) = Display(new LicenseInfoResponse
            {
                success = true, has_license_key = true, license_key = "abcde12345fghij", subscription_type = 1,
                remaining_days = 200, expiry_date = expiry, email = "user@example.com"
            });

            // The test expects subscription_type 1 to show as an annual subscription.
            Assert.Equal("Annual Subscription", main.SubscriptionType);
            // A 15-character key is shown in upper case in groups of five: abcde12345fghij becomes
            // ABCDE-12345-FGHIJ.
            Assert.Equal("ABCDE-12345-FGHIJ", main.LicenseKey);
            Assert.Equal("user@example.com", main.Email);
            Assert.Equal($"(Annual Subscription - Expires on {expiry:MMMM/dd/yyyy}).", versionType);
        }

        [Fact]
        public void Trial_ShowsTheDaysLeft_AndOfflineIsMarked()
        {
            var trial = new LicenseInfoResponse { success = true, subscription_type = 2, remaining_days = 10, email = "user@example.com" };

            var (main, versionType) = Display(trial);
            // A trial with subscription_type 2 and no key shows "Trial" in both the subscription
            // and the key fields.
            Assert.Equal("Trial", main.SubscriptionType);
            Assert.Equal("Trial", main.LicenseKey);
            Assert.Equal("(Trial Subscription will expire in 10 days).", versionType);

            // Offline display adds one more period to the same text, so the string ends in two.
            Assert.Equal("(Trial Subscription will expire in 10 days)..", Display(trial, offline: true).productVersionType);
        }

        [Fact]
        public void ExpiredLicence_IsMarkedExpired()
        {
            // license_expired sets SubscriptionType to Expired and picks the red image, while
            // subscription_type 0 makes the text read Free.
            var (_, versionType) = Display(new LicenseInfoResponse
            {
                success = true, has_license_key = true, license_key = "abcde12345", license_expired = true,
                subscription_type = 0, remaining_days = 0
            });

            Assert.Equal(LicenseStatus.Expired, SolutionCommon.SubscriptionType);
            Assert.Equal("../images/roundred.png", SolutionCommon.UpdateImagePath);
            Assert.Equal("(Free Subscription).", versionType);
        }

        [Fact]
        public void LicenseKey_IsGroupedInFivesInUpperCase()
        {
            // The setter drops the dash that is already there and regroups the 16 characters into
            // ABCDE-12345-FGHIJ-9, with one character left for the last group.
            var viewModel = new RegisterViewModel { LicenseKey = "abcde-12345fghij9" };

            Assert.Equal("ABCDE-12345-FGHIJ-9", viewModel.LicenseKey);
        }
    }

    public sealed class LicenseServerFixture : IDisposable
    {
        /// <summary>
        /// Worked out once when the fixture is built, so every test in the class reaches the same
        /// stub.
        /// </summary>
        public string Prefix { get; } = $"http://127.0.0.1:{FreePort()}/";
        private readonly LicenseServerStub server;

        public LicenseServerFixture()
        {
            server = new LicenseServerStub(Prefix);
            server.Start();
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Binding port 0 lets the OS choose an unused port. The listener is stopped at once so
        /// that the stub, or nothing, can take that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// xUnit builds one fixture for all tests in this class and disposes it, and so closes the
    /// stub, after the last of them.
    /// </summary>
    public class ActivationRefusedTests : IClassFixture<LicenseServerFixture>
    {
        private readonly LicenseServerFixture server;

        public ActivationRefusedTests(LicenseServerFixture server) => this.server = server;

        [Fact]
        public async Task RegisterLicenseKeyCommand_ShowsTheServersRefusal()
        {
            // RegisterViewModel reads the static APIBaseURL, so the test swaps in the stub's
            // prefix and restores the old value in finally. Otherwise later tests would still call
            // the stub's address.
            string vendorUrl = Constants.APIBaseURL;
            Constants.APIBaseURL = server.Prefix;
            try
            {
                var viewModel = new RegisterViewModel { Email = "user@example.com" };
                var shown = new TaskCompletionSource<string>();
                // The command reports through a property change, not a return value. The handler
                // completes the task the first time ActivationErrorMessage becomes non-empty.
                viewModel.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(viewModel.ActivationErrorMessage) && !string.IsNullOrEmpty(viewModel.ActivationErrorMessage))
                        shown.TrySetResult(viewModel.ActivationErrorMessage);
                };

                viewModel.RegisterLicenseKeyCommand.Execute("ABCDE-12345");

                // If the 20-second delay finishes first, Assert.Same fails instead of the test
                // waiting forever.
                Assert.Same(shown.Task, await Task.WhenAny(shown.Task, Task.Delay(TimeSpan.FromSeconds(20))));
                // The stub reads license_key from the form-encoded body and quotes it, so this
                // also checks that the key sent is the one passed to Execute.
                Assert.Equal("The licence key 'ABCDE-12345' was refused.", await shown.Task);
            }
            finally
            {
                Constants.APIBaseURL = vendorUrl;
            }
        }

        [Fact]
        public async Task RegisterAndLoginCalls_ThrowWithTheServersMessage()
        {
            // APICommunicator takes its base URL directly, so this test leaves the static
            // APIBaseURL alone.
            var communicator = new APICommunicator(server.Prefix);

            // ThrowsAsync<Exception> demands exactly Exception, not a subclass. Both calls must
            // turn the stub's success-false answer into a plain Exception whose message contains
            // the server's text.
            var register = await Assert.ThrowsAsync<Exception>(() =>
                communicator.GetAppStatus_TrialRegister_RemainingSubscription("id", "id", "id", "user@example.com"));
            Assert.Contains("The registration for 'user@example.com' was refused.", register.Message);

            var login = await Assert.ThrowsAsync<Exception>(() =>
                communicator.LoginApplicationByLoginCredentials("id", "id", "id", "user@example.com", "password"));
            Assert.Contains("The login for 'user@example.com' was refused.", login.Message);
        }

        [Fact]
        public async Task NoServer_GivesNoInternetException()
        {
            // The port was just free, so nothing listens there and the connection is refused.
            // APICommunicator is expected to report that as NoInternetException.
            var communicator = new APICommunicator($"http://127.0.0.1:{LicenseServerFixture.FreePort()}/");

            await Assert.ThrowsAsync<NoInternetException>(() =>
                communicator.GetAppStatus_TrialRegister_RemainingSubscription("id", "id", "id"));
        }
    }
}
