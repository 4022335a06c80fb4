// Stand-in for the vendor's licence server, which cannot be had here. It answers the three
// endpoints that APICommunicator calls (validateLicense, registerApp, loginApp) and always
// refuses: HTTP 200 with JSON success false and a message naming the key or e-mail refused.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

namespace LicenseServer
{
    public sealed class LicenseServerStub : IDisposable
    {
        private readonly HttpListener listener = new();
        private readonly string basePath;

        /// <param name="prefix">The URL prefix to listen on, such as http://127.0.0.1:5000/.</param>
        public LicenseServerStub(string prefix)
        {
            listener.Prefixes.Add(prefix);
            basePath = new Uri(prefix).AbsolutePath;
        }

        public void Start()
        {
            listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            string path = context.Request.Url!.AbsolutePath;
            string endpoint = path.StartsWith(basePath) ? path.Substring(basePath.Length) : path;
            string? message = endpoint switch
            {
                "validateLicense" => $"The licence key '{HttpUtility.ParseQueryString(body)["license_key"]}' was refused.",
                "registerApp" => $"The registration for '{JsonField(body, "email")}' was refused.",
                "loginApp" => $"The login for '{JsonField(body, "username")}' was refused.",
                _ => null
            };

            var response = context.Response;
            if (message == null)
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            else
            {
                byte[] json = JsonSerializer.SerializeToUtf8Bytes(new { success = false, message });
                response.ContentType = "application/json";
                response.ContentLength64 = json.Length;
                response.OutputStream.Write(json);
            }
            response.Close();
        }

        private static string JsonField(string body, string name)
        {
            try
            {
                using var document = JsonDocument.Parse(body);
                return document.RootElement.TryGetProperty(name, out var value) ? value.ToString() : string.Empty;
            }
            catch (JsonException)
            {
                return string.Empty;
            }
        }
    }
}
