// A stand-in for the game's server: accounts, cloud saves, the leaderboard and the version
// check, under /api, kept in memory for as long as it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public static class StandInServer
    {
        public const string DefaultUrl = "http://127.0.0.1:8000";

        private sealed class User
        {
            public int Id;
            public string Name, Email, Password;
            /// <summary>The save as the game sent it, or null.</summary>
            public string Progress;
        }

        private sealed class Credentials
        {
            public string name { get; set; }
            public string email { get; set; }
            public string password { get; set; }
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            string url = builder.Configuration["urls"] ?? DefaultUrl;
            builder.WebHost.UseUrls(url);
            // "Now listening on" stays; a line a request does not.
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var config = app.Configuration;
            string latest = config["latest_version"] ?? "1.0.0";
            string minimum = config["min_version"] ?? "1.0.0";
            string page = config["download_page"] ?? url.Split(';')[0] + "/download";

            var users = new List<User>();
            var tokens = new Dictionary<string, User>();
            var gate = new object();

            object VersionBody(string version) => new
            {
                latest_version = latest,
                min_version = minimum,
                update_available = Below(version, latest),
                update_required = Below(version, minimum),
                release_notes = config["release_notes"] ?? "",
                download_page = page,
                download_url = config["download_url"] ?? "",
            };

            User Caller(HttpContext context)
            {
                string header = context.Request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ")) return null;
                lock (gate) return tokens.GetValueOrDefault(header.Substring("Bearer ".Length));
            }

            object Signed(User user)
            {
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = user;
                return new { token, user = new { id = user.Id, name = user.Name, email = user.Email } };
            }

            IResult Unauthenticated() => Results.Json(new { message = "Unauthenticated." }, statusCode: 401);
            IResult Invalid(string message) => Results.Json(new { message }, statusCode: 422);

            // A build older than the minimum may only ask for the version.
            app.Use(async (context, next) =>
            {
                string version = context.Request.Headers["X-Game-Version"].ToString();
                if (context.Request.Path != "/api/version" && version.Length > 0 && Below(version, minimum))
                {
                    context.Response.StatusCode = 426;
                    await context.Response.WriteAsJsonAsync(VersionBody(version));
                    return;
                }
                await next();
            });

            app.MapPost("/api/register", (Credentials c) =>
            {
                if (string.IsNullOrWhiteSpace(c.name)) return Invalid("The name field is required.");
                if (string.IsNullOrWhiteSpace(c.email)) return Invalid("The email field is required.");
                if (string.IsNullOrEmpty(c.password)) return Invalid("The password field is required.");
                lock (gate)
                {
                    if (users.Any(u => string.Equals(u.Email, c.email, StringComparison.OrdinalIgnoreCase)))
                        return Invalid("The email has already been taken.");
                    var user = new User { Id = users.Count + 1, Name = c.name, Email = c.email, Password = c.password };
                    users.Add(user);
                    return Results.Json(Signed(user));
                }
            });

            app.MapPost("/api/login", (Credentials c) =>
            {
                lock (gate)
                {
                    var user = users.FirstOrDefault(u => string.Equals(u.Email, c.email, StringComparison.OrdinalIgnoreCase));
                    if (user == null || user.Password != c.password)
                        return Results.Json(new { message = "These credentials do not match our records." }, statusCode: 401);
                    return Results.Json(Signed(user));
                }
            });

            app.MapPost("/api/logout", (HttpContext context) =>
            {
                if (Caller(context) == null) return Unauthenticated();
                lock (gate) tokens.Remove(context.Request.Headers.Authorization.ToString().Substring("Bearer ".Length));
                return Results.Json(new { message = "Logged out." });
            });

            app.MapGet("/api/progress", (HttpContext context) =>
            {
                var user = Caller(context);
                if (user == null) return Unauthenticated();
                lock (gate) return Results.Content(user.Progress ?? "{}", "application/json");
            });

            app.MapPut("/api/progress", async (HttpContext context) =>
            {
                var user = Caller(context);
                if (user == null) return Unauthenticated();
                string body = await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync();
                try { JsonDocument.Parse(body).Dispose(); }
                catch (JsonException) { return Invalid("The save must be JSON."); }
                lock (gate) user.Progress = body;
                return Results.Json(new { message = "Saved." });
            });

            app.MapGet("/api/leaderboard", () =>
            {
                lock (gate)
                {
                    var entries = users.Where(u => u.Progress != null)
                        .Select(u => (u.Name, coins: Coins(u.Progress)))
                        .OrderByDescending(e => e.coins)
                        .Take(10)
                        .Select((e, i) => new { rank = i + 1, name = e.Name, e.coins });
                    return Results.Json(new { entries });
                }
            });

            app.MapGet("/api/version", (string version, string platform) => Results.Json(VersionBody(version ?? "")));

            return app;
        }

        private static int Coins(string save)
        {
            using var doc = JsonDocument.Parse(save);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                   && doc.RootElement.TryGetProperty("coins", out var coins)
                   && coins.TryGetInt32(out int n) ? n : 0;
        }

        /// <summary>Dotted numbers compared part by part ("1.10.0" is above "1.9.2").</summary>
        private static bool Below(string version, string than)
        {
            if (Version.TryParse(version, out var a) && Version.TryParse(than, out var b)) return a < b;
            return string.CompareOrdinal(version, than) < 0;
        }
    }
}
