/*
 * Starts an in-process CloudServer on a free loopback port with a one-account file in a fresh
 * temporary folder, then drives mRECORDSLoginViewModel and GoingOfflineViewModel against it. The
 * constructor writes static settings (ServerUrl and DataSerializer.SettingsFolder), so every test
 * in the class depends on them being reset there before it runs. The login test follows the
 * two-factor path: password, a wrong SMS code, a request for a fresh code, then the right code
 * read back from captured console text. It then checks that the token is stored and that logout
 * clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using AbpiMdApp.mRECORDS;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, account
        /// file and server.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralvinex-cloud-" + Guid.NewGuid().ToString("N"));
        private readonly WebApplication server;

        public CloudTests()
        {
            Directory.CreateDirectory(folder);
            string accounts = Path.Combine(folder, "accounts.json");
            // The single account requires an SMS code and belongs to exactly one working group,
            // "Practice", which the login test later expects to be selected.
            File.WriteAllText(accounts, "[{\"userName\":\"nurse@example.org\",\"password\":\"right\",\"emailConfirmed\":true,\"smsRequired\":true," +
                "\"workingGroups\":[{\"ownerId\":\"0b7d4e21-8c3a-4f9b-b6de-5a1c9e2f4d10\",\"name\":\"Practice\"}]}]");
            // Binding to port 0 makes the system choose a free port; the listener is stopped again
            // so the server can bind that port number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = CloudServer.CloudServerApp.Build(new[] { "--urls", $"http://127.0.0.1:{port}", "--accounts", accounts, "--uploads", Path.Combine(folder, "uploads") });
            server.StartAsync().Wait();
            // Both settings are static, so the view model and the serializer reach this server and
            // this folder without being passed them.
            mRECORDSLoginViewModel.ServerUrl = $"http://127.0.0.1:{port}/";
            DataSerializer.SettingsFolder = folder;
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted, because its uploads folder lies
            // inside it.
            server.StopAsync().Wait();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            var login = new mRECORDSLoginViewModel { UserName = "nurse@example.org", Password = "wrong" };

            login.Login();

            // A refused password must leave no token in memory and none saved to the settings
            // folder.
            Assert.Equal(Localization.Get("mRECLoginErrorCredentials"), login.ErrorMessage);
            Assert.Null(login.UserToken);
            Assert.Null(DataSerializer.LoadFileOrDefault<mRECORDSLoginViewModel.UserTokenData>());
        }

        [Fact]
        public void LoginWithSmsCodeStoresTheTokenAndLogoutClearsIt()
        {
            var login = new mRECORDSLoginViewModel { UserName = "nurse@example.org", Password = "right" };
            // Console output is captured because Code reads the SMS code from it; the finally
            // block restores the console even if Login throws.
            var console = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(console);
            try
            {
                login.Login();
            }
            finally
            {
                Console.SetOut(previous);
            }
            Assert.True(login.SmsCodeRequired);

            // A wrong code keeps the account in the two-factor step and sets the two-factor error
            // text instead of the credentials one.
            login.SmsCode = "wrong";
            login.Login();
            Assert.Equal(Localization.Get("mRECLoginErrorTFA"), login.ErrorMessage);

            Console.SetOut(console);
            try
            {
                // Code takes the last match, so if this login with an empty code writes a new
                // code, that one is used rather than the first.
                login.SmsCode = "";
                login.Login();
            }
            finally
            {
                Console.SetOut(previous);
            }
            login.SmsCode = Code(console);
            login.Password = "right";
            login.Login();

            Assert.Null(login.ErrorMessage);
            // A full login moves SelectedIndex to 4 and picks the account's only working group.
            Assert.Equal(4, login.SelectedIndex);
            Assert.Equal("Practice", login.WorkingGroupViewModel.SelectedWorkingGroup.Name);
            var stored = DataSerializer.LoadFileOrDefault<mRECORDSLoginViewModel.UserTokenData>();
            Assert.Equal(login.UserToken, stored.Token);
            Assert.Equal("nurse@example.org", stored.UserName);

            bool loggedIn = false;
            // The handler is attached before GetUnknownPatient so the UserLoggedIn event it raises
            // is seen.
            login.UserLoggedIn += (s, e) => loggedIn = true;
            Assert.True(login.GetUnknownPatient());
            Assert.True(loggedIn);

            login.Logout();
            Assert.Null(login.UserToken);
            Assert.Equal(0, login.SelectedIndex);
            Assert.Null(DataSerializer.LoadFileOrDefault<mRECORDSLoginViewModel.UserTokenData>());
        }

        [Fact]
        public void OfflineCodeIsRefusedWhenEmptyOrWrong()
        {
            // Both an empty code and a well-formed but wrong code must be refused for this user.
            Assert.False(new GoingOfflineViewModel { UserName = "nurse@example.org" }.OfflineCodeValid);
            Assert.False(new GoingOfflineViewModel { UserName = "nurse@example.org", OfflineCode = "ABCDE - FGHIJ - KLMNO" }.OfflineCodeValid);
        }

        private static string Code(StringWriter console)
        {
            // Finds every six-digit code written for any user and takes the newest; Last throws if
            // the output holds none.
            return Regex.Matches(console.ToString(), @"SMS code for \S+: (\d{6})").Last().Groups[1].Value;
        }
    }
}
