/*
 * Login posts the credentials, keeps the returned token through AddUserToken, fetches the working
 * groups and opens the choice page; GetUnknownPatient then checks the chosen group, stores the
 * token again with it and raises UserLoggedIn through OnUserLoggedIn. LoadTokenData replays a
 * stored, unexpired token without a server call, and Logout deletes it. Each network call builds
 * its own HttpClient from ServerUrl and blocks on .Result, so these methods run synchronously on
 * the caller's thread. ErrorMessage, SmsCodeRequired and SelectedIndex carry the outcome to the
 * pages.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using ProtoBuf;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// The cloud account: login with password (and an SMS code when the server asks for one), working group, the stored
    /// token, logout and offline mode. Pages by SelectedIndex: 0 login, 1 logged in, 2 offline code, 3 registration,
    /// 4 working-group choice.
    /// </summary>
    public class mRECORDSLoginViewModel : INotifyPropertyChanged
    {
        private string userName;
        private string password;
        private string smsCode;
        private string userToken;
        private bool hasInternet;
        private bool hasBeenPutOffline;
        private bool canBePutOffline;
        private bool isOffline;
        private int selectedIndex;
        private bool smsCodeRequired;
        private string errorMessage;
        private GoingOfflineViewModel goingOfflineViewModel = new GoingOfflineViewModel();

        /// <summary>
        /// The cloud's base URL, from the settings.
        /// </summary>
        public static string ServerUrl { get; set; } = Properties.Settings.Default.mrecords_server;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler UserLoggedIn;
        public event EventHandler UserLoggedOut;

        public string UserName { get => userName; set { userName = value; NotifyPropertyChanged(nameof(UserName)); } }
        public string Password { get => password; set { password = value; NotifyPropertyChanged(nameof(Password)); } }
        public string SmsCode { get => smsCode; set { smsCode = value; NotifyPropertyChanged(nameof(SmsCode)); } }
        public string UserToken { get => userToken; set { userToken = value; NotifyPropertyChanged(nameof(UserToken)); } }
        public bool HasInternet { get => hasInternet; set { hasInternet = value; NotifyPropertyChanged(nameof(HasInternet)); } }
        public bool HasBeenPutOffline { get => hasBeenPutOffline; set { hasBeenPutOffline = value; NotifyPropertyChanged(nameof(HasBeenPutOffline)); } }
        public bool CanBePutOffline { get => canBePutOffline; set { canBePutOffline = value; NotifyPropertyChanged(nameof(CanBePutOffline)); } }
        public bool IsOffline { get => isOffline; set { isOffline = value; NotifyPropertyChanged(nameof(IsOffline)); } }
        public int SelectedIndex { get => selectedIndex; set { selectedIndex = value; NotifyPropertyChanged(nameof(SelectedIndex)); } }

        /// <summary>
        /// True once the server has asked for the SMS code it sent.
        /// </summary>
        public bool SmsCodeRequired { get => smsCodeRequired; set { smsCodeRequired = value; NotifyPropertyChanged(nameof(SmsCodeRequired)); } }

        /// <summary>
        /// Why the last login or working-group request failed; null after a success.
        /// </summary>
        public string ErrorMessage { get => errorMessage; set { errorMessage = value; NotifyPropertyChanged(nameof(ErrorMessage)); } }

        public GoingOfflineViewModel GoingOfflineViewModel
        {
            get => goingOfflineViewModel;
            set { goingOfflineViewModel = value; NotifyPropertyChanged(nameof(GoingOfflineViewModel)); }
        }

        /// <summary>
        /// Get-only, so the instance stays the same for the login's lifetime; mCLOUDUploader reads
        /// the chosen group through it.
        /// </summary>
        public WorkingGroupViewModel WorkingGroupViewModel { get; } = new WorkingGroupViewModel();

        public RegistrationViewModel RegistrationViewModel { get; } = new RegistrationViewModel();

        /// <summary>
        /// Whether the cloud answers.
        /// </summary>
        public void CheckInternet()
        {
            try
            {
                using (var client = CreateClient(TimeSpan.FromSeconds(3)))
                {
                    // Only a success status within three seconds counts; any exception, a timeout
                    // included, sets HasInternet false.
                    HasInternet = client.GetAsync("api/ping").Result.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                HasInternet = false;
            }
        }

        /// <summary>
        /// Restores a stored, unexpired token and logs the user in with it.
        /// </summary>
        public void LoadTokenData()
        {
            var token = DataSerializer.LoadFileOrDefault<UserTokenData>();
            // A missing file or an expiry at or before now leaves the user logged out and nothing
            // changed.
            if (token == null || token.ExpirationTime <= DateTime.Now)
            {
                return;
            }
            UserName = token.UserName;
            UserToken = token.Token;
            IsOffline = token.Offline;
            if (token.OwnerId.HasValue)
            {
                // A group is restored only when an owner id was stored; its name may still be
                // null.
                WorkingGroupViewModel.SelectedWorkingGroup = new WorkingGroup() { OwnerId = token.OwnerId, Name = token.WorkingGroupName };
            }
            // The stored token is used without asking the server.
            OnUserLoggedIn();
        }

        /// <summary>
        /// Keeps the token of the user (for offline work, a token made here) until its expiry.
        /// </summary>
        public void AddUserToken(string userName, string token, DateTime expirationTime, bool offline)
        {
            UserName = userName;
            UserToken = token;
            IsOffline = offline;
            // Overwrites the stored login. From Login this runs before the groups are fetched, so
            // it saves whatever group was selected before; GetUnknownPatient saves again with the
            // chosen one.
            DataSerializer.SaveObject(new UserTokenData()
            {
                UserName = userName,
                Token = token,
                ExpirationTime = expirationTime,
                Offline = offline,
                OwnerId = WorkingGroupViewModel.SelectedWorkingGroup?.OwnerId,
                WorkingGroupName = WorkingGroupViewModel.SelectedWorkingGroup?.Name
            });
        }

        public void OnUserLoggedIn()
        {
            // The page changes before UserLoggedIn is raised, so handlers already see page 1.
            SelectedIndex = 1;
            UserLoggedIn?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends user name and password (and the SMS code once asked for); on success keeps the token and shows the
        /// working groups to choose from.
        /// </summary>
        public void Login()
        {
            // Cleared first so an old message does not remain after a later success.
            ErrorMessage = null;
            try
            {
                using (var client = CreateClient(TimeSpan.FromSeconds(15)))
                {
                    // SmsCode goes with every attempt, null or empty until the user types one.
                    HttpResponseMessage response = client.PostAsJsonAsync("api/login", new { userName = UserName, password = Password, smsCode = SmsCode }).Result;
                    // The body is parsed on success and failure alike; a reply that is not JSON
                    // throws and ends in the general error.
                    using (JsonDocument reply = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            // A reply without an error field gives null and so the general
                            // message.
                            string error = reply.RootElement.TryGetProperty("error", out JsonElement e) ? e.GetString() : null;
                            // The |= keeps the SMS field shown across later failures: after
                            // SmsCodeRequired, an InvalidCredentials reply still leaves it true;
                            // only a success here or Logout clears it.
                            SmsCodeRequired |= error == "SmsCodeRequired" || error == "SmsCodeInvalid";
                            ErrorMessage = Localization.Get(error == "InvalidCredentials" ? "mRECLoginErrorCredentials"
                                : error == "EmailNotConfirmed" ? "mRECLoginErrorEmailNotConfirmed"
                                : error == "SmsCodeRequired" ? "mRECSMSCode"
                                : error == "SmsCodeInvalid" ? "mRECLoginErrorTFA"
                                : "mRECLoginErrorGeneral");
                            return;
                        }
                        // A reply without token or expiresAt throws KeyNotFoundException, caught
                        // as the general error; the token is kept as an online one.
                        AddUserToken(UserName, reply.RootElement.GetProperty("token").GetString(), reply.RootElement.GetProperty("expiresAt").GetDateTime(), false);
                    }
                    // Cleared only after the token is stored, so a failed attempt keeps password
                    // and code for a retry.
                    Password = "";
                    SmsCode = "";
                    SmsCodeRequired = false;

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserToken);
                    // Fetched with the new token, so the groups are asked for only after the login
                    // succeeded.
                    var groups = client.GetFromJsonAsync<WorkingGroup[]>("api/workinggroups").Result;
                    WorkingGroupViewModel.WorkingGroups = new ObservableCollection<WorkingGroup>(groups);
                    // The first group is preselected; null when the list is empty.
                    WorkingGroupViewModel.SelectedWorkingGroup = groups.FirstOrDefault();
                    if (!groups.Any())
                    {
                        ErrorMessage = Localization.Get("mRECNoWorkingGroupAvailable");
                    }
                    // The choice page opens even without groups, showing the message set above.
                    SelectedIndex = 4;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex.InnerException is HttpRequestException || ex.InnerException is TaskCanceledException)
            {
                // Reached through the filter above: .Result wraps failures in an
                // AggregateException, so a refused connection shows as an inner
                // HttpRequestException and a timeout as an inner TaskCanceledException.
                ErrorMessage = Localization.Get("mRECLoginErrorConnection");
            }
            catch (Exception)
            {
                // Anything else, such as an unparsable reply or a missing field.
                ErrorMessage = Localization.Get("mRECLoginErrorGeneral");
            }
        }

        /// <summary>
        /// Forgets the token and returns to the login page.
        /// </summary>
        public void Logout()
        {
            // Removed first, so a later start cannot log back in through LoadTokenData.
            DataSerializer.RemoveObject<UserTokenData>(null, null, null, null);
            UserToken = null;
            IsOffline = false;
            Password = "";
            SmsCode = "";
            SmsCodeRequired = false;
            SelectedIndex = 0;
            // The user name and the working groups stay as they were.
            UserLoggedOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the cloud for the selected working group's unknown-patient record; on success the group is kept with
        /// the token and the user is logged in.
        /// </summary>
        public bool GetUnknownPatient()
        {
            try
            {
                using (var client = CreateClient(TimeSpan.FromSeconds(15)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", UserToken);
                    // Needs a selected group, since a null one throws and ends in the catch; only
                    // the status code is used, the body is not read.
                    var response = client.GetAsync($"api/workinggroups/{WorkingGroupViewModel.SelectedWorkingGroup.OwnerId}/unknownpatient").Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        ErrorMessage = Localization.Get("mRECLoginErrorGeneral");
                        return false;
                    }
                }
                var stored = DataSerializer.LoadFileOrDefault<UserTokenData>();
                // Keeps the stored expiry, or one day from now when nothing is stored, and saves
                // the chosen group with the token.
                AddUserToken(UserName, UserToken, stored?.ExpirationTime ?? DateTime.Now.AddDays(1), false);
                OnUserLoggedIn();
                return true;
            }
            catch (Exception)
            {
                // Every exception here, not only connection errors, shows the connection message.
                ErrorMessage = Localization.Get("mRECLoginErrorConnection");
                return false;
            }
        }

        internal static HttpClient CreateClient(TimeSpan timeout)
        {
            // Each call gets its own client. ServerUrl must be an absolute URI, else the Uri
            // constructor throws; relative paths such as api/login resolve against it, so without
            // a trailing slash its last path segment is replaced.
            return new HttpClient() { BaseAddress = new Uri(ServerUrl), Timeout = timeout };
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// The stored login.
        /// </summary>
        [ProtoContract]
        public class UserTokenData
        {
            /// <summary>
            /// These numbers fix the stored token file's format; renumbering them makes a stored
            /// login read into the wrong fields.
            /// </summary>
            [ProtoMember(1)]
            public string UserName { get; set; }
            [ProtoMember(2)]
            public string Token { get; set; }
            /// <summary>
            /// Compared with DateTime.Now by LoadTokenData.
            /// </summary>
            [ProtoMember(3)]
            public DateTime ExpirationTime { get; set; }
            [ProtoMember(4)]
            public bool Offline { get; set; }
            /// <summary>
            /// Null when no group was selected at saving; LoadTokenData then restores none.
            /// </summary>
            [ProtoMember(5)]
            public Guid? OwnerId { get; set; }
            [ProtoMember(6)]
            public string WorkingGroupName { get; set; }
        }
    }
}
