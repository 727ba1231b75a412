using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using GameServer;
using Microsoft.AspNetCore.Builder;

namespace KhmerAdventure.Tests
{
    /// <summary>The server stand-in, run in this process on a free port (or a given one).</summary>
    internal sealed class Server : IDisposable
    {
        /// <summary>
        /// One client is shared by every instance; each request message carries its own URL,
        /// headers and body.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private readonly WebApplication app;

        public Server(params string[] options) : this(0, options) { }

        /// <summary>
        /// Port 0 lets the system pick a free port, while a given port lets a test replace a server
        /// at the same address. Options are appended after the fixed URL and log-level arguments.
        /// </summary>
        public Server(int port, params string[] options)
        {
            app = StandInServer.Create(new[] { "--urls", $"http://127.0.0.1:{port}", "--Logging:LogLevel:Default", "Warning" }
                                       .Concat(options).ToArray());
            app.StartAsync().Wait();
            // The address is read back after start, so Root holds the real port when 0 was asked
            // for.
            Root = app.Urls.First();
        }

        public string Root { get; }
        public string Url => Root + "/api";
        public int Port => new Uri(Root).Port;

        /// <summary>A new account, through the server's own API: its token.</summary>
        public string Register(string name, string email, string password) =>
            Send(HttpMethod.Post, "/register", null, JsonSerializer.Serialize(new { name, email, password }))
                .RootElement.GetProperty("token").GetString();

        public void PutProgress(string token, string save) => Send(HttpMethod.Put, "/progress", token, save);

        public JsonDocument GetProgress(string token) => Send(HttpMethod.Get, "/progress", token, null);

        /// <summary>
        /// Unlike Send, this returns the status code without throwing, so a refusal such as 401 can
        /// be asserted.
        /// </summary>
        public int Status(string path, string token)
        {
            using var request = Request(HttpMethod.Get, path, token, null);
            return (int)Http.Send(request).StatusCode;
        }

        private JsonDocument Send(HttpMethod method, string path, string token, string body)
        {
            using var request = Request(method, path, token, body);
            using var response = Http.Send(request);
            // A non-success status throws here, so a failed setup call stops the test instead of
            // parsing an error body.
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result);
        }

        private HttpRequestMessage Request(HttpMethod method, string path, string token, string body)
        {
            var request = new HttpRequestMessage(method, Url + path);
            // The bearer header is sent only when a token is given; null makes an unauthenticated
            // request.
            if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return request;
        }

        public void Dispose() => app.DisposeAsync().AsTask().Wait();
    }
}
