using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WeOnlineApp.Web;
using Xunit;

namespace WeOnlineApp.Tests
{
    /// <summary>
    /// The real host on a fresh data folder (new SQLite file), plus the WeEngine stand-in server
    /// (started here unless something already listens on its port). ABP keeps one IoC container per
    /// process, so every test class shares this one instance through the "host" collection.
    /// </summary>
    public class HostFixture : WebApplicationFactory<Program>
    {
        public static readonly string RepoRoot = typeof(HostFixture).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;

        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "weonlineapp-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;

        public HostFixture()
        {
            // The host reads App.config through ConfigurationManager; under the test runner the
            // entry assembly is testhost, so point it at the web project's copy.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "WeOnlineApp.Web.dll.config"));
            if (PortOpen(5081)) return;
            var project = Path.Combine(RepoRoot, "stubs", "WeEngineServer");
            _server = Process.Start(new ProcessStartInfo("dotnet", $"run --project \"{project}\"") { WorkingDirectory = project, UseShellExecute = false });
            for (var i = 0; i < 240 && !(PortOpen(5081) && PortOpen(18830)); i++)
            {
                if (_server.HasExited) throw new Exception("stubs/WeEngineServer exited with " + _server.ExitCode);
                Thread.Sleep(500);
            }
        }

        private static bool PortOpen(int port)
        {
            using var client = new TcpClient();
            try { client.Connect("127.0.0.1", port); return true; }
            catch (SocketException) { return false; }
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("DataFolder", DataFolder);

        /// <summary>A client with its own cookie jar, signed in as the given user.</summary>
        public async Task<HttpClient> SignInAsync(string user = "admin", string password = "123qwe", string tenancyName = "Default")
        {
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var login = await LoginAsync(client, user, password, tenancyName);
            Assert.True((bool)login["success"], login.ToString());
            return client;
        }

        public static async Task<JObject> LoginAsync(HttpClient client, string user, string password, string tenancyName = "Default") =>
            await SendAsync(client, HttpMethod.Post, "/Account/Login", new { tenancyName, usernameOrEmailAddress = user, password });

        /// <summary>
        /// Calls /api/services/app/{service}/{method} (e.g. "session/getCurrentLoginInformations") with ABP's
        /// conventional verb for the method name, and returns the response's JSON: ABP's {result, success, error}.
        /// </summary>
        public static Task<JObject> CallAsync(HttpClient client, string serviceMethod, object input = null, HttpMethod verb = null)
        {
            var method = serviceMethod.Split('/').Last().ToLowerInvariant();
            verb ??= method.StartsWith("get") ? HttpMethod.Get
                : method.StartsWith("update") || method.StartsWith("put") ? HttpMethod.Put
                : method.StartsWith("delete") || method.StartsWith("remove") ? HttpMethod.Delete
                : HttpMethod.Post;
            return SendAsync(client, verb, "/api/services/app/" + serviceMethod, input);
        }

        public static async Task<JObject> SendAsync(HttpClient client, HttpMethod verb, string url, object input)
        {
            var request = new HttpRequestMessage(verb, url);
            if (input != null && (verb == HttpMethod.Get || verb == HttpMethod.Delete))
            {
                var query = new StringBuilder();
                Flatten(JToken.FromObject(input), "", query);
                request.RequestUri = new Uri(url + "?" + query.ToString().TrimStart('&'), UriKind.Relative);
            }
            else if (input != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(input), Encoding.UTF8, "application/json");
            }
            var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            try { return JObject.Parse(text); }
            catch (JsonReaderException) { throw new Exception($"{(int)response.StatusCode} {verb} {url}: {text}"); }
        }

        private static void Flatten(JToken token, string prefix, StringBuilder query)
        {
            if (token is JObject obj)
                foreach (var p in obj.Properties()) Flatten(p.Value, prefix == "" ? p.Name : prefix + "." + p.Name, query);
            else if (token is JArray array)
                for (var i = 0; i < array.Count; i++) Flatten(array[i], $"{prefix}[{i}]", query);
            else if (token.Type != JTokenType.Null)
                query.Append('&').Append(Uri.EscapeDataString(prefix)).Append('=').Append(Uri.EscapeDataString(((JValue)token).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>Runs SQL on the host's database (parameters @p0, @p1, ...) and returns the first cell.</summary>
        public object Sql(string sql, params object[] args)
        {
            using var connection = new SQLiteConnection($"Data Source={Path.Combine(DataFolder, "WeOnlineApp.db")}");
            connection.Open();
            using var command = new SQLiteCommand(sql, connection);
            for (var i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, args[i]);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// A SignalR client (/signalr through the test server) joined to the group; collects what the
        /// host sends it as the given client method.
        /// </summary>
        public async Task<BlockingCollection<string>> ListenAsync(string group, string method)
        {
            var connection = new HubConnectionBuilder()
                .WithUrl(new Uri(Server.BaseAddress, "signalr"), HttpTransportType.LongPolling, o => o.HttpMessageHandlerFactory = _ => Server.CreateHandler())
                .Build();
            var got = new BlockingCollection<string>();
            connection.On<string>(method, got.Add);
            await connection.StartAsync();
            await connection.InvokeAsync("JoinGroup", group);
            return got;
        }

        /// <summary>The next message pushed to a listener, as JSON.</summary>
        public static JObject Next(BlockingCollection<string> got)
        {
            Assert.True(got.TryTake(out var item, TimeSpan.FromSeconds(10)), "nothing pushed");
            return JObject.Parse(item);
        }

        /// <summary>Creates a camp (state 1) on the given package through CampAppService; returns its number.</summary>
        public async Task<string> CreateCampAsync(HttpClient admin, string packageNo = "PKG001")
        {
            var name = "camp-" + Guid.NewGuid().ToString("N");
            var created = await CallAsync(admin, "camp/create", new { name, packageNo, packageName = packageNo, organizer = "tests" });
            Assert.True((bool)created["success"], created.ToString());
            return (string)Sql("SELECT Id FROM CampInfo WHERE Name = @p0", name);
        }

        /// <summary>Creates a camp on package PKG001, tags it (T01,T02) and activates it (state 2); returns its number.</summary>
        public async Task<string> CreateActiveCampAsync(HttpClient admin)
        {
            var no = await CreateCampAsync(admin);
            var tagged = await CallAsync(admin, "camp/behaviorTag", new { campNo = no, behaviorTagNos = "T01,T02" });
            Assert.True((bool)tagged["success"], tagged.ToString());
            var activated = await CallAsync(admin, "camp/changeState", new { id = no, campState = 2 });
            Assert.True((bool)activated["success"], activated.ToString());
            return no;
        }

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Creates a user through Users.Create; returns its id and issued user name (password 123qwe).</summary>
        public async Task<(long Id, string UserName)> CreateUserAsync(HttpClient caller, int userType, int accountType = 1, string roleNames = null)
        {
            var email = Unique("u") + "@test.local";
            Ok(await CallAsync(caller, "users/create", new { name = "n", surname = "s", emailAddress = email, userType, accountType, roleNames }));
            var id = Convert.ToInt64(Sql("SELECT Id FROM [User] WHERE EmailAddress = @p0", email));
            return (id, (string)Sql("SELECT UserName FROM [User] WHERE Id = @p0", id));
        }

        /// <summary>
        /// A client signed in as a new user of tenant 1: given an admin's client, one that Users.Create makes with the type and
        /// roles (password 123qwe); otherwise one registered as "Reg" (password Pass123!).
        /// </summary>
        public async Task<HttpClient> SignInNewUserAsync(HttpClient admin = null, int userType = 1, string roleNames = "Admin")
        {
            if (admin != null) return await SignInAsync((await CreateUserAsync(admin, userType, roleNames: roleNames)).UserName);
            var client = CreateClient();
            client.DefaultRequestHeaders.Add("Abp-TenantId", "1");
            var userName = Unique("u");
            Ok(await CallAsync(client, "account/register", new { name = "Reg", surname = "User", userName, emailAddress = userName + "@example.com", password = "Pass123!" }));
            return await SignInAsync(userName, "Pass123!");
        }

        /// <summary>
        /// A new user creates a ready play (through <paramref name="method"/>) on a new active camp, and that many new members
        /// join and get ready; with <paramref name="running"/> the creator starts it and it is set running as the engine would.
        /// </summary>
        public async Task<(HttpClient Creator, string Id, string Code, HttpClient[] Members)> NewPlayAsync(int members = 0, bool running = false, string method = "createPlay", int playModel = 2)
        {
            var creator = await SignInNewUserAsync();
            var name = Unique("play-");
            var code = (string)await Result(CallAsync(creator, "campPlay/" + method, new { name, campNo = await CreateActiveCampAsync(await SignInAsync()), playModel, isPublic = true, playRoleNames = "R01,R02" }));
            var id = (string)Sql("SELECT Id FROM CampPlayInfo WHERE Name = @p0", name);
            var clients = new HttpClient[members];
            for (var i = 0; i < members; i++)
            {
                await Result(CallAsync(clients[i] = await SignInNewUserAsync(), "campPlay/join", new { id }));
                await Result(CallAsync(clients[i], "campPlay/ready", new { id, role = "R01" }));
            }
            if (running)
            {
                Ok(await CallAsync(creator, "campPlay/start", new { id }));
                SetRunning(id);
            }
            return (creator, id, code, clients);
        }

        /// <summary>Sets a play running (round 1, running info), as the engine would.</summary>
        public void SetRunning(string id) =>
            Sql("UPDATE CampPlayInfo SET PlayState = 2, RoundIndex = 1, RunningInfo = @p1 WHERE Id = @p0", id, new JObject { ["Id"] = id }.ToString());

        /// <summary>Asserts ABP's success flag and returns the response.</summary>
        public static JObject Ok(JObject response)
        {
            Assert.True((bool)response["success"], response.ToString());
            return response;
        }

        /// <summary>Asserts ABP's success flag and returns the result.</summary>
        public static async Task<JToken> Result(Task<JObject> call) => Ok(await call)["result"];

        /// <summary>Asserts a refusal, whose message contains the text when one is given.</summary>
        public static void Refused(JObject response, string text = null)
        {
            Assert.False((bool)response["success"], response.ToString());
            if (text != null) Assert.Contains(text, (string)response["error"]["message"]);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_server != null && !_server.HasExited) _server.Kill(true);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
