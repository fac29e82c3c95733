/*
 * Integration tests for the camp endpoints, each run with the seeded admin against the shared
 * host. They cover CRUD, the state change to active and its guards, package data and settings from
 * the data center, and attachment files with their scene mapping. They also cover behaviour tags,
 * hub chat and select lists. Camps come from the fixture on package PKG001 unless a test updates
 * them. Attachment rows are inserted by SQL so that listing, mapping and deletion can be checked
 * against known data.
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
    /// <summary>
    /// Joins the collection that shares one host fixture with the other test classes.
    /// </summary>
    [Collection("host")]
    public class CampTests
    {
        private readonly HostFixture _host;

        public CampTests(HostFixture host) => _host = host;

        // A POST binds a plain string from the query string.
        private static Task<JObject> CheckAttach(HttpClient admin, string no) =>
            HostFixture.SendAsync(admin, HttpMethod.Post, "/api/services/app/camp/checkAttach?no=" + no, null);

        [Fact]
        public async Task A_camp_is_created_read_listed_updated_and_deleted()
        {
            var admin = await _host.SignInAsync();
            var no = await _host.CreateCampAsync(admin);
            Assert.StartsWith("CAMP", no);
            // Convert.ToInt32 is used because SQLite returns the state column as a 64-bit integer.
            Assert.Equal(1, Convert.ToInt32(_host.Sql("SELECT CampState FROM CampInfo WHERE Id = @p0", no)));

            var dto = await Result(HostFixture.CallAsync(admin, "camp/getDto", new { id = no }));
            Assert.Equal("PKG001", (string)dto["packageNo"]);
            Assert.Equal(no, (string)(await Result(HostFixture.CallAsync(admin, "camp/getDtoByNo", new { no })))["id"]);

            var page = await Result(HostFixture.CallAsync(admin, "camp/getAll", new { skipCount = 0, maxResultCount = 1000 }));
            var row = page["items"].Single(i => (string)i["id"] == no);
            // The list shows the packageName stored at creation; the fixture passes the package
            // number as the name.
            Assert.Equal("PKG001", (string)row["packageName"]);
            Assert.True((int)page["totalCount"] >= 1);

            await Result(HostFixture.CallAsync(admin, "camp/update", new { id = no, name = "renamed " + no, packageNo = "PKG001", organizer = "o2", roundScore = 3 }));
            dto = await Result(HostFixture.CallAsync(admin, "camp/getDto", new { id = no }));
            Assert.Equal("renamed " + no, (string)dto["name"]);
            // The round score comes back as a decimal, so 3 is compared as 3m.
            Assert.Equal(3m, (decimal)dto["roundScore"]);

            await Result(HostFixture.CallAsync(admin, "camp/delete", new { id = no }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM CampInfo WHERE Id = @p0", no));
        }

        [Fact]
        public async Task Activating_needs_tags_and_an_active_or_missing_camp_is_refused()
        {
            var admin = await _host.SignInAsync();
            var fresh = await _host.CreateCampAsync(admin);
            // Activating (state 2) a camp without behaviour tags is refused, and the state stays
            // 1.
            Refused(await HostFixture.CallAsync(admin, "camp/changeState", new { id = fresh, campState = 2 }), "能力标签");
            Assert.Equal(1, Convert.ToInt32(_host.Sql("SELECT CampState FROM CampInfo WHERE Id = @p0", fresh)));

            // the methods that load the camp refuse an active or missing one in one shared check
            var active = await _host.CreateActiveCampAsync(admin);
            Refused(await HostFixture.CallAsync(admin, "camp/changeState", new { id = active, campState = 1 }), "已激活");
            Assert.Equal(2, Convert.ToInt32(_host.Sql("SELECT CampState FROM CampInfo WHERE Id = @p0", active)));
            // An unknown camp number is refused by the same load check on delete.
            Refused(await HostFixture.CallAsync(admin, "camp/delete", new { id = "NO-SUCH-CAMP" }), "未查询编号");
        }

        [Fact]
        public async Task Packages_come_from_the_data_center()
        {
            var admin = await _host.SignInAsync();
            var options = (string)await Result(HostFixture.CallAsync(admin, "camp/getPackageSelectStr"));
            // Each option carries the package's model type and model name as data attributes.
            Assert.Contains("<option value=\"PKG001\" data-model-type=\"1\" data-model-name=\"Scene flow\">Warehouse fire drill</option>", options);
            Assert.Contains("value=\"PKG002\"", options);

            var detail = await Result(HostFixture.CallAsync(admin, "camp/getPackageDetail", new { no = "PKG001" }));
            // The package's scenes come in order S001, S002, S003.
            Assert.Equal(new[] { "S001", "S002", "S003" }, detail["scenes"].Select(s => (string)s["id"]));
        }

        [Fact]
        public async Task Package_setting_refuses_no_package_and_carries_a_camp_on_the_same_package()
        {
            var admin = await _host.SignInAsync();
            // An empty package number is refused.
            Refused(await HostFixture.CallAsync(admin, "camp/getPackageSetting", new { id = "none", packageNo = "" }));

            // An unknown camp id gives PKG002's defaults: no automatic assessment and only role
            // R01.
            var plain = await Result(HostFixture.CallAsync(admin, "camp/getPackageSetting", new { id = "none", packageNo = "PKG002" }));
            Assert.False((bool)plain["assessAuto"]);
            Assert.Equal(new[] { "R01" }, plain["allRoles"].Select(r => (string)r["id"]));

            var no = await _host.CreateCampAsync(admin);
            await Result(HostFixture.CallAsync(admin, "camp/update", new { id = no, name = "set " + no, packageNo = "PKG002", organizer = "o", assessRoleNames = "Commander", roundScore = 5, variable = "Leak=no" }));
            // With the camp on PKG002, its assess roles, round score and variable are carried
            // over, and assessAuto turns true.
            var carried = await Result(HostFixture.CallAsync(admin, "camp/getPackageSetting", new { id = no, packageNo = "PKG002" }));
            Assert.True((bool)carried["assessAuto"]);
            Assert.Equal("Commander", (string)carried["assessRoleNames"]);
            Assert.Equal(5m, (decimal)carried["roundScore"]);
            Assert.Equal("Leak=no", (string)carried["variable"]);

            // Asking for a different package ignores the camp's values: assess roles are empty and
            // the variable is the package's own.
            var other = await Result(HostFixture.CallAsync(admin, "camp/getPackageSetting", new { id = no, packageNo = "PKG001" }));
            Assert.Equal("", (string)other["assessRoleNames"]);
            Assert.Equal("Wind=3", (string)other["variable"]);
        }

        [Fact]
        public async Task Attachments_are_listed_mapped_to_scenes_and_deleted_unless_mapped()
        {
            var admin = await _host.SignInAsync();
            var no = await _host.CreateCampAsync(admin);
            // The first two rows have a SourceKey that starts with the camp number; the third
            // contains it only after another prefix and must not be listed. Titles carry markup so
            // that encoding can be checked.
            foreach (var (attach, key) in new[] { (no + "A1", no + "-1"), (no + "A2", no + "-2"), (no + "A3", "other-" + no) })
                _host.Sql("INSERT INTO SysAttachFile (AttachNo, TableName, ColumnName, SourceKey, FileTitle, FileName, FilePath, FileExt, FileType, CreationTime) " +
                          "VALUES (@p0, 'Train', 'Camp', @p1, @p2, 'f', '/Upload/f.png', 'png', 'image', '2026-01-01 00:00:00')", attach, key, "<b>title " + attach);

            var options = (string)await Result(HostFixture.CallAsync(admin, "camp/getAttachSelectStr", new { no }));
            // The option has a space before ">" and an HTML-encoded title.
            Assert.Contains($"<option value=\"{no}A1\" >&lt;b&gt;title {no}A1</option>", options);
            Assert.DoesNotContain(no + "A3", options);
            var files = await Result(HostFixture.CallAsync(admin, "camp/getAttachFiles", new { no, maxResultCount = 10 }));
            Assert.Equal(2, (int)files["totalCount"]);
            // checkAttach returns the camp's attachment folder path.
            Assert.Equal("/Train/CampAttach/" + no, (string)await Result(CheckAttach(admin, no)));

            await Result(HostFixture.CallAsync(admin, "camp/attachFile", new { campNo = no, sceneNo = "S001", sceneName = "Smoke found", attachNos = no + "A1" }));
            // Mapping the same scene again replaces its file list, so one map row remains, now
            // holding A1 and A2.
            await Result(HostFixture.CallAsync(admin, "camp/attachFile", new { campNo = no, sceneNo = "S001", sceneName = "Smoke found", attachNos = $"{no}A1,{no}A2" }));
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampSceneMapInfo WHERE CampNo = @p0", no));

            var scenes = await Result(HostFixture.CallAsync(admin, "camp/getSceneAttaches", new { no, skipCount = 0, maxResultCount = 2 }));
            // The total counts all 3 package scenes, mapped or not, while a page size of 2 returns
            // S001 and S002.
            Assert.Equal(3, (int)scenes["totalCount"]);
            Assert.Equal(new[] { "S001", "S002" }, scenes["items"].Select(s => (string)s["sceneNo"]));
            Assert.Equal(new[] { no + "A1", no + "A2" }, scenes["items"][0]["attachInfos"].Select(a => (string)a["attachNo"]));
            // Filtering on Id with the word S002 leaves one scene.
            Assert.Equal(1, (int)(await Result(HostFixture.CallAsync(admin, "camp/getSceneAttaches", new { no, keyField = "Id", keyWords = "S002", skipCount = 0, maxResultCount = 2 })))["totalCount"]);

            // A2 is mapped to a scene, so deleting it is refused; A3 is unmapped and deleted,
            // which leaves A1 and A2.
            Refused(await HostFixture.CallAsync(admin, "camp/deleteAttach", new { no = no + "A2" }));
            await Result(HostFixture.CallAsync(admin, "camp/deleteAttach", new { no = no + "A3" }));
            Assert.Equal(2L, _host.Sql("SELECT COUNT(*) FROM SysAttachFile WHERE AttachNo LIKE @p0", no + "A%"));
        }

        [Fact]
        public async Task Behaviour_tags_show_the_package_tags_and_store_the_choice()
        {
            var admin = await _host.SignInAsync();
            var no = await _host.CreateCampAsync(admin);
            // The tags are stored in the order given, "T03,T01", not sorted.
            await Result(HostFixture.CallAsync(admin, "camp/behaviorTag", new { campNo = no, behaviorTagNos = "T03,T01" }));

            var tags = await Result(HostFixture.CallAsync(admin, "camp/getBehaviorTags", new { no }));
            Assert.Equal("T03,T01", (string)tags["behaviorTagNos"]);
            // allTags lists every tag of the package, T01 to T04.
            Assert.Equal(new[] { "T01", "T02", "T03", "T04" }, tags["allTags"].Select(t => (string)t["tagNo"]));
        }

        [Fact]
        public async Task Chat_is_pushed_to_the_hub_group()
        {
            var admin = await _host.SignInAsync();
            // Camp chat goes to the fixed group WeOnlineAppGroup as getCampChat, not to a play's
            // group.
            var received = await _host.ListenAsync("WeOnlineAppGroup", "getCampChat");

            await Result(HostFixture.CallAsync(admin, "camp/chat", new { msg = "hello camp" }));

            var message = Next(received);
            Assert.Equal("hello camp", (string)message["Msg"]);
            // HostName is the signed-in user's name.
            Assert.Equal("admin", (string)message["HostName"]);
        }

        [Fact]
        public async Task Select_lists_name_every_camp()
        {
            var admin = await _host.SignInAsync();
            var no = await _host.CreateCampAsync(admin);
            // The markup in the name checks that getSelectList returns the raw text while
            // getSelectStr HTML-encodes it.
            var name = "<b>" + no;
            _host.Sql("UPDATE CampInfo SET Name = @p0 WHERE Id = @p1", name, no);

            var list = await Result(HostFixture.CallAsync(admin, "camp/getSelectList"));
            Assert.Contains(list, i => (string)i["value"] == no && (string)i["text"] == name);
            Assert.Contains($"<option value=\"{no}\">&lt;b&gt;{no}</option>", (string)await Result(HostFixture.CallAsync(admin, "camp/getSelectStr")));
        }
    }
}
