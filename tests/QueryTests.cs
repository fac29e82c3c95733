/*
 * Tests the anonymous query service and the platform statistics endpoint of the hosted app, using
 * one HTTP client that sends a tenant header but never signs in. Each test seeds rows straight
 * into the database through the Play, Camp and Category helpers, and each helper returns a fresh
 * unique number so tests sharing the "host" collection don't clash. Most calls go through Q, which
 * checks for success and returns the "result" token. Scene info and statistics are called on their
 * raw routes and must come back without the "__abp" wrapper. Statistics are checked as differences
 * between two snapshots, so rows left by other tests don't change the outcome.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Abp.Runtime.Caching;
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
        /// <summary>
        /// Client with no signed-in user, used for every call in these tests.
        /// </summary>
        private readonly HttpClient _anon;

        public QueryTests(HostFixture host)
        {
            _host = host;
            _anon = host.CreateClient();
            // Every call from this client names tenant 1 through the Abp tenant header, so the
            // calls are resolved to a tenant without a login.
            _anon.DefaultRequestHeaders.Add("Abp-TenantId", "1");
        }

        /// <summary>
        /// Prefixes "query/" to the method and query string, sends the optional body, requires a
        /// successful response through Ok and returns its "result". For example,
        /// Q("queryPlay?no=X") calls query/queryPlay?no=X.
        /// </summary>
        private async Task<JToken> Q(string methodAndQuery, object body = null) => Ok(await CallAsync(_anon, "query/" + methodAndQuery, body))["result"];

        /// <summary>
        /// Reads the display name of user 1 from the database, so the assertions don't hard-code
        /// it.
        /// </summary>
        private string AdminName => (string)_host.Sql("SELECT Name FROM [User] WHERE Id = 1");

        /// <summary>
        /// Projects each element's "id" as a string, so returned lists can be compared with seeded
        /// numbers.
        /// </summary>
        private static string[] Ids(JToken list) => list.Select(c => (string)c["id"]).ToArray();

        // rows made by SQL: the engine stand-in writes no running state
        private string Play(string camp, int state, int model = 2, string runningInfo = null, DateTime? created = null)
        {
            // Adds a public play in round 1 for the given camp, with the given state and play
            // model (model 2 unless set) and creation time now unless one is passed. RunningInfo
            // may be null.
            var no = Unique("PLAYQ");
            // The @p0 to @p5 parameters bind in order to the trailing arguments. Name is set equal
            // to Id, so any list that shows names can be matched by number.
            _host.Sql("INSERT INTO CampPlayInfo (Id, Name, CampNo, PlayModel, IsPublic, PlayState, RoundIndex, TrainingMinute, RunningInfo, CreationTime) " +
                      "VALUES (@p0, @p0, @p1, @p2, 1, @p3, 1, 0, @p4, @p5)", no, camp, model, state, runningInfo, created ?? DateTime.Now);
            return no;
        }

        private string Camp(int state, string category = null, int startDays = -1, int endDays = 1)
        {
            // Adds a camp on package PKG001. The dates are relative to today and run from
            // yesterday to tomorrow by default, so a state-2 camp is current. Passing -3 and -1
            // gives a camp that ended yesterday.
            var no = Unique("CAMPQ");
            _host.Sql("INSERT INTO CampInfo (Id, Name, PackageNo, CampState, RoundScore, MaxTrainingMinute, SubjectType, SubjectPoint, StartDate, EndDate, CreationTime) " +
                      "VALUES (@p0, @p0, 'PKG001', @p1, 0, 30, @p2, 5, @p3, @p4, @p5)", no, state, category, DateTime.Today.AddDays(startDays), DateTime.Today.AddDays(endDays), DateTime.Now);
            return no;
        }

        private string Category(string parent)
        {
            var no = Unique("SCQ");
            // The path is only the parent plus the new number, and depth is always 1. For a parent
            // "root" this gives "root,<no>", and a child of that category gets "<parent>,<no>"
            // with no "root" in it.
            _host.Sql("INSERT INTO SubjectCategoryInfo (Id, ParentNo, CategoryName, CategoryPath, Sort, Depth, CreationTime) VALUES (@p0, @p1, @p0, @p2, 1, 1, @p3)",
                no, parent, parent + "," + no, DateTime.Now);
            return no;
        }

        [Fact]
        public async Task Select_lists_and_the_category_tree_show_users_categories_camp_states_and_camps()
        {
            // The first user item is an empty-valued placeholder, and the admin appears with value
            // "1" and the name read from the database.
            var users = await Q("getUserSelectList");
            Assert.True((string)users[0]["value"] == "" && users.Any(i => (string)i["value"] == "1" && (string)i["text"] == AdminName));
            // The string form is rendered as HTML options, and the double space before ">" is
            // matched exactly.
            Assert.Contains($"value=\"1\"  >{AdminName}</option>", (string)await Q("getUserSelectStr"));

            var top = Category("root");
            var sub = Category(top);
            var cats = await Q("getCategorySelectList");
            Assert.True((string)cats[0]["value"] == "" && cats.Any(i => (string)i["value"] == sub));
            var catStr = (string)await Q("getCategorySelectStr");
            // The string starts with a placeholder whose parent is "0". Top-level categories show
            // an empty parent attribute even though their ParentNo is "root".
            Assert.StartsWith("<option parent=\"0\" value=\"\">请选择课程类别</option>", catStr);
            Assert.Contains($"<option parent=\"\" value=\"{top}\">", catStr);
            Assert.Contains($"<option parent=\"{top}\" value=\"{sub}\">", catStr);
            // "#", "0" and "" are each accepted as the root id. In each case the top category is
            // listed with children true, because the sub category exists.
            foreach (var root in new[] { "#", "0", "" }) // the root's children, and whether each has any
                Assert.True((bool)(await Q("getChildSubjectCategory?id=" + root)).Single(n => (string)n["id"] == top)["children"]);
            // Asking under the top category returns exactly the sub category, labelled by its
            // name, which equals its number, with children false.
            var child = Assert.Single(await Q("getChildSubjectCategory?id=" + top));
            Assert.True((string)child["id"] == sub && (string)child["text"] == sub && !(bool)child["children"]);

            Assert.Equal(new[] { "1", "2" }, (await Q("getCampStateSelectList")).Select(i => (string)i["value"]));
            Assert.Contains("value=\"1\">新建</option><option value=\"2\">", (string)await Q("getCampStateSelectStr"));
            // With states=2 the list holds only that state, and the placeholder is marked
            // selected.
            Assert.Equal("<option  value=\"\" selected >请选择培训营状态.</option><option value=\"2\">已激活</option>", (string)await Q("getCampStateSelectStr?states=2"));

            var active = Camp(2);
            var fresh = Camp(1);
            var canUse = (string)await Q("getCanUseCampSelectStr");
            // Only the state-2 camp is offered as usable, and the state-1 camp is left out.
            Assert.True(canUse.Contains(active) && !canUse.Contains(fresh));
            // Filtering by states=1 reverses the selection: the fresh camp appears and the active
            // one doesn't.
            var byState = (string)await Q("getCampSelectStr?states=1");
            Assert.True(byState.Contains(fresh) && !byState.Contains(active));
        }

        [Fact]
        public async Task QueryUsers_pages_and_filters_active_users()
        {
            // Signs in a newly created user, who is then taken to be the user row with the highest
            // Id.
            await _host.SignInNewUserAsync();
            var name = (string)_host.Sql("SELECT UserName FROM [User] ORDER BY Id DESC LIMIT 1");
            // The new user's name is unique, so filtering UserName by it must return exactly one
            // user.
            var filter = new { keyWords = name, keyField = "UserName", maxResultCount = 10 };
            var found = await Q("queryUsers", filter);
            Assert.True((int)found["totalCount"] == 1 && (string)found["items"][0]["userName"] == name);
            // A page of 100 keeps the admin in the results. Its roles come back as the single
            // value "1".
            var admin = (await Q("queryUsers", new { keyWords = "admin", keyField = "UserName", maxResultCount = 100 }))["items"].Single(u => (long)u["id"] == 1);
            Assert.Equal(new[] { "1" }, admin["roles"].Values<string>());
            // A page of one returns one item, while totalCount still counts every match: at least
            // the admin and the new user.
            var page = await Q("queryUsers", new { maxResultCount = 1 });
            Assert.True(page["items"].Count() == 1 && (int)page["totalCount"] >= 2);

            // Setting IsActive to 0 removes the user from the results, so the same filter returns
            // 0.
            _host.Sql("UPDATE [User] SET IsActive = 0 WHERE UserName = @p0", name);
            Assert.Equal(0, (int)(await Q("queryUsers", filter))["totalCount"]);
        }

        [Fact]
        public async Task Camp_and_play_queries_list_what_can_be_used_or_joined_and_read_one()
        {
            // One category holds three camps: active and current, not active, and active but ended
            // one day ago. A fourth active camp is added under a second category.
            var cat = Category("root");
            var open = Camp(2, cat);
            var notActive = Camp(1, cat);
            var past = Camp(2, cat, -3, -1);
            var otherCat = Camp(2, Category("root"));
            // Listing by category returns only the camp that is both active and current today.
            Assert.Equal(new[] { open }, Ids(await Q("queryCampBySc?no=" + cat)));
            // The usable list spans categories but still excludes the inactive camp and the ended
            // camp.
            var canUse = Ids(await Q("queryCanUseCamp"));
            Assert.True(canUse.Contains(open) && canUse.Contains(otherCat) && !canUse.Contains(notActive) && !canUse.Contains(past));

            var ready = Play(open, 1);
            var single = Play(open, 1, model: 1);
            var running = Play(open, 2);
            var join = Ids(await Q("queryCanJoinCamp"));
            // Only the play in state 1 with model 2 can be joined. The model-1 play and the
            // state-2 play can't.
            Assert.True(join.Contains(ready) && !join.Contains(single) && !join.Contains(running));

            // PKG001 is the package every camp made by the Camp helper uses.
            Assert.Equal("PKG001", (string)(await Q("queryCamp?no=" + open))["packageNo"]);
            Assert.Equal(open, (string)(await Q("queryCampWithStudy?no=" + open))["name"]);
            // A play number resolves to its camp, and the play itself reports that camp's number.
            Assert.Equal(open, (string)(await Q("queryCampByPlay?no=" + running))["id"]);
            Assert.Equal(open, (string)(await Q("queryPlay?no=" + running))["campNo"]);
        }

        [Fact]
        public async Task Preloads_fill_the_package_cache()
        {
            // Takes the cache named PackageInfoCache from the global Abp container, which the
            // app's query code also uses.
            var cache = Abp.Dependency.IocManager.Instance.Resolve<ICacheManager>().GetCache("PackageInfoCache");
            // Cleared first, so any entry found afterwards was written by the call under test.
            cache.Clear();
            await Q("loadPackagePre?type=1");
            Assert.NotNull(cache.GetOrDefault("Tree-PKG002"));

            cache.Clear();
            // Preloading a camp whose package is PKG001 fills both the "Detail-" and the "Tree-"
            // entries for that package.
            await Q("loadCampPre?no=" + Camp(2) + "&type=1");
            Assert.NotNull(cache.GetOrDefault("Detail-PKG001"));
            Assert.NotNull(cache.GetOrDefault("Tree-PKG001"));
        }

        [Fact]
        public async Task A_running_play_shows_its_running_info_logs_chats_scenes_and_latest_score()
        {
            var camp = Camp(2);
            var scene = "{'Id':'S001','Path':'R1.B1.F1.N1.S001','IsStart':true,'Variables':{'Fire':'big'}}";
            var node = $"{{'IsStart':true,'SceneNodes':[{scene}]}}"; // round > block > flow > flow node
            // Wraps the node three more times. With the outer Children in RunningInfo, the scene
            // sits five levels deep: four Children levels, then SceneNodes.
            for (var i = 0; i < 3; i++) node = $"{{'IsStart':true,'Children':[{node}]}}";
            // A running play (state 2) whose RunningInfo lists the same scene both in
            // RunSceneInfos and deep in the tree.
            var no = Play(camp, 2, runningInfo: $"{{'PackageNo':'PKG001','RunSceneInfos':[{scene}],'Children':[{node}]}}");
            // The stored RunningInfo comes back parsed, with its keys camel-cased
            // ("runSceneInfos", "path").
            Assert.Equal("R1.B1.F1.N1.S001", (string)(await Q("getPlayRunningInfo?no=" + no))["runSceneInfos"][0]["path"]);

            // logs: current (round 1, submitted), older round, other state, and a chat by the admin
            foreach (var (type, round, state, command) in new[] { (2, 1, 2, "cmd"), (2, 0, 2, "cmd"), (2, 1, 4, "cmd"), (4, 1, 1, "聊天信息") })
                _host.Sql("INSERT INTO CampPlayLogInfo (PlayNo, RoundIndex, LogType, LogCommand, LogMessage, LogState, LogScore, UserId, CreationTime) " +
                          "VALUES (@p0, @p1, @p2, @p3, 'hello', @p4, 0, 1, @p5)", no, round, type, command, state, DateTime.Now);
            // Four log rows are added. Only one is returned as the current scene log, and it
            // carries the name of user 1, the admin.
            Assert.Equal(AdminName, (string)Assert.Single(await Q("getCurrentSceneLog?no=" + no))["name"]);
            // The play's log list returns three of the four rows, while the chat list returns a
            // single row whose word is the LogMessage.
            Assert.Equal(3, (await Q("getPlayLogs?no=" + no)).Count());
            var chat = Assert.Single(await Q("getPlayChats?no=" + no));
            Assert.True((string)chat["word"] == "hello" && (string)chat["name"] == AdminName);

            _host.Sql("INSERT INTO SysAttachFile (AttachNo, CreationTime) VALUES (@p0, @p1)", no + "A", DateTime.Now);
            // Maps the camp's scene S001 to the attachment row through AttachNos, and
            // getPlaySceneInfo reports that attachment.
            _host.Sql("INSERT INTO CampSceneMapInfo (CampNo, SceneNo, AttachNos, CreationTime) VALUES (@p0, 'S001', @p1, @p2)", camp, no + "A", DateTime.Now);
            Assert.Equal(new[] { "S001" }, Ids(await Q("getPlayScenes?no=" + no)));
            // Looks the scene up by its full path. Variables come from the RunningInfo JSON, and
            // the attaches come from the scene map.
            var info = await Q("getPlaySceneInfo?no=" + no + "&scenePath=R1.B1.F1.N1.S001");
            Assert.Equal("big", (string)info["variables"]["Fire"]);
            Assert.Equal("G001", (string)Assert.Single(info["guideInfos"])["id"]);
            Assert.Equal(no + "A", (string)Assert.Single(info["attaches"])["attachNo"]);
            // Calls the raw API route, so the response is checked as the bare object without the
            // "__abp" wrapper.
            var unwrapped = await SendAsync(_anon, HttpMethod.Get, $"/api/services/app/query/getSceneInfo?no={no}&sceneNo=R1.B1.F1.N1.S001", null);
            Assert.Null(unwrapped["__abp"]);
            Assert.Equal("Smoke found", (string)unwrapped["name"]);

            // Round 2 (score 80) is inserted before round 1 (score 60). Getting 80 back shows the
            // score is picked by round, not by insertion order.
            foreach (var (round, score) in new[] { (2, 80), (1, 60) })
                _host.Sql("INSERT INTO CampPlayScoreInfo (PlayNo, RoundIndex, SystemScore, CorrectionScore, SpecialistScore, AudienceScore, ReferenceScore, FinalTotalScore, CreationTime) " +
                          "VALUES (@p0, @p1, 0, 0, 0, 0, 0, @p2, @p3)", no, round, score, DateTime.Now);
            Assert.Equal(80m, (decimal)(await Q("getPlayScoreInfo?no=" + no))["finalTotalScore"]);
        }

        [Fact]
        public async Task An_unknown_play_number_is_refused()
        {
            // Every method that takes a play number refuses PLAYNONE with a message naming it.
            // Each string ends in "?" or "&", so "no=PLAYNONE" can be appended as is.
            foreach (var method in new[] { "getCurrentSceneLog?", "getPlayLogs?", "getPlayChats?", "getPlayScenes?", "getPlayScoreInfo?", "getPlaySceneInfo?scenePath=x&", "getSceneInfo?sceneNo=x&" })
                Refused(await CallAsync(_anon, "query/" + method + "no=PLAYNONE"), "未查询编号为【PLAYNONE】");
        }

        [Fact]
        public async Task Statistic_counts_logins_players_camps_and_plays_unwrapped()
        {
            // Posts to the raw statistic route, so the result is the bare object without the Abp
            // wrapper.
            Task<JObject> Statistic() => SendAsync(_anon, HttpMethod.Post, "/api/services/app/exQuery/statistic", null);
            // A sign-in before the first snapshot makes sure totalLogin is above 0.
            await _host.SignInAsync();
            var before = await Statistic();
            Assert.Null(before["__abp"]);
            Assert.True((int)before["userInfo"]["totalLogin"] > 0);

            // One successful and one failed login. totalLogin rises by 1, so the failed attempt
            // isn't counted.
            await _host.SignInAsync();
            await LoginAsync(_anon, "admin", "wrong");
            // Adds an active camp and three plays: running today, state 8 dated yesterday, and
            // state 1 today. playCount rises by 2 and todayPlayCount by 1, so not every state or
            // day is counted.
            var camp = Camp(2);
            var running = Play(camp, 2);
            Play(camp, 8, created: DateTime.Today.AddDays(-1));
            Play(camp, 1);
            // more players than recent logins, so Online is raised to Playing; one earlier player who ended
            var players = (int)before["userInfo"]["online"] + 2;
            // The recursive CTE yields the numbers 1 to players, and each number inserts one
            // state-4 player row for the running play, created now.
            _host.Sql("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < @p1) " +
                      "INSERT INTO CampPlayUserInfo (PlayNo, PlayUserId, PlayerType, PlayerState, CreationTime) SELECT @p0, 1, 2, 4, @p2 FROM n", running, players, DateTime.Now);
            // One ended player dated yesterday adds to the total but not to today's count, hence
            // the deltas players + 1 and players.
            _host.Sql("INSERT INTO CampPlayUserInfo (PlayNo, PlayUserId, PlayerType, PlayerState, CreationTime) VALUES (@p0, 1, 2, 8, @p1)", running, DateTime.Today.AddDays(-1));
            var after = await Statistic();

            // Each listed path must rise by exactly its delta between the two snapshots. The path
            // is passed as the failure message.
            foreach (var (path, delta) in new[] { ("userInfo.totalLogin", 1), ("userInfo.todayLogin", 1), ("userInfo.playing", players), ("campInfo.campCount", 1),
                         ("campInfo.playCount", 2), ("campInfo.todayPlayCount", 1), ("campInfo.playerTotalCount", players + 1), ("campInfo.todayPlayerTotalCount", players) })
                Assert.True(delta == (int)after.SelectToken(path) - (int)before.SelectToken(path), path);
            Assert.Equal((int)after["userInfo"]["playing"], (int)after["userInfo"]["online"]);
            // The expected link is WebRootUrl without a trailing slash, plus "/Play/display/" and
            // the play number.
            var url = ConfigurationManager.AppSettings["WebRootUrl"].TrimEnd('/') + "/Play/display/" + running;
            Assert.Equal(url, (string)after["playingInfo"].Single(p => (string)p["no"] == running)["url"]);
        }
    }
}
