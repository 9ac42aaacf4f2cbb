// Stand-in for the cloud account server (a sign-in service): the requests the app makes, served on this machine.
// Accounts come from accounts.json beside it (or --accounts FILE); an SMS code is printed on the console instead of
// being sent; uploaded measurements are stored as JSON files in the uploads folder (or --uploads DIR). The updates
// folder beside it is served under /updates (the program's appcast), and /register says where accounts come from.
// Start: dotnet run --project stubs/CloudServer -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace CloudServer
{
    public class WorkingGroup
    {
        public Guid OwnerId { get; set; }
        public string Name { get; set; }
    }

    public class Account
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool EmailConfirmed { get; set; }
        public bool SmsRequired { get; set; }
        public WorkingGroup[] WorkingGroups { get; set; } = new WorkingGroup[0];
    }

    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SmsCode { get; set; }
    }

    public static class CloudServerApp
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            string accountsFile = app.Configuration["accounts"] ?? Path.Combine(AppContext.BaseDirectory, "accounts.json");
            string uploads = app.Configuration["uploads"] ?? Path.Combine(AppContext.BaseDirectory, "uploads");
            Account[] accounts = JsonSerializer.Deserialize<Account[]>(File.ReadAllText(accountsFile), json);
            var smsCodes = new ConcurrentDictionary<string, string>();
            var tokens = new ConcurrentDictionary<string, Account>();

            Account User(HttpRequest request)
            {
                string header = request.Headers.Authorization.ToString();
                return header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring(7), out Account account) ? account : null;
            }

            app.UseStaticFiles(new StaticFileOptions()
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "updates")),
                RequestPath = "/updates"
            });

            app.MapGet("/register", () => Results.Content(
                "<html><body><h1>Registration</h1><p>This server has no registration. Its accounts are listed in "
                + "accounts.json beside it: add one there and restart the server.</p></body></html>", "text/html"));

            app.MapGet("/api/ping", () => Results.Ok("ok"));

            app.MapPost("/api/login", (LoginRequest login) =>
            {
                Account account = accounts.FirstOrDefault(a => string.Equals(a.UserName, login.UserName, StringComparison.OrdinalIgnoreCase));
                if (account == null || account.Password != login.Password)
                {
                    return Results.Json(new { error = "InvalidCredentials" }, statusCode: 401);
                }
                if (!account.EmailConfirmed)
                {
                    return Results.Json(new { error = "EmailNotConfirmed" }, statusCode: 403);
                }
                if (account.SmsRequired)
                {
                    if (string.IsNullOrEmpty(login.SmsCode))
                    {
                        string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("000000");
                        smsCodes[account.UserName] = code;
                        Console.WriteLine($"SMS code for {account.UserName}: {code}");
                        return Results.Json(new { error = "SmsCodeRequired" }, statusCode: 401);
                    }
                    if (!smsCodes.TryRemove(account.UserName, out string sent) || sent != login.SmsCode)
                    {
                        return Results.Json(new { error = "SmsCodeInvalid" }, statusCode: 401);
                    }
                }
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                tokens[token] = account;
                return Results.Ok(new { token, expiresAt = DateTime.Now.AddDays(7) });
            });

            app.MapGet("/api/workinggroups", (HttpRequest request) =>
            {
                Account account = User(request);
                return account == null ? Results.Unauthorized() : Results.Ok(account.WorkingGroups);
            });

            app.MapGet("/api/workinggroups/{ownerId}/unknownpatient", (Guid ownerId, HttpRequest request) =>
            {
                Account account = User(request);
                if (account == null || !account.WorkingGroups.Any(g => g.OwnerId == ownerId))
                {
                    return Results.Unauthorized();
                }
                return Results.Ok(new { id = ownerId, firstName = "Unknown", lastName = "Patient" });
            });

            app.MapPost("/api/measurements", (JsonElement measurement, HttpRequest request) =>
            {
                Account account = User(request);
                if (account == null || !measurement.TryGetProperty("ownerId", out JsonElement owner) || owner.ValueKind != JsonValueKind.String
                    || !account.WorkingGroups.Any(g => g.OwnerId == owner.GetGuid()))
                {
                    return Results.Unauthorized();
                }
                string folder = Path.Combine(uploads, owner.GetGuid().ToString());
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, measurement.GetProperty("id").GetGuid() + ".json"), measurement.GetRawText());
                return Results.Ok();
            });

            return app;
        }
    }
}
