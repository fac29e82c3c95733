/*
 * Covers how a camp play ends and what can be read afterwards. Each test creates plays through the
 * fixture, forces play state or start time directly in the database, calls campPlay methods, and
 * then checks the pushes heard on the play's invitation code together with the rows of
 * CampPlayInfo and CampPlayUserInfo. The report tests build a finished play from a hand-written
 * running tree and score rows. Names and paths missing from that tree are expected to come from
 * the package data, so the assertions trace how the running tree is merged with the full package.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Camp plays, ending and after: exit, overtime exit, stop, history, report data, scenes, portrait.</summary>
    [Collection("host")]
    public class CampPlayEndTests
    {
        private readonly HostFixture _host;

        public CampPlayEndTests(HostFixture host) => _host = host;

        /// <summary>
        /// For methods that take arguments in the query string and also a JSON body; other calls go
        /// through CallAsync with a body only.
        /// </summary>
        private static Task<JObject> Post(HttpClient client, string method, string query, object body = null) =>
            SendAsync(client, HttpMethod.Post, $"/api/services/app/campPlay/{method}?{query}", body);

        /// <summary>
        /// Waits up to ten seconds for one push. If nothing arrives, the text "nothing pushed"
        /// makes Contains fail with a readable message instead of hanging.
        /// </summary>
        private static void Pushed(BlockingCollection<string> got, string text) =>
            Assert.Contains(text, got.TryTake(out var item, TimeSpan.FromSeconds(10)) ? item : "nothing pushed");

        /// <summary>
        /// The column name is put into the SQL text, so only the constant column names written in
        /// these tests are passed to it.
        /// </summary>
        private object PlayCell(string id, string column) => _host.Sql($"SELECT {column} FROM CampPlayInfo WHERE Id = @p0", id);

        /// <summary>
        /// Joins the players' states into one comma-separated string in row id order, so the
        /// creator comes first: for example "1,8,2" for a creator and two members.
        /// </summary>
        private object PlayerStates(string id) => _host.Sql("SELECT group_concat(PlayerState) FROM (SELECT PlayerState FROM CampPlayUserInfo WHERE PlayNo = @p0 ORDER BY Id)", id);

        private void AssertEnded(string id, int state, string players, decimal minutes)
        {
            Assert.Equal(state, Convert.ToInt32(PlayCell(id, "PlayState")));
            Assert.Equal(players, PlayerStates(id));
            // Training minutes are checked within a range of one minute, since time passes between
            // setting StartDate and ending the play.
            Assert.InRange(Convert.ToDecimal(PlayCell(id, "TrainingMinute")), minutes, minutes + 1);
            Assert.NotEqual(DBNull.Value, PlayCell(id, "EndDate"));
        }

        [Fact]
        public async Task ExitPlay_and_PlayExit_delete_or_end_the_member_and_delete_or_interrupt_the_play()
        {
            // Both methods must behave the same way, so each iteration runs the whole scenario on
            // fresh plays.
            foreach (var method in new[] { "exitPlay", "playExit" })
            {
                // a ready play: the member's row, then the play and its rows are deleted
                var (creator, id, code, members) = await _host.NewPlayAsync(1);
                var userExit = await _host.ListenAsync(code, "getUserExit");
                var creatorExit = await _host.ListenAsync(code, "getCreatorExit");
                // The admin is not a participant of this play and is refused.
                Refused(await Post(await _host.SignInAsync(), method, "no=" + id), "您还未参加演练");
                await Result(Post(members[0], method, "no=" + id));
                Pushed(userExit, id);
                // With one member, only the creator's row (state 1) is left once the member of a
                // ready play exits, showing that the member's row was deleted.
                Assert.Equal("1", PlayerStates(id));
                await Result(Post(creator, method, "no=" + id));
                Pushed(creatorExit, id);
                // The sum of both counts is 0 only if the play row and every participant row are
                // gone.
                Assert.Equal(0L, _host.Sql("SELECT (SELECT COUNT(*) FROM CampPlayInfo WHERE Id = @p0) + (SELECT COUNT(*) FROM CampPlayUserInfo WHERE PlayNo = @p0)", id));

                // a running play: the ready member is ended, the creator interrupts the play
                (creator, id, code, members) = await _host.NewPlayAsync(2);
                // Forces the play into the running state 2, started 30 minutes ago, so the exits
                // take the "end" path instead of "delete".
                _host.Sql("UPDATE CampPlayInfo SET PlayState = 2, StartDate = @p1 WHERE Id = @p0", id, DateTime.Now.AddMinutes(-30));
                userExit = await _host.ListenAsync(code, "getUserExit");
                var stop = await _host.ListenAsync(code, "getPlayStop");
                await Result(Post(members[0], method, "no=" + id));
                Pushed(userExit, id);
                // The creator stays at 1, the member who exited becomes 8 and the other member
                // stays at 2.
                Assert.Equal("1,8,2", PlayerStates(id));
                await Result(Post(creator, method, "no=" + id));
                Pushed(stop, id);
                // The creator's exit interrupts the play: play state 9, the remaining member moves
                // from 2 to 8, and about 30 minutes are recorded.
                AssertEnded(id, 9, "1,8,8", 29.9m);
            }
        }

        [Fact]
        public async Task OvertimeExitPlay_and_Stop_end_the_play_and_its_ready_participants()
        {
            var (_, id, code, members) = await _host.NewPlayAsync(1);
            _host.Sql("UPDATE CampPlayInfo SET StartDate = @p1 WHERE Id = @p0", id, DateTime.Now.AddMinutes(-30));
            var stop = await _host.ListenAsync(code, "getPlayStop");
            Refused(await Post(await _host.SignInAsync(), "overtimeExitPlay", "no=" + id), "您还未参加演练");
            // An overtime exit by a member ends the whole play with state 8, and that member gets
            // 9, unlike the creator's exit above.
            await Result(Post(members[0], "overtimeExitPlay", "no=" + id));
            Pushed(stop, id);
            AssertEnded(id, 8, "1,9", 29.9m);

            var (creator, second, code2, _) = await _host.NewPlayAsync(1);
            stop = await _host.ListenAsync(code2, "getPlayStop");
            // Type 2 stops a play that never started, so zero training minutes are recorded.
            await Result(Post(creator, "stop", $"no={second}&type=2"));
            Pushed(stop, second);
            AssertEnded(second, 9, "1,8", 0);
            // only a ready play is stopped
            Refused(await Post(creator, "stop", $"no={second}&type=1"), "演练已运行或结束");
            Refused(await Post(creator, "stop", "no=PLAY-none&type=1"), "未查询到演练");
        }

        [Fact]
        public async Task GetHistoryPlay_lists_the_callers_plays_newest_first_paged_and_filtered()
        {
            // A new creator's history holds only the three plays made here, so totals and ordering
            // are exact.
            var creator = await _host.SignInNewUserAsync();
            var camp = await _host.CreateActiveCampAsync(await _host.SignInAsync());
            var ids = new string[3];
            for (var i = 0; i < 3; i++)
            {
                await Task.Delay(1100); // invitation codes come from the clock's seconds
                var name = Unique("hist-");
                await Result(CallAsync(creator, "campPlay/createPlay", new { name, campNo = camp, playModel = 2 }));
                ids[i] = (string)_host.Sql("SELECT Id FROM CampPlayInfo WHERE Name = @p0", name);
                // Creation times of 10, 9 and 8 days ago make ids[2] the newest, so newest-first
                // order is ids[2], ids[1], ids[0].
                _host.Sql("UPDATE CampPlayInfo SET CreationTime = @p1 WHERE Id = @p0", ids[i], DateTime.Now.AddDays(-10 + i));
            }
            _host.Sql("UPDATE CampPlayInfo SET PlayState = 8, TrainingMinute = 12.5 WHERE Id = @p0", ids[0]);

            // totalCount stays 3 whatever the page size; skipping 2 of 3 leaves only ids[0] on the
            // next page.
            var page = await Result(CallAsync(creator, "campPlay/getHistoryPlay", new { maxResultCount = 2, skipCount = 0 }));
            Assert.Equal(3, (int)page["totalCount"]);
            Assert.Equal(new[] { ids[2], ids[1] }, page["items"].Select(a => (string)a["id"]));
            page = await Result(CallAsync(creator, "campPlay/getHistoryPlay", new { maxResultCount = 2, skipCount = 2 }));
            Assert.Equal(new[] { ids[0] }, page["items"].Select(a => (string)a["id"]));

            // The extWhere text filters on the play's fields; only ids[0] was set to state 8.
            page = await Result(CallAsync(creator, "campPlay/getHistoryPlay", new { maxResultCount = 10, skipCount = 0, extWhere = "PlayState == 8" }));
            Assert.Equal(1, (int)page["totalCount"]);
            Assert.Equal(12.5m, (decimal)page["items"][0]["trainingMinute"]);
        }

        /// <summary>A finished play: round 1 reached, scenes S001 and S002 (at the nested node N2) run, two score rows.</summary>
        private async Task<string> FinishedPlayAsync()
        {
            var (_, id, _, _) = await _host.NewPlayAsync();
            // The running tree reaches only round R1, block B1, flow F1, node N1 and scene S001.
            // RunSceneInfos still lists both S001 and S002, so node N2 and the names are expected
            // to come from the package tree.
            var run = "{Id:'" + id + @"',PackageNo:'PKG001',EvalQualitativeResult:'good',Children:[{Id:'R1',IsStart:true,RunSceneInfos:[{Path:'R1.B1.F1.N1.S001'},{Path:'R1.B1.F1.N2.S002'}],
                Children:[{Id:'R1.B1',IsStart:true,Children:[{Id:'R1.B1.F1',IsStart:true,Children:[{Id:'R1.B1.F1.N1',IsStart:true,SceneNodes:[{Id:'S001',IsStart:true}]}]}]}]}]}";
            _host.Sql("UPDATE CampPlayInfo SET PlayState = 8, TrainingMinute = 42, RunningInfo = @p1 WHERE Id = @p0", id, JObject.Parse(run).ToString());
            // Round 2 is inserted before round 1 so that the report's round order comes from the
            // round index, not from insertion order.
            InsertScore(id, 2, 70.456m, Round2Tags);
            InsertScore(id, 1, 60m, Round1Tags);
            return id;
        }

        // SIGONGWULITAG is T01,T02|T03,T04: 18/20 = 90, total 0 gives 0, correction 12/10 capped at 100, 25/50 = 50
        private const string Round1Tags = "[{TagNo:'T02',TotalScore:0,SystemScore:3},{TagNo:'T04',TotalScore:50,SystemScore:20,CorrectionScore:25}]";
        private const string Round2Tags = "[{TagNo:'T01',TotalScore:20,SystemScore:18},{TagNo:'T03',TotalScore:10,SystemScore:5,CorrectionScore:12}]";

        /// <summary>
        /// Only the system score and the final total are set, both to the same value; all other
        /// score columns are 0.
        /// </summary>
        private void InsertScore(string id, int round, decimal score, string tags) =>
            _host.Sql("INSERT INTO CampPlayScoreInfo (PlayNo, RoundIndex, SystemScore, CorrectionScore, SpecialistScore, AudienceScore, ReferenceScore, FinalTotalScore, BehaviorTagScoreInfo, CreationTime) VALUES (@p0, @p1, @p2, 0, 0, 0, 0, @p2, @p3, @p4)",
                id, round, score, tags, DateTime.Now);

        private static void AssertScores(JToken scores)
        {
            // Scores come out in round order and rounded to two places: 70.456 becomes 70.46.
            Assert.Equal(new[] { 60m, 70.46m }, scores["scoreInfos"].Select(a => (decimal)a));
            // Formats each tag as name:score and joins them with "|". Tags from both rounds are
            // merged into the two groups named by the SIGONGWULITAG split.
            string Tags(JToken group) => string.Join("|", group.Select(t => $"{t["name"]}:{string.Join(",", t["tagScoreInfos"].Select(a => (decimal)a))}"));
            Assert.Equal("T01:90|T02:0", Tags(scores["siGongInfos"]));
            Assert.Equal("T03:100|T04:50", Tags(scores["wuLiInfos"]));
        }

        [Fact]
        public async Task GetPlayData_GetReportPlay_and_GetReport_build_the_report_of_a_play()
        {
            var admin = await _host.SignInAsync();
            var id = await FinishedPlayAsync();
            var data = await Result(CallAsync(admin, "campPlay/getPlayData", new { no = id }));
            Assert.Equal("good", (string)data["evalQualitativeResult"]);
            // Two chart entries: round 1, which was reached, and a second round that shows no flow
            // information.
            Assert.Equal(2, data["chartData"].Count());
            var round1 = data["chartData"][0];
            // the reached round merged with the package tree: round, flow, flow node, its next node
            Assert.Equal("第1轮|情景流[Fire found]|情景1:Smoke found|情景2:Fire spreads", string.Join("|", round1["infos"].SelectTokens("..name")));
            // Only S001, the single scene node reached at N1, appears in the flow's list of flow
            // infos.
            Assert.Equal("Smoke found", (string)round1["fcFlowInfos"][0]["flowInfos"].Single()["name"]);
            Assert.Empty(data["chartData"][1]["fcFlowInfos"]);
            // Round 1 lists its two run scenes, S001 and S002; the other round lists none.
            Assert.Equal(new[] { 2, 0 }, data["scenes"].Select(r => r["sceneInfos"].Count()));
            Assert.Equal(new[] { "Smoke found", "Fire spreads" }, data["scenes"][0]["sceneInfos"].Select(s => (string)s["instructorTS"]));
            AssertScores(data["scoreData"]);

            var report = await Result(CallAsync(admin, "campPlay/getReportPlay", new { no = id }));
            // The camp name and organizer come from the camp the fixture creates, and the minutes
            // come from the value stored for the play.
            Assert.StartsWith("camp-", (string)report["campName"]);
            Assert.Equal("tests", (string)report["organizer"]);
            Assert.Equal(42m, (decimal)report["trainingMinute"]);
            AssertScores(report["scoreData"]);

            var plain = await Result(CallAsync(admin, "campPlay/getReport", new { no = id }));
            Assert.Equal(PlayCell(id, "Name"), (string)plain["name"]);
            Assert.Equal((string)report["campName"], (string)plain["campName"]);
            // The report's packageName field holds the package number stored in the running tree.
            Assert.Equal("PKG001", (string)plain["packageName"]);

            // An unknown play gives a null result rather than an error.
            foreach (var method in new[] { "getPlayData", "getReportPlay", "getReport" })
                Assert.Equal(JTokenType.Null, (await Result(CallAsync(admin, "campPlay/" + method, new { no = "PLAY-none" }))).Type);
        }

        [Fact]
        public async Task GetScene_and_GetPortraitData_read_a_scene_of_the_run_and_chart_scores()
        {
            var admin = await _host.SignInAsync();
            var id = await FinishedPlayAsync();
            // The running tree is sent as the request body. Its scene S001 carries scene variables
            // and two behaviours: BH001, which is in the package, and BHX, which is not.
            var fullRunNode = JObject.Parse(@"{RunSceneInfos:[{Path:'R1.B1.F1.N1.S001',Variables:{Smoke:'thick'},
                Children:[{Id:'BH001',Path:'R1.B1.F1.N1.S001.BH001',Variables:{Wind:'5'}},{Id:'BHX',Path:'R1.X'}]}]}");
            var scene = await Result(Post(admin, "getScene", $"no={id}&scenePath=R1.B1.F1.N1.S001", fullRunNode));
            Assert.Equal("Smoke found", (string)scene["name"]);
            // Smoke comes from the scene's run variables and Wind from the behaviour BH001, so
            // behaviour values appear in the scene's variables as well.
            Assert.Equal("thick", (string)scene["variables"]["Smoke"]);
            Assert.Equal("5", (string)scene["variables"]["Wind"]);
            // BH001 takes its name and description from the package; BHX keeps its id with an
            // empty name and description.
            Assert.Equal("BH001:Call 119:Report the fire.|BHX::", string.Join("|", scene["behaviors"].Select(b => $"{b["id"]}:{b["name"]}:{b["description"]}")));
            // another run without that scene sees the package's variables only
            var other = await Result(Post(admin, "getScene", $"no={id}&scenePath=R1.B1.F1.N1.S001", new JObject { ["RunSceneInfos"] = new JArray() }));
            // The package's own variables for S001 do not include Smoke.
            Assert.Null(other["variables"]["Smoke"]);

            // An unknown scene path gives a null result, while an unknown play is refused with a
            // message.
            Assert.Equal(JTokenType.Null, (await Result(Post(admin, "getScene", $"no={id}&scenePath=nope", fullRunNode))).Type);
            Refused(await Post(admin, "getScene", "no=PLAY-none&scenePath=x", fullRunNode), "未查询编号为");

            // The same two rows as in FinishedPlayAsync, sent directly instead of read from the
            // database, must give the same chart values.
            var scoreInfos = new[] { new { roundIndex = 2, systemScore = 70.456m, behaviorTagScoreInfo = Round2Tags }, new { roundIndex = 1, systemScore = 60m, behaviorTagScoreInfo = Round1Tags } };
            AssertScores(await Result(CallAsync(admin, "campPlay/getPortraitData", new { scoreInfos })));
        }
    }
}
