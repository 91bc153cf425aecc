/*
 * Sends the dashboard service calls over one shared HttpClient, putting together the URL and the
 * session headers from DashboardSMData. Send parses every response body as JSON and throws on a
 * 401. Call also throws when a JSON object carries an errorMessage. GetPanel instead returns that
 * message inside a ServerResponse whose IsSuccess is false. The public methods map the JSON to the
 * caller's type, and VersionCheck and the EULA methods also keep their results in
 * Application.Current.Properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IxreVo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Dashboards
{
    /* Calls the E2 Shop System web services of the server in DashboardSMData (JSON over HTTP).
     * Requests carry the APIKey and SessionToken headers; an unknown or expired session answers 401,
     * which is thrown so that NavigationScreen.AttemptServiceCall logs in again and repeats the call.
     */
    public class DashboardsServiceManager
    {
        public static class Versions
        {
            public const int Eula = 6;
        }

        public int APIVersion => 7;

        public SMData DashboardSMData { get; } = new SMData();

        /// <summary>
        /// smdata is the same SMData instance as DashboardSMData, not a copy.
        /// </summary>
        public SMData smdata => DashboardSMData;

        private readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The key contains the build version, so each new version counts as not yet accepted.
        /// </summary>
        private string EulaKey => "EulaAccepted" + DependencyService.Get<IBuildVersion>().GetVersion();

        public async Task<bool> VersionCheck()
        {
            JToken json = await Call(HttpMethod.Get, "version");
            Application.Current.Properties["ShopAPIMin"] = json["APIMin"].ToString();
            Application.Current.Properties["ShopAPIMax"] = json["APIMax"].ToString();
            Application.Current.Properties["ShopBuild"] = json["Build"].ToString();
            // Both bounds are inclusive: with APIMin 5 and APIMax 7, version 7 passes. The three
            // values are stored as strings first, even when the check fails.
            return APIVersion >= (int)json["APIMin"] && APIVersion <= (int)json["APIMax"];
        }

        public async Task<Dictionary<string, object>> Register()
        {
            // Register and Login go through Send, not Call, so an errorMessage returned with a
            // non-401 status comes back as part of the dictionary instead of being thrown.
            return (await Send(HttpMethod.Post, "register", Credentials)).ToObject<Dictionary<string, object>>();
        }

        public async Task<Dictionary<string, string>> Login()
        {
            return (await Send(HttpMethod.Post, "login", Credentials)).ToObject<Dictionary<string, string>>();
        }

        public bool CheckIsEulaAccepted()
        {
            // Only checks the local key; the server is not asked.
            return Application.Current.Properties.ContainsKey(EulaKey);
        }

        public async Task RegisterEulaAccepted(params object[] args)
        {
            await Call(HttpMethod.Post, "eula");
            // The flag is stored only after the POST succeeded, because a failing Call throws
            // before this line.
            Application.Current.Properties[EulaKey] = true;
            await Application.Current.SavePropertiesAsync();
        }

        public async Task<Stream> DownloadEulaPDF(params object[] args)
        {
            using (HttpResponseMessage response = await client.SendAsync(Request(HttpMethod.Get, "eula")))
            {
                response.EnsureSuccessStatusCode();
                // The bytes are copied into a MemoryStream because the response is disposed when
                // the using block ends.
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        public async Task<T> GetMiscDashboardData<T>(params object[] args)
        {
            return (await Call(HttpMethod.Get, "misc")).ToObject<T>();
        }

        public async Task<T> GetDashboardMenuItems<T>(params object[] args)
        {
            return (await Call(HttpMethod.Get, "dashboards")).ToObject<T>();
        }

        // args: DashID, PanelID, isiOS
        public Task<ServerResponse<T>> GetDashboardPanelHTML<T>(params object[] args)
        {
            // The isiOS argument does not take part in the request.
            return GetPanel<T>(HttpMethod.Get, $"dashboards/{args[0]}/panels/{args[1]}");
        }

        // args: DashID, PanelID, isiOS
        public Task<ServerResponse<T>> RefreshDashboardPanel<T>(params object[] args)
        {
            return GetPanel<T>(HttpMethod.Post, $"dashboards/{args[0]}/panels/{args[1]}/refresh");
        }

        // args: DashID
        public async Task<ServerResponse<T>> CheckDashboardAccess<T>(params object[] args)
        {
            JToken json = await Call(HttpMethod.Get, $"dashboards/{args[0]}/access");
            // Call throws on errorMessage, so this path only ever builds a successful response.
            return new ServerResponse<T> { IsSuccess = true, CustomData = { ["HasAccess"] = (bool)json["HasAccess"] } };
        }

        private object Credentials => new
        {
            DashboardSMData.APIKey,
            DashboardSMData.UserName,
            DashboardSMData.Password,
            DashboardSMData.Terminal
        };

        private async Task<ServerResponse<T>> GetPanel<T>(HttpMethod method, string path)
        {
            JToken json = await Send(method, path);
            if (json["errorMessage"] != null)
            {
                // A panel error is returned instead of thrown, so the caller must check IsSuccess
                // or Exception.
                return new ServerResponse<T> { Exception = new Exception((string)json["errorMessage"]) };
            }

            return new ServerResponse<T>
            {
                IsSuccess = true,
                CustomData = { ["PanelData"] = json["PanelData"].ToString(Formatting.None) },
                GridData = json["GridData"].ToObject<T>()
            };
        }

        private async Task<JToken> Call(HttpMethod method, string path)
        {
            JToken json = await Send(method, path);
            // Only objects are checked, because a string key on a JSON array would throw; array
            // answers are returned unchanged.
            if (json is JObject && json["errorMessage"] != null)
            {
                throw new Exception((string)json["errorMessage"]);
            }
            return json;
        }

        private async Task<JToken> Send(HttpMethod method, string path, object body = null)
        {
            HttpRequestMessage request = Request(method, path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            using (HttpResponseMessage response = await client.SendAsync(request))
            {
                // The body is parsed before the status is checked, so any status other than 401,
                // error or not, reaches the caller as JSON.
                JToken json = JToken.Parse(await response.Content.ReadAsStringAsync());
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new Exception((string)json["errorMessage"]);
                }
                return json;
            }
        }

        private HttpRequestMessage Request(HttpMethod method, string path)
        {
            var request = new HttpRequestMessage(method, DashboardSMData.Server.TrimEnd('/') + "/api/" + path);
            request.Headers.Add("APIKey", DashboardSMData.APIKey ?? "");
            // A missing key or token is sent as an empty header, so the request is still made and
            // the server decides.
            request.Headers.Add("SessionToken", DashboardSMData.SessionToken ?? "");
            return request;
        }
    }
}
