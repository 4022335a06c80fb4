/*
 * Sends licensing requests over HTTP with RestSharp and turns failed or rejected replies into
 * exceptions. Each request method creates its own RestClient, adds headers (an "authorization"
 * Bearer header and "os: win"), and sends either request parameters or a JSON body. Most methods
 * time the call with the shared Stopwatch, then pass the response to a ProcessToRaiseException
 * overload for its response type. That overload gathers RestSharp's error text and hands
 * everything to ProcessException, which throws on timeout, no connection, a non-OK status, an
 * unexpected status field, or success false. When nothing is thrown, the deserialized Data is
 * returned. The classes at the end map JSON reply fields onto properties through Newtonsoft
 * attributes.
 */
#nullable enable
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Diagnostics;
namespace SmartText.Security
{
    public class APICommunicator
    {
        /// <summary>
        /// Bearer token used only by SWGetAppStatus_TrialRegister_RemainingSubscription; other
        /// methods go through AddHeader instead.
        /// </summary>
        private const string SWAuthenticationToken = "<SW_AUTH_TOKEN>";
        /// <summary>
        /// Timeout threshold in milliseconds (20,000), compared with the stopwatch after a call
        /// returns. A call measured at 20,001 ms is reported as "Server timeout" even if the server
        /// answered 200.
        /// </summary>
        private static int _timeOut = 20 * 1000;
        private string _baseUrl;
        /// <summary>
        /// Shared by every request method on this instance. Methods that time a call restart it
        /// just before ExecuteAsync and stop it right after, so ElapsedMilliseconds reflects only
        /// the latest timed request.
        /// </summary>
        private Stopwatch timer;
        public APICommunicator(string baseUrl)
        {
            _baseUrl = baseUrl;
            timer = new Stopwatch();
        }

        /// <summary>
        /// Posts system_id, license_key and email as request parameters. Returns true only if every
        /// check below passes; otherwise it throws the transport exception, a ProcessException
        /// exception, or InvalidKeyException.
        /// </summary>
        public async Task<bool> ValidateLicenseKey(string licenseKey, string email, string systemId)
        {
            var client = new RestClient(_baseUrl);
            var request = new RestRequest("validateLicense", Method.Post) { Timeout = TimeSpan.FromSeconds(20) };
            // An empty session token with addAuthToken true makes AddHeader use its built-in
            // Bearer token.
            AddHeader(request, "", true);
            request.AddParameter("system_id", systemId);
            request.AddParameter("license_key", licenseKey);
            request.AddParameter("email", email);

            // execute the request
            RestResponse<GeneralStatus> response =
                await client.ExecuteAsync<GeneralStatus>(request);
            // A transport failure is rethrown as is, before the status-code checks run, so it
            // never becomes a NoInternetException here.
            if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }

            // A non-OK status goes through the GeneralStatus overload, which always throws for a
            // code other than OK.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                ProcessToRaiseException(response, timer.ElapsedMilliseconds > _timeOut);
            }

            // A well-formed reply with success false becomes an InvalidKeyException carrying the
            // server's message.
            if (!response.Data.success)
            {
                throw new InvalidKeyException(response.Data.message);
            }

            // Even with success true, a message containing "already registered" is rejected.
            // ToLower makes the match case-insensitive, so "Already Registered" is also caught.
            if (licenseKey.Equals(licenseKey) && response.Data.message.ToLower().Contains("already registered"))
            {
                throw new InvalidKeyException(response.Data.message);
            }

            // We are not directly counting on response.Data.success property. There are several conditions to rethrown
            return response.Data.success;
        }

        /// <summary>
        /// API endpoint to check activation status: New user or existing user (returns license type/remaining days etc.)
        /// </summary>
        /// <param name="systemId"></param>
        /// <returns></returns>
        internal async Task<LicenseInfoResponse?> GetAppStatus_TrialRegister_RemainingSubscription(string systemId, string newSystemId, string newSystemIdUniversal, string emailId = "")
        {
            // Only newSystemIdUniversal and emailId are sent, under the JSON keys new_system_id
            // and email.
            const string endPoint = "registerApp";
            var client = new RestClient(_baseUrl);
            var request = new RestRequest(endPoint, Method.Post);
            AddHeader(request);
            var serializeBody = JsonConvert.SerializeObject(new
            {
                new_system_id = newSystemIdUniversal,
                email = emailId
            });

            request.AddBody(serializeBody, "application/json");

            // Restart zeroes the stopwatch and starts it, so the elapsed time covers only this
            // ExecuteAsync.
            timer.Restart();

            // execute the request
            RestResponse<LicenseInfoResponse> response =
                await client.ExecuteAsync<LicenseInfoResponse>(request);

            timer.Stop();

            // Called whatever the status. On a 200 reply with success true, and a status that is
            // empty or "mail_sent", it returns normally and Data is passed back.
            ProcessToRaiseException(response, timer.ElapsedMilliseconds > _timeOut);

            return response.Data;
        }

        /// <summary>
        /// Same endpoint name as above, but with a fixed base URL instead of _baseUrl, the SW token
        /// instead of AddHeader, and a body that also carries system_id (taken from
        /// newSystemIdUniversal), new_system_id and new_system_id_universal.
        /// </summary>
        internal async Task<LicenseInfoResponse?> SWGetAppStatus_TrialRegister_RemainingSubscription(string systemId, string newSystemId, string newSystemIdUniversal, string emailId = "")
        {
            const string endPoint = "registerApp";
            var client = new RestClient("https://licensing.example/wp-json/licensing/v2/");
            var request = new RestRequest(endPoint, Method.Post);
            request.AddHeader("authorization", "Bearer " + SWAuthenticationToken);
            request.AddHeader("os", "win");
            var serializeBody = JsonConvert.SerializeObject(new
            {
                system_id = newSystemIdUniversal,
                new_system_id = newSystemId,
                new_system_id_universal = newSystemIdUniversal,
                email = emailId
            });
            request.AddBody(serializeBody, "application/json");

            timer.Restart();

            // execute the request
            RestResponse<LicenseInfoResponse> response =
                await client.ExecuteAsync<LicenseInfoResponse>(request);

            timer.Stop();

            ProcessToRaiseException(response, timer.ElapsedMilliseconds > _timeOut);

            return response.Data;
        }

        /// <summary>
        /// Login with user credentials and system id
        /// </summary>
        /// <returns></returns>
        internal async Task<LoginAppResponse?> LoginApplicationByLoginCredentials(string systemId, string newSystemId, string newSystemIdUniversal, string _username, string _password, string _token = "", string selectedKey = "")
        {
            // Logs in with username, password and the three system ids, plus an optional
            // selected_key.
            const string endPoint = "loginApp";
            var client = new RestClient(_baseUrl);
            var request = new RestRequest(endPoint, Method.Post);
            // With a blank _token, addAuthToken is false and AddHeader adds only the "os" header,
            // so the request goes out with no authorization header at all.
            var addAuthToken = !string.IsNullOrWhiteSpace(_token);
            AddHeader(request, _token, addAuthToken);
            var serializeBody = JsonConvert.SerializeObject(new
            {
                system_id = systemId,
                new_system_id = newSystemId,
                new_system_id_universal = newSystemIdUniversal,
                username = _username,
                password = _password,
                selected_key = selectedKey
            });
            request.AddBody(serializeBody, "application/json");

            timer.Restart();

            // execute the request
            RestResponse<LoginAppResponse> response =
                await client.ExecuteAsync<LoginAppResponse>(request);

            timer.Stop();

            ProcessToRaiseException(response, timer.ElapsedMilliseconds > _timeOut);

            return response.Data;
        }

        /// <summary>
        /// With addAuthToken true, a blank sessionToken falls back to the built-in Bearer value;
        /// otherwise the header is "Bearer " + sessionToken. The "os: win" header is added in every
        /// case.
        /// </summary>
        private void AddHeader(RestRequest restRequest, string sessionToken = "", bool addAuthToken = true)
        {
            if (addAuthToken)
            {
                restRequest.AddHeader("authorization", string.IsNullOrWhiteSpace(sessionToken) ? "Bearer <API_AUTH_TOKEN>" : $"Bearer " + sessionToken);
            }
            restRequest.AddHeader("os", "win");
        }

        /// <summary>
        /// Builds a detail suffix from RestSharp's error information and forwards the reply fields
        /// to ProcessException. For example, ErrorMessage "timed out" and inner exception text
        /// "reset" give "--Err: timed out --InnerExp: reset".
        /// </summary>
        private void ProcessToRaiseException(RestResponse<LoginAppResponse> response, bool isTimeout)
        {
            var additionalExceptionDetails = string.Empty;

            #region Get Google Account Exception
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                additionalExceptionDetails = "--Err: " + response.ErrorMessage + " ";
            }

            if (response.ErrorException != null && response.ErrorException.InnerException != null && !string.IsNullOrEmpty(response.ErrorException.InnerException.Message))
            {
                var exceptionMessage = response.ErrorException.InnerException.Message;
                additionalExceptionDetails += "--InnerExp: " + exceptionMessage;
            }
            #endregion

            // When Data is null, success, message and status are all null, so a 200 reply that
            // failed to deserialize ends in "Invalid Response.".
            ProcessException(response.StatusCode, response.StatusDescription, response.Data?.success,
                response.Data?.message, response.Data?.status, isTimeout, additionalExceptionDetails);
        }

        /// <summary>
        /// Same steps as the LoginAppResponse overload, for RatingAndComments replies.
        /// </summary>
        private void ProcessToRaiseException(RestResponse<RatingAndComments> response, bool isTimeout)
        {
            var additionalExceptionDetails = string.Empty;

            #region Get Google Account Exception
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                additionalExceptionDetails = "--Err: " + response.ErrorMessage + " ";
            }

            if (response.ErrorException != null && response.ErrorException.InnerException != null && !string.IsNullOrEmpty(response.ErrorException.InnerException.Message))
            {
                var exceptionMessage = response.ErrorException.InnerException.Message;
                additionalExceptionDetails += "--InnerExp: " + exceptionMessage;
            }
            #endregion

            ProcessException(response.StatusCode, response.StatusDescription, response.Data?.success,
                response.Data?.message, response.Data?.status, isTimeout, additionalExceptionDetails);
        }

        /// <summary>
        /// Same steps as the LoginAppResponse overload, for GeneralStatus replies.
        /// </summary>
        private void ProcessToRaiseException(RestResponse<GeneralStatus> response, bool isTimeout)
        {
            var additionalExceptionDetails = string.Empty;

            #region Get Google Account Exception
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                additionalExceptionDetails = "--Err: " + response.ErrorMessage + " ";
            }

            if (response.ErrorException != null && response.ErrorException.InnerException != null && !string.IsNullOrEmpty(response.ErrorException.InnerException.Message))
            {
                var exceptionMessage = response.ErrorException.InnerException.Message;
                additionalExceptionDetails += "--InnerExp: " + exceptionMessage;
            }
            #endregion

            ProcessException(response.StatusCode, response.StatusDescription, response.Data?.success,
                response.Data?.message, response.Data?.status, isTimeout, additionalExceptionDetails);
        }

        /// <summary>
        /// Same steps as the LoginAppResponse overload, for LicenseInfoResponse replies.
        /// </summary>
        private void ProcessToRaiseException(RestResponse<LicenseInfoResponse> response, bool isTimeout)
        {
            var additionalExceptionDetails = string.Empty;

            #region Get Google Account Exception
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                additionalExceptionDetails = "--Err: " + response.ErrorMessage + " ";
            }

            if (response.ErrorException != null && response.ErrorException.InnerException != null && !string.IsNullOrEmpty(response.ErrorException.InnerException.Message))
            {
                var exceptionMessage = response.ErrorException.InnerException.Message;
                additionalExceptionDetails += "--InnerExp: " + exceptionMessage;
            }
            #endregion

            ProcessException(response.StatusCode, response.StatusDescription, response.Data?.success,
                response.Data?.message, response.Data?.status, isTimeout, additionalExceptionDetails);
        }

        /// <summary>
        /// Checks in a fixed order: timeout, then no response (code 0), then non-OK status, then
        /// the status field, then the success flag. The first matching check throws.
        /// </summary>
        private void ProcessException(HttpStatusCode code, string responseDescription, bool? success, string message, string status, bool timeout, string expMsg)
        {


            bool isTimeout = false;
            if (timeout || isTimeout)
            {
                // Timeout takes priority, so a slow 200 reply still throws here.
                throw new Exception("Server timeout");
            }

            // RestSharp reports StatusCode 0 when no HTTP response was received, such as on a
            // network failure.
            if (code == 0)
            {
                throw new NoInternetException("You can't use this feature offline. Check your connection and try again. " + expMsg);
            }

            if (code != HttpStatusCode.OK)
            {
                // For example, 404 with description "Not Found" and message "no app" produces "Not
                // Found: no app " followed by the details.
                throw new Exception($"{responseDescription}: {message} {expMsg}");
            }

            // A non-empty status other than exactly "mail_sent" throws regardless of success. When
            // the status is "mail_sent", the success flag is not checked at all.
            if (!string.IsNullOrEmpty(status))
            {
                if (!"mail_sent".Equals(status))
                {
                    // Version 3.8.1: Need to change exception message format for User Feedback translations. Removed colons at end.
                    throw new Exception($"{status}: {message} {expMsg}");
                }
            }
            else
            {
                // success is a non-nullable bool in GeneralStatus, so it is null here only when
                // Data itself was null.
                if (!success.HasValue)
                {
                    throw new Exception("Invalid Response. " + expMsg);
                }

                if (!success.Value)
                {
                    throw new Exception(message + " " + expMsg);
                }
            }
        }
    }

    /// <summary>
    /// Thrown by ProcessException only when the status code is 0.
    /// </summary>
    class NoInternetException : Exception
    {
        internal NoInternetException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// License reply from the registerApp endpoint. expiry_date has no JsonProperty attribute, so
    /// Newtonsoft matches it by property name.
    /// </summary>
    class LicenseInfoResponse : GeneralStatus
    {
        [JsonProperty(PropertyName = "has_license_key")]
        public bool has_license_key { get; set; }

        [JsonProperty(PropertyName = "license_expired")]
        public bool license_expired { get; set; }

        [JsonProperty(PropertyName = "trial_start_time")]
        public DateTime trial_start_time { get; set; }

        [JsonProperty(PropertyName = "register_time")]
        public DateTime register_time { get; set; }

        public DateTime expiry_date { get; set; }

        [JsonProperty(PropertyName = "license_key")]
        public string license_key { get; set; } = string.Empty;

        /// <summary>
        /// Stays -1 when the reply omits the field, which keeps a missing value distinct from 0
        /// remaining days.
        /// </summary>
        [JsonProperty(PropertyName = "remaining_days")]
        public int remaining_days { get; set; } = -1;
        
        [JsonProperty(PropertyName = "promotion_message")]
        public List<Promotion> promotion_message { get; set; }
        
        [JsonProperty(PropertyName = "subscription_type")]
        public short subscription_type { get; set; }
        
        [JsonProperty(PropertyName = "email")]
        public string email { get; set; }
        
        [JsonProperty(PropertyName = "app_status")]
        public string app_status { get; set; }

        bool test;
        
        private static int counter = 0;
    }

    /// <summary>
    /// Has no JsonProperty attributes, so each JSON field maps by property name.
    /// </summary>
    public class Promotion
    {

        public string MainMessage { get; set; }
        public string SubMessage { get; set; }
        public string LicenseType { get; set; }
    }

    /// <summary>
    /// Reply type served by its own ProcessToRaiseException overload; no request method here
    /// returns it.
    /// </summary>
    class RatingAndComments : GeneralStatus
    {
        public int rating { get; set; }
        public string comments { get; set; }
        public string rating_user { get; set; }
    }

    /// <summary>
    /// Login reply; token is the value that LoginApplicationByLoginCredentials accepts back as
    /// _token.
    /// </summary>
    class LoginAppResponse : GeneralStatus
    {
        public string[] license_keys { get; set; }

        public string token { get; set; }

        public bool license_expired { get; set; }

        public int remaining_days { get; set; }
        public string app_status { get; set; }
    }

    /// <summary>
    /// Base reply fields that ProcessException checks: status, success and message.
    /// </summary>
    class GeneralStatus
    {
        [JsonProperty(PropertyName = "status")]
        public string status { get; set; }

        [JsonProperty(PropertyName = "success")]
        public bool success { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string message { get; set; }
    }

    /// <summary>
    /// Thrown by ValidateLicenseKey when a reply is rejected.
    /// </summary>
    class InvalidKeyException : Exception
    {
        internal InvalidKeyException(string message) : base(message)
        {
        }
    }
}
