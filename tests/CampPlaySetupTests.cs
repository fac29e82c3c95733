/*
 * Integration tests for setting up camp plays. They cover the create variants and their codes,
 * lookup by code, CRUD and select lists, joining, and the ready, role, cancel and quit cycle of a
 * participant. They also cover the participant and running-play queries for the signed-in user.
 * Every test makes fresh users and plays through the shared fixture, then checks CampPlayInfo and
 * CampPlayUserInfo by SQL and checks GetUserChange pushes to the group named by the invitation
 * code.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Camp plays, setting up: create, find by code, join, ready, quit, participants, lists.</summary>
    [Collection("host")]
    public class CampPlaySetupTests
    {
        private readonly HostFixture _host;

        public CampPlaySetupTests(HostFixture host) => _host = host;

        /// <summary>
        /// Reads the user id of the participant holding a role in a play; the long cast assumes
        /// exactly one such row.
        /// </summary>
        private long UserId(string playNo, string role) => (long)_host.Sql("SELECT PlayUserId FROM CampPlayUserInfo WHERE PlayNo = @p0 AND Role = @p1", playNo, role);

        [Fact]
        public async Task CreatePlay_and_its_variants_make_a_ready_play_with_a_code_and_the_creators_row()
        {
            foreach (var method in new[] { "createPlay", "createRecord" })
            {
                // NewPlayAsync passes isPublic = true, yet with playModel 1 the row below must
                // hold IsPublic 0. Both variants also write the creator's row as PlayerType 1,
                // state 1, owner role.
                var (_, id, code, _) = await _host.NewPlayAsync(method: method, playModel: 1);
                Assert.StartsWith("PLAY", id);
                Assert.False(string.IsNullOrEmpty(code));
                Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayInfo WHERE Id = @p0 AND PlayState = 1 AND IsPublic = 0 AND InvitationCode = @p1", id, code));
                Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayUserInfo WHERE PlayNo = @p0 AND PlayerType = 1 AND PlayerState = 1 AND Role = '房主'", id));
            }
            // a multi-player play keeps IsPublic
            var (_, multi, _, _) = await _host.NewPlayAsync();
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayInfo WHERE Id = @p0 AND IsPublic = 1", multi));

            // the plain CRUD create makes the play only
            var admin = await _host.SignInAsync();
            var name = Unique("plain-");
            // The admin's plain create is checked only for success; the play is then found by its
            // unique name.
            await Result(CallAsync(admin, "campPlay/create", new { name, campNo = await _host.CreateActiveCampAsync(admin), playModel = 2 }));
            // The lookup requires state 1 and a filled invitation code even on this path.
            var plain = (string)_host.Sql("SELECT Id FROM CampPlayInfo WHERE Name = @p0 AND PlayState = 1 AND InvitationCode IS NOT NULL", name);
            Assert.StartsWith("PLAY", plain);
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM CampPlayUserInfo WHERE PlayNo = @p0", plain));

            // two plays made within one second still get distinct codes
            var (a, b) = (await _host.SignInNewUserAsync(), await _host.SignInNewUserAsync());
            var camp = await _host.CreateActiveCampAsync(admin);
            // Two new users create plays back to back on one camp, and the codes returned by the
            // two calls are compared.
            var first = (string)await Result(CallAsync(a, "campPlay/createPlay", new { name = Unique("p-"), campNo = camp, playModel = 2 }));
            Assert.NotEqual(first, (string)await Result(CallAsync(b, "campPlay/createPlay", new { name = Unique("p-"), campNo = camp, playModel = 2 })));
        }

        [Fact]
        public async Task A_play_is_found_by_code_read_listed_updated_and_deleted()
        {
            var (creator, id, code, _) = await _host.NewPlayAsync();
            Assert.Equal(id, (string)await Result(CallAsync(creator, "campPlay/getPlayNoByCode", new { code })));
            Assert.Equal(id, (string)(await Result(CallAsync(creator, "campPlay/getPlayByCode", new { code })))["id"]);
            // An unknown code yields a null result, not a refusal.
            Assert.Equal(JTokenType.Null, (await Result(CallAsync(creator, "campPlay/getPlayNoByCode", new { code = "nope" }))).Type);

            var dto = await Result(CallAsync(creator, "campPlay/getDto", new { id }));
            Assert.Equal(id, (string)(await Result(CallAsync(creator, "campPlay/getEntityById", new { id })))["id"]);
            Assert.Equal(code, (string)dto["invitationCode"]);
            // A page size of 1000 makes it likely that the new play falls on the first page among
            // all the shared host's plays.
            var page = await Result(CallAsync(creator, "campPlay/getAll", new { skipCount = 0, maxResultCount = 1000 }));
            Assert.Contains(page["items"], i => (string)i["id"] == id);
            Assert.True((int)page["totalCount"] >= page["items"].Count());
            // The markup in the name checks that getSelectStr HTML-encodes the option text; the
            // value is not encoded.
            _host.Sql("UPDATE CampPlayInfo SET Name = @p0 WHERE Id = @p1", "<b>" + id, id);
            Assert.Contains($"<option value=\"{id}\">&lt;b&gt;{id}</option>", (string)await Result(CallAsync(creator, "campPlay/getSelectStr")));
            Assert.Contains(await Result(CallAsync(creator, "campPlay/getSelectList")), i => (string)i["value"] == id);

            // The update sends the whole set of fields, including the current camp and code, and
            // only the name changes.
            await Result(CallAsync(creator, "campPlay/update", new { id, name = "renamed " + id, campNo = (string)dto["campNo"], playModel = 2, invitationCode = code, playState = 1 }));
            Assert.Equal("renamed " + id, (string)(await Result(CallAsync(creator, "campPlay/getDtoById", new { id })))["name"]);

            await Result(CallAsync(creator, "campPlay/delete", new { id }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM CampPlayInfo WHERE Id = @p0", id));
        }

        [Fact]
        public async Task Join_adds_a_member_tells_the_group_and_refuses_a_user_with_an_unfinished_play()
        {
            var (creator, id, code, _) = await _host.NewPlayAsync();
            // GetUserChange pushes to the group are collected from before the join.
            var told = await _host.ListenAsync(code, "GetUserChange");

            var member = await _host.SignInNewUserAsync();
            await Result(CallAsync(member, "campPlay/join", new { id }));
            var change = Next(told);
            Assert.Equal(id, (string)change["playNo"]);
            // A joined member is PlayerType 2 with PlayerState 1.
            Assert.Equal(2, (int)change["playerType"]);
            Assert.Equal(1, (int)change["playerState"]);

            // JoinPlay does the same
            var other = await _host.SignInNewUserAsync();
            await Result(CallAsync(other, "campPlay/joinPlay", new { id }));
            Assert.Equal(2L, _host.Sql("SELECT COUNT(*) FROM CampPlayUserInfo WHERE PlayNo = @p0 AND PlayerType = 2 AND PlayerState = 1", id));

            var (_, second, _, _) = await _host.NewPlayAsync();
            foreach (var method in new[] { "join", "joinPlay" })
            {
                // A member of a play that has not been quit is refused from both join endpoints on
                // a second play.
                Refused(await CallAsync(member, "campPlay/" + method, new { id = second }), "未退出的演练");
                Refused(await CallAsync(member, "campPlay/" + method, new { id = "PLAY-none" }), "未查询到演练");
            }
            // The creator is refused too, because the owner row counts as an unfinished play.
            Refused(await CallAsync(creator, "campPlay/join", new { id = second }), "未退出的演练");
        }

        [Fact]
        public async Task Ready_SelRole_CancelReady_and_QuitPlay_change_the_participant_and_tell_the_group()
        {
            var (_, id, code, _) = await _host.NewPlayAsync();
            var member = await _host.SignInNewUserAsync();
            await Result(CallAsync(member, "campPlay/join", new { id }));
            // The listener starts after the join, so the join's push is not in the collection and
            // each Expect call reads its own change.
            var told = await _host.ListenAsync(code, "GetUserChange");

            async Task Expect(string call, object input, int state, string role)
            {
                await Result(CallAsync(member, "campPlay/" + call, input));
                var change = Next(told);
                Assert.Equal(state, (int)change["playerState"]);
                Assert.Equal(role, (string)change["role"]);
                // Checking for exactly one matching row also shows that every call updates the
                // member's single row and never adds a second one.
                Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayUserInfo WHERE PlayNo = @p0 AND PlayerType = 2 AND PlayerState = @p1 AND Role = @p2", id, state, role));
            }
            await Expect("ready", new { id, role = "R01" }, 2, "R01");
            // cancelReady returns the member to state 1 and clears the role to "".
            await Expect("cancelReady", new { id }, 1, "");
            await Expect("selRole", new { id, role = "R02" }, 2, "R02");
            // quitPlay sets state 8 and clears the role.
            await Expect("quitPlay", new { id }, 8, "");

            var stranger = await _host.SignInNewUserAsync();
            foreach (var (call, input) in new (string, object)[] { ("ready", new { id, role = "R01" }), ("selRole", new { id, role = "R01" }), ("cancelReady", new { id }), ("quitPlay", new { id }) })
            {
                // Each call is refused for a user who never joined, and refused for an unknown
                // play number.
                Refused(await CallAsync(stranger, "campPlay/" + call, input), "还未加入到演练");
                Refused(await CallAsync(stranger, "campPlay/" + call, new { id = "PLAY-none", role = "R01" }), "未查询到演练");
            }
        }

        [Fact]
        public async Task Participants_and_the_running_play_are_read_for_the_signed_in_user()
        {
            var (creator, id, _, _) = await _host.NewPlayAsync();
            var member = await _host.SignInNewUserAsync();
            var memberId = (long)(await Result(CallAsync(member, "session/getCurrentLoginInformations")))["user"]["id"];
            // The image path is set by SQL so that getPlayUsers can be seen to carry it from the
            // user record.
            _host.Sql("UPDATE [User] SET ImagePath = 'face.png' WHERE Id = @p0", memberId);
            await Result(CallAsync(member, "campPlay/join", new { id }));

            var me = await Result(CallAsync(member, "campPlay/getPlayUser", new { no = id }));
            Assert.Equal(memberId, (long)me["playUserId"]);
            Assert.Equal(_host.Sql("SELECT UserName FROM [User] WHERE Id = @p0", memberId), (string)me["userName"]);

            var users = (JArray)await Result(CallAsync(creator, "campPlay/getPlayUsers", new { no = id }));
            // Participants come creator first (type 1), then the member (type 2). playerName is
            // the registered name "Reg" that SignInNewUserAsync gives.
            Assert.Equal(new[] { 1, 2 }, users.Select(u => (int)u["playerType"]));
            Assert.Equal("Reg", (string)users[1]["playerName"]);
            Assert.Equal("face.png", (string)users[1]["imagePath"]);
            Assert.Equal(UserId(id, "房主"), (long)users[0]["playUserId"]);

            Assert.Equal(id, (string)await Result(CallAsync(member, "campPlay/getRunPlay")));
            // checkIsRun binds playNo from the query string of a POST and returns false for an
            // unknown play.
            Assert.True((bool)await Result(SendAsync(member, HttpMethod.Post, "/api/services/app/campPlay/checkIsRun?playNo=" + id, null)));
            Assert.False((bool)await Result(SendAsync(member, HttpMethod.Post, "/api/services/app/campPlay/checkIsRun?playNo=PLAY-none", null)));

            await Result(CallAsync(member, "campPlay/quitPlay", new { id }));
            // After quitting, the member has no running play, so getRunPlay yields null.
            Assert.Equal(JTokenType.Null, (await Result(CallAsync(member, "campPlay/getRunPlay"))).Type);
        }
    }
}
