/*
 * Drives the application over HTTP through the shared host fixture and checks each answer twice:
 * in the returned JSON envelope, and directly in the database through the fixture's SQL helper.
 * Users are registered with random names, so the tests do not depend on one another's data. One
 * test changes a global login setting and restores it in finally. Another edits the counter file
 * in the data folder to show that numbers continue from whatever the file holds.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WeOnlineApp.Tests
{
    /// <summary>Session, tenant check, self-registration, UI theme and number issuing through the host.</summary>
    [Collection("host")]
    public class AccountTests
    {
        /// <summary>
        /// Every class in the "host" collection receives this same fixture instance and xUnit does
        /// not run them in parallel, so a database row or setting changed here is visible to the
        /// other test classes.
        /// </summary>
        private readonly HostFixture _host;

        public AccountTests(HostFixture host) => _host = host;

        /// <summary>An anonymous client of tenant 1 (ABP's tenant header).</summary>
        private HttpClient TenantClient()
        {
            var client = _host.CreateClient();
            // Registration is anonymous, so the tenant comes only from this header. The TenantId =
            // 1 check after registering depends on it.
            client.DefaultRequestHeaders.Add("Abp-TenantId", "1");
            return client;
        }

        private async Task<(string UserName, JObject Result)> RegisterAsync()
        {
            // "reg" plus the first 12 hex digits of a new Guid gives a 15-character name that no
            // other run or test is likely to reuse.
            var userName = "reg" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var result = await HostFixture.CallAsync(TenantClient(), "account/register",
                new { name = "Reg", surname = "User", userName, emailAddress = userName + "@example.com", password = "Pass123!" });
            return (userName, result);
        }

        [Fact]
        public async Task Register_creates_a_tenant_user_who_signs_in_and_sees_the_session()
        {
            var (userName, register) = await RegisterAsync();

            Assert.True((bool)register["success"], register.ToString());
            Assert.True((bool)register["result"]["canLogin"]);
            // Exactly one row must match: the user is in tenant 1, active, with an unconfirmed
            // email, and the stored password is not the plain text that was sent.
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM [User] WHERE UserName = @p0 AND TenantId = 1 AND IsActive = 1 AND IsEmailConfirmed = 0 AND Password <> 'Pass123!'", userName));

            // Sets fields that registration leaves alone, so the session call can be shown to
            // return the stored values rather than defaults.
            _host.Sql("UPDATE [User] SET AvatarImagePath = 'a.png', UserType = 2, AccountType = 1 WHERE UserName = @p0", userName);
            var client = await _host.SignInAsync(userName, "Pass123!");
            var info = (await HostFixture.CallAsync(client, "session/getCurrentLoginInformations"))["result"];
            Assert.Equal("Reg", (string)info["user"]["name"]);
            Assert.Equal(userName, (string)info["user"]["userName"]);
            Assert.Equal(userName + "@example.com", (string)info["user"]["emailAddress"]);
            Assert.Equal("a.png", (string)info["user"]["avatarImagePath"]);
            Assert.Equal(2, (int)info["user"]["userType"]);
            Assert.Equal(1, (int)info["user"]["accountType"]);
            Assert.Equal(1, (int)info["tenant"]["id"]);
            Assert.Equal("Default", (string)info["tenant"]["tenancyName"]);

            // A client that has neither signed in nor sent the tenant header gets null for both
            // user and tenant.
            var anonymous = (await HostFixture.CallAsync(_host.CreateClient(), "session/getCurrentLoginInformations"))["result"];
            Assert.Equal(JTokenType.Null, anonymous["user"].Type);
            Assert.Equal(JTokenType.Null, anonymous["tenant"].Type);
        }

        [Fact]
        public async Task Register_CanLogin_follows_the_email_confirmation_setting()
        {
            // Turning this setting on must make registration report canLogin false and make a
            // later login fail.
            const string name = "Abp.Zero.UserManagement.IsEmailConfirmationRequiredForLogin";
            var admin = await _host.SignInAsync();
            var changed = await HostFixture.CallAsync(admin, "settings/update", new { name, value = "true" });
            Assert.True((bool)changed["success"], changed.ToString());
            // The setting applies to every test sharing the host, so finally switches it back even
            // if an assertion fails; otherwise later registrations could not sign in.
            try
            {
                var (userName, register) = await RegisterAsync();
                Assert.True((bool)register["success"], register.ToString());
                Assert.False((bool)register["result"]["canLogin"]);
                var login = await HostFixture.LoginAsync(_host.CreateClient(), userName, "Pass123!");
                Assert.False((bool)login["success"]);
            }
            finally
            {
                await HostFixture.CallAsync(admin, "settings/update", new { name, value = "false" });
            }
        }

        [Fact]
        public async Task IsTenantAvailable_tells_available_not_found_inactive_and_refuses_a_missing_name()
        {
            var client = _host.CreateClient();
            async Task<JObject> Check(object input) => await HostFixture.CallAsync(client, "account/isTenantAvailable", input);

            var available = await Check(new { tenancyName = "Default" });
            // The state values asserted are 1 for available (with the tenant id), 3 for an unknown
            // name and 2 for an inactive tenant; only state 1 carries a tenantId.
            Assert.Equal(1, (int)available["result"]["state"]);
            Assert.Equal(1, (int)available["result"]["tenantId"]);

            var unknown = await Check(new { tenancyName = "no-such-" + Guid.NewGuid().ToString("N") });
            Assert.Equal(3, (int)unknown["result"]["state"]);
            Assert.Equal(JTokenType.Null, unknown["result"]["tenantId"].Type);

            var inactiveName = "off" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The inactive tenant is written straight into the table with IsActive = 0, and its
            // random name keeps it from clashing with earlier runs.
            _host.Sql("INSERT INTO Tenant (TenancyName, Name, IsActive, CreationTime) VALUES (@p0, @p0, 0, '2026-01-01 00:00:00')", inactiveName);
            var inactive = await Check(new { tenancyName = inactiveName });
            Assert.Equal(2, (int)inactive["result"]["state"]);
            Assert.Equal(JTokenType.Null, inactive["result"]["tenantId"].Type);

            // Without a tenancy name the call fails input validation instead of returning a state.
            var missing = await Check(new { });
            Assert.False((bool)missing["success"]);
            Assert.NotNull(missing["error"]["validationErrors"]);
        }

        [Fact]
        public async Task ChangeUiTheme_stores_the_theme_for_the_signed_in_user_only()
        {
            var (userA, _) = await RegisterAsync();
            var (userB, _) = await RegisterAsync();
            var a = await _host.SignInAsync(userA, "Pass123!");
            var b = await _host.SignInAsync(userB, "Pass123!");
            // The theme is stored as an App.UiTheme row in SysSetting keyed by the user's id, so
            // each user's value is read separately.
            const string themeOf = "SELECT Value FROM SysSetting WHERE Name = 'App.UiTheme' AND UserId = (SELECT Id FROM [User] WHERE UserName = @p0)";

            // B sets a theme first, so A's later change can be shown to leave B's row untouched.
            Assert.True((bool)(await HostFixture.CallAsync(b, "configuration/changeUiTheme", new { theme = "blue" }))["success"]);
            var changed = await HostFixture.CallAsync(a, "configuration/changeUiTheme", new { theme = "dark" });

            Assert.True((bool)changed["success"], changed.ToString());
            Assert.Equal("dark", _host.Sql(themeOf, userA));
            Assert.Equal("blue", _host.Sql(themeOf, userB));

            // An empty theme is refused and A keeps "dark"; after that, an anonymous client is
            // refused outright.
            var empty = await HostFixture.CallAsync(a, "configuration/changeUiTheme", new { theme = "" });
            Assert.False((bool)empty["success"]);
            Assert.Equal("dark", _host.Sql(themeOf, userA));
            Assert.False((bool)(await HostFixture.CallAsync(_host.CreateClient(), "configuration/changeUiTheme", new { theme = "red" }))["success"]);
        }

        /// <summary>
        /// Returns the next number issued for the given counter type.
        /// </summary>
        private static async Task<int> NextGuidAsync(HttpClient client, string type) =>
            (int)(await HostFixture.CallAsync(client, "sysAppGuid/getAppGuid", new { type }))["result"];

        [Fact]
        public async Task GetAppGuid_increases_per_type_from_the_stored_counters()
        {
            var admin = await _host.SignInAsync();

            var s1 = await NextGuidAsync(admin, "S");
            var g1 = await NextGuidAsync(admin, "G");
            var s2 = await NextGuidAsync(admin, "S");
            var g2 = await NextGuidAsync(admin, "G");
            // The calls are interleaved so that S and G are seen to count separately: each
            // advances by one no matter how many calls the other type got in between.
            Assert.True(s1 > 0 && g1 > 0);
            Assert.Equal(s1 + 1, s2);
            Assert.Equal(g1 + 1, g2);

            // the counters are read from the data folder's file on each call, so they hold across a restart
            var file = Path.Combine(_host.DataFolder, "AppGuid.txt");
            // The file holds one "type=last number" line per type. For example, with s2 = 5 the
            // line S=5 is rewritten to S=105, and the next S number must be 106.
            Assert.Contains($"S={s2}", File.ReadAllLines(file));
            File.WriteAllText(file, File.ReadAllText(file).Replace($"S={s2}", $"S={s2 + 100}"));
            Assert.Equal(s2 + 101, await NextGuidAsync(admin, "S"));
        }
    }
}
