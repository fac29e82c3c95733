using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Anonymous queries (QueryAppService) and platform statistics (ExQuery.Statistic).</summary>
    [Collection("host")]
    public class QueryTests
    {
        private readonly HostFixture _host;
        private readonly HttpClient _anon;

        public QueryTests(HostFixture host)
        {
            _host = host;
            _anon = host.CreateClient();
            _anon.DefaultRequestHeaders.Add("Abp-TenantId", "1");
        }

        /// <summary>Calls query/{method}{query} anonymously (tenant 1) and returns the result.</summary>
        private async Task<JToken> Q(string methodAndQuery, object body = null) => Ok(await CallAsync(_anon, "query/" + methodAndQuery, body))["result"];

        private const string Columns = "(Id, Name, CampNo, PlayModel, IsPublic, PlayState, RoundIndex, TrainingMinute, RunningInfo, CreationTime)";

        /// <summary>A play row on the camp (the engine stand-in writes no running state).</summary>
        private string Play(string camp, int state, int model = 2, string runningInfo = null, int round = 1, DateTime? created = null)
        {
            var no = Unique("PLAYQ");
            _host.Sql($"INSERT INTO CampPlayInfo {Columns} VALUES (@p0, @p0, @p1, @p2, 1, @p3, @p4, 0, @p5, @p6)", no, camp, model, state, round, runningInfo, created ?? DateTime.Now);
            return no;
        }

        private string Camp(int state, string category, int startDays, int endDays)
        {
            var no = Unique("CAMPQ");
            _host.Sql("INSERT INTO CampInfo (Id, Name, PackageNo, CampState, RoundScore, MaxTrainingMinute, SubjectType, SubjectPoint, StartDate, EndDate, CreationTime) " +
                      "VALUES (@p0, @p0, 'PKG001', @p1, 0, 30, @p2, 5, @p3, @p4, @p5)", no, state, category, DateTime.Today.AddDays(startDays), DateTime.Today.AddDays(endDays), DateTime.Now);
            return no;
        }

        private string Category(string parent)
        {
            var no = Unique("SCQ");
            _host.Sql("INSERT INTO SubjectCategoryInfo (Id, ParentNo, CategoryName, CategoryPath, Sort, Depth, CreationTime) VALUES (@p0, @p1, @p0, @p2, 1, 1, @p3)",
                no, parent, (parent == "root" ? "root" : "root," + parent) + "," + no, DateTime.Now);
            return no;
        }

        [Fact]
        public async Task Select_lists_show_users_categories_camp_states_and_camps()
        {
            Assert.Contains(await Q("getUserSelectList"), i => (string)i["text"] == "admin" || (string)i["value"] == "1");
            Assert.Equal("请选择用户...", (string)(await Q("getUserSelectList"))[0]["text"]);
            Assert.Contains("value=\"1\"", (string)await Q("getUserSelectStr"));

            var top = Category("root");
            var sub = Category(top);
            var cats = await Q("getCategorySelectList");
            Assert.Equal("", (string)cats[0]["value"]);
            Assert.Contains(cats, i => (string)i["value"] == sub);
            var catStr = (string)await Q("getCategorySelectStr");
            Assert.StartsWith("<option parent=\"0\" value=\"\">请选择课程类别</option>", catStr);
            Assert.Contains($"<option parent=\"\" value=\"{top}\">", catStr);
            Assert.Contains($"<option parent=\"{top}\" value=\"{sub}\">", catStr);

            Assert.Equal(new[] { "1", "2" }, (await Q("getCampStateSelectList")).Select(i => (string)i["value"]));
            var states = (string)await Q("getCampStateSelectStr");
            Assert.Contains("value=\"1\"", states);
            Assert.Contains("value=\"2\"", states);
            var limited = (string)await Q("getCampStateSelectStr?states=2");
            Assert.DoesNotContain("value=\"1\"", limited);
            Assert.Contains("value=\"2\"", limited);

            var active = Camp(2, null, -1, 1);
            var fresh = Camp(1, null, -1, 1);
            var canUse = (string)await Q("getCanUseCampSelectStr");
            Assert.Contains(active, canUse);
            Assert.DoesNotContain(fresh, canUse);
            var byState = (string)await Q("getCampSelectStr?states=1");
            Assert.Contains(fresh, byState);
            Assert.DoesNotContain(active, byState);
        }

        [Fact]
        public async Task QueryUsers_pages_and_filters_active_users()
        {
            await _host.SignInNewUserAsync();
            var name = (string)_host.Sql("SELECT UserName FROM [User] ORDER BY Id DESC LIMIT 1");
            var found = await Q("queryUsers", new { keyWords = name, keyField = "UserName", maxResultCount = 10 });
            Assert.Equal(1, (int)found["totalCount"]);
            Assert.Equal(name, (string)found["items"][0]["userName"]);
            var page = await Q("queryUsers", new { maxResultCount = 1 });
            Assert.Single(page["items"]);
            Assert.True((int)page["totalCount"] >= 2);

            _host.Sql("UPDATE [User] SET IsActive = 0 WHERE UserName = @p0", name);
            Assert.Equal(0, (int)(await Q("queryUsers", new { keyWords = name, keyField = "UserName", maxResultCount = 10 }))["totalCount"]);
        }

        [Fact]
        public async Task Camp_and_play_queries_list_what_can_be_used_or_joined_and_read_one()
        {
            var cat = Category("root");
            var inWindow = Camp(2, cat, -1, 1);
            var notActive = Camp(1, cat, -1, 1);
            var past = Camp(2, cat, -3, -1);
            var otherCat = Camp(2, Category("root"), -1, 1);
            var bySc = (await Q("queryCampBySc?no=" + cat)).Select(c => (string)c["id"]).ToList();
            Assert.Equal(new[] { inWindow }, bySc);
            var canUse = (await Q("queryCanUseCamp")).Select(c => (string)c["id"]).ToList();
            Assert.Contains(inWindow, canUse);
            Assert.Contains(otherCat, canUse);
            Assert.DoesNotContain(notActive, canUse);
            Assert.DoesNotContain(past, canUse);

            var ready = Play(inWindow, 1);
            var single = Play(inWindow, 1, model: 1);
            var running = Play(inWindow, 2);
            var join = (await Q("queryCanJoinCamp")).Select(c => (string)c["id"]).ToList();
            Assert.Contains(ready, join);
            Assert.DoesNotContain(single, join);
            Assert.DoesNotContain(running, join);

            Assert.Equal(inWindow, (string)(await Q("queryCamp?no=" + inWindow))["name"]);
            Assert.Equal("PKG001", (string)(await Q("queryCamp?no=" + inWindow))["packageNo"]);
            Assert.Equal(30m, (decimal)(await Q("queryCampWithStudy?no=" + inWindow))["maxTrainingMinute"]);
            Assert.Equal(inWindow, (string)(await Q("queryCampByPlay?no=" + running))["id"]);
            var play = await Q("queryPlay?no=" + running);
            Assert.Equal(inWindow, (string)play["campNo"]);
            Assert.Equal(2, (int)play["playState"]);
            Assert.Equal(JTokenType.Null, (await Q("queryPlay?no=none")).Type);

            await Q("loadPackagePre?type=1");
            await Q("loadCampPre?no=" + inWindow + "&type=1");
        }

        [Fact]
        public async Task A_running_play_shows_its_running_info_logs_chats_scenes_and_latest_score()
        {
            var admin = await _host.SignInAsync();
            var camp = await _host.CreateActiveCampAsync(admin);
            var scene = "{\"Id\":\"S001\",\"Path\":\"R1.B1.F1.N1.S001\",\"IsStart\":true,\"Variables\":{\"Fire\":\"big\"}}";
            var no = Play(camp, 2, round: 1, runningInfo: "{\"PackageNo\":\"PKG001\",\"RunSceneInfos\":[" + scene + "],\"Children\":[{\"Id\":\"R1\",\"IsStart\":true,\"Children\":[{\"Id\":\"R1.B1\",\"IsStart\":true," +
                "\"Children\":[{\"Id\":\"R1.B1.F1\",\"IsStart\":true,\"Children\":[{\"Id\":\"R1.B1.F1.N1\",\"IsStart\":true,\"SceneNodes\":[" + scene + "]}]}]}]}]}");
            Assert.Equal("R1.B1.F1.N1.S001", (string)(await Q("getPlayRunningInfo?no=" + no))["runSceneInfos"][0]["path"]);

            foreach (var (type, round, state, command) in new[] { (2, 1, 2, "cmd"), (2, 0, 2, "cmd"), (2, 1, 4, "cmd"), (4, 1, 1, "聊天信息") })
                _host.Sql("INSERT INTO CampPlayLogInfo (CampNo, PlayNo, RoundIndex, LogType, LogCommand, LogMessage, LogState, LogScore, RoleName, UserId, CreationTime) " +
                          "VALUES (@p0, @p1, @p2, @p3, @p4, 'hello', @p5, 0, 'R01', 1, @p6)", camp, no, round, type, command, state, DateTime.Now);
            var adminName = (string)_host.Sql("SELECT Name FROM [User] WHERE Id = 1");
            Assert.Single(await Q("getCurrentSceneLog?no=" + no));
            Assert.Equal(3, (await Q("getPlayLogs?no=" + no)).Count());
            var chat = Assert.Single(await Q("getPlayChats?no=" + no));
            Assert.Equal("hello", (string)chat["word"]);
            Assert.Equal(adminName, (string)chat["name"]);

            _host.Sql("INSERT INTO SysAttachFile (AttachNo, TableName, ColumnName, SourceKey, FileTitle, FileName, FilePath, FileExt, FileType, CreationTime) " +
                      "VALUES (@p0, 'Train', 'Camp', @p1, 'map', 'f', '/Upload/f.png', 'png', 'image', @p2)", no + "A", camp, DateTime.Now);
            _host.Sql("INSERT INTO CampSceneMapInfo (CampNo, SceneNo, SceneName, AttachNos, CreationTime) VALUES (@p0, 'S001', 'Smoke found', @p1, @p2)", camp, no + "A", DateTime.Now);
            var scenes = await Q("getPlayScenes?no=" + no);
            Assert.Equal("S001", (string)Assert.Single(scenes)["id"]);
            var info = await Q("getPlaySceneInfo?no=" + no + "&scenePath=R1.B1.F1.N1.S001");
            Assert.Equal("big", (string)info["variables"]["Fire"]);
            Assert.Equal("G001", (string)Assert.Single(info["guideInfos"])["id"]);
            Assert.Equal(no + "A", (string)Assert.Single(info["attaches"])["attachNo"]);
            var unwrapped = await SendAsync(_anon, HttpMethod.Get, $"/api/services/app/query/getSceneInfo?no={no}&sceneNo=R1.B1.F1.N1.S001", null);
            Assert.Null(unwrapped["__abp"]);
            Assert.Equal("Smoke found", (string)unwrapped["name"]);

            Assert.Equal(JTokenType.Null, (await Q("getPlayScoreInfo?no=" + no)).Type);
            foreach (var (round, score) in new[] { (2, 80), (1, 60) })
                _host.Sql("INSERT INTO CampPlayScoreInfo (PlayNo, CampNo, RoundIndex, SystemScore, CorrectionScore, SpecialistScore, AudienceScore, ReferenceScore, FinalTotalScore, CreationTime) " +
                          "VALUES (@p0, @p1, @p2, 0, 0, 0, 0, 0, @p3, @p4)", no, camp, round, score, DateTime.Now);
            var latest = await Q("getPlayScoreInfo?no=" + no);
            Assert.Equal(2, (int)latest["roundIndex"]);
            Assert.Equal(80m, (decimal)latest["finalTotalScore"]);
        }

        [Fact]
        public async Task An_unknown_play_number_is_refused()
        {
            foreach (var method in new[] { "getCurrentSceneLog?no=", "getPlayLogs?no=", "getPlayChats?no=", "getPlayScenes?no=", "getPlayScoreInfo?no=", "getPlaySceneInfo?scenePath=x&no=", "getSceneInfo?sceneNo=x&no=" })
                Refused(await CallAsync(_anon, "query/" + method + "PLAYNONE"), "未查询编号为【PLAYNONE】");
        }

        [Fact]
        public async Task GetChildSubjectCategory_starts_at_the_root_and_says_whether_a_node_has_children()
        {
            var top = Category("root");
            var sub = Category(top);
            foreach (var root in new[] { "#", "0", "" })
            {
                var node = (await Q("getChildSubjectCategory?id=" + root)).Single(n => (string)n["id"] == top);
                Assert.True((bool)node["children"]);
                Assert.Equal(top, (string)node["text"]);
            }
            var child = Assert.Single(await Q("getChildSubjectCategory?id=" + top));
            Assert.Equal(sub, (string)child["id"]);
            Assert.False((bool)child["children"]);
        }

        [Fact]
        public async Task Statistic_counts_logins_players_camps_and_plays_of_every_tenant_unwrapped()
        {
            var anon = _host.CreateClient();
            async Task<JObject> Statistic() => await SendAsync(anon, HttpMethod.Post, "/api/services/app/exQuery/statistic", null);
            JToken Delta(JObject before, JObject after, string path) => (int)after.SelectToken(path) - (int)before.SelectToken(path);
            var admin = await _host.SignInAsync();
            var before = await Statistic();
            Assert.Null(before["__abp"]);

            await _host.SignInAsync();
            await LoginAsync(anon, "admin", "wrong");
            var camp = Camp(2, null, -1, 1);
            var running = Play(camp, 2);
            Play(camp, 8, created: DateTime.Today.AddDays(-1));
            Play(camp, 1);
            var players = (int)before["userInfo"]["online"] + 2;
            _host.Sql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < @p1) " +
                      "INSERT INTO CampPlayUserInfo (CampNo, PlayNo, PlayUserId, PlayerType, PlayerState, CreationTime) SELECT @p0, @p2, 1, 2, 4, @p3 FROM n", camp, players, running, DateTime.Now);
            _host.Sql("INSERT INTO CampPlayUserInfo (CampNo, PlayNo, PlayUserId, PlayerType, PlayerState, CreationTime) VALUES (@p0, @p1, 1, 2, 8, @p2)", camp, running, DateTime.Today.AddDays(-1));
            var after = await Statistic();

            Assert.True((int)before["userInfo"]["totalLogin"] > 0);
            Assert.Equal(1, Delta(before, after, "userInfo.totalLogin"));
            Assert.Equal(1, Delta(before, after, "userInfo.todayLogin"));
            Assert.Equal(players, Delta(before, after, "userInfo.playing"));
            Assert.Equal((int)after["userInfo"]["playing"], (int)after["userInfo"]["online"]);
            Assert.Equal(1, Delta(before, after, "campInfo.campCount"));
            Assert.Equal(2, Delta(before, after, "campInfo.playCount"));
            Assert.Equal(1, Delta(before, after, "campInfo.todayPlayCount"));
            Assert.Equal(players + 1, Delta(before, after, "campInfo.playerTotalCount"));
            Assert.Equal(players, Delta(before, after, "campInfo.todayPlayerTotalCount"));
            var url = ConfigurationManager.AppSettings["WebRootUrl"].TrimEnd('/') + "/Play/display/" + running;
            Assert.Equal(url, (string)after["playingInfo"].Single(p => (string)p["no"] == running)["url"]);
        }
    }
}
