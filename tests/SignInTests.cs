/*
 * Signs in through the shared host fixture and asks the session endpoint who is signed in. A
 * correct admin login shows the user and the Default tenant. A wrong password fails, leaves a
 * login attempt row with the invalid-password result and leaves no user in the session.
 */
using System.Threading.Tasks;
using IwbZero.Authorization.Base.Users;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WeOnlineApp.Tests
{
    [Collection("host")]
    public class SignInTests
    {
        private readonly HostFixture _host;

        public SignInTests(HostFixture host) => _host = host;

        [Fact]
        public async Task Admin_signs_in_and_the_session_shows_the_user_and_tenant()
        {
            var client = await _host.SignInAsync("admin", "123qwe", "Default");

            var info = await HostFixture.CallAsync(client, "session/getCurrentLoginInformations");

            Assert.True((bool)info["success"], info.ToString());
            Assert.Equal("admin", (string)info["result"]["user"]["userName"]);
            Assert.Equal("Default", (string)info["result"]["tenant"]["tenancyName"]);
        }

        [Fact]
        public async Task A_wrong_password_is_refused()
        {
            var client = _host.CreateClient();

            var login = await HostFixture.LoginAsync(client, "admin", "wrong-password");

            Assert.False((bool)login["success"]);
            Assert.NotNull((string)login["error"]["message"]);
            // The attempt row is matched by user name and the numeric value of
            // IwbLoginResultType.InvalidPassword. Because only a non-zero count is required, any
            // earlier failed admin attempt in the shared database also satisfies it.
            Assert.NotEqual(0L, _host.Sql("SELECT COUNT(*) FROM UserLoginAttempt WHERE UserNameOrEmailAddress = @p0 AND Result = @p1",
                "admin", (int)IwbLoginResultType.InvalidPassword));
            var info = await HostFixture.CallAsync(client, "session/getCurrentLoginInformations");
            Assert.Equal(JTokenType.Null, info["result"]["user"].Type);
        }
    }
}
