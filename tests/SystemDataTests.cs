/*
 * Exercises the system-data endpoints of the running host over HTTP, calling as admin and as
 * freshly created users. It covers dictionary states, help entries, the function menu with its
 * sort order and its cached permission tree, and file attachments. Each test scopes its rows with
 * a value from Unique, so tests sharing the database in the "host" collection see only their own
 * rows. Results are checked both in the API responses and by direct SQL against the tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Dictionary states, help texts, the function menu and attachments.</summary>
    [Collection("host")]
    public class SystemDataTests
    {
        private readonly HostFixture _host;

        public SystemDataTests(HostFixture host) => _host = host;

        [Fact]
        public async Task States_are_created_read_listed_and_updated_by_admin()
        {
            var admin = await _host.SignInAsync();
            // The table name comes from Unique, so the TableName keyword filter below matches only
            // the two states this test creates.
            var table = Unique("T");
            Ok(await HostFixture.CallAsync(admin, "states/create", new { stateNo = "S1", stateName = "n", tableName = table, columnName = "C", codeValue = "1", displayValue = "one" }));
            Ok(await HostFixture.CallAsync(admin, "states/create", new { stateNo = "S2", stateName = "n", tableName = table, columnName = "C", codeValue = "2", displayValue = "two" }));

            // maxResultCount 1 limits the page to one item, while totalCount still counts both
            // matches. Sorting by CodeValue descending makes that item the one with code "2".
            var all = await HostFixture.CallAsync(admin, "states/getAll", new { keyField = "TableName", keyWords = table, maxResultCount = 1, sorting = "CodeValue desc" });
            Ok(all);
            Assert.Equal(2, (int)all["result"]["totalCount"]);
            var item = (JObject)all["result"]["items"].Single();
            Assert.Equal("2", (string)item["codeValue"]);

            // The listed item is edited in place and sent back whole to update, so the list DTO
            // also serves as the update input.
            item["displayValue"] = "TWO";
            Ok(await HostFixture.CallAsync(admin, "states/update", item));
            var one = await HostFixture.CallAsync(admin, "states/getDtoById", new { id = (int)item["id"] });
            Assert.Equal("TWO", (string)one["result"]["displayValue"]);
        }

        [Fact]
        public async Task States_refuse_other_users_deletes_and_existing_ids()
        {
            var admin = await _host.SignInAsync();
            var table = Unique("T");
            var state = new { stateNo = "S1", stateName = "n", tableName = table, columnName = "C", codeValue = "1", displayValue = "one" };
            Ok(await HostFixture.CallAsync(admin, "state/create", state));
            // The row is found by its unique table name, so the scalar query returns this test's
            // single state.
            var id = Convert.ToInt32(_host.Sql("SELECT Id FROM SysState WHERE TableName = @p0", table));

            // Even the admin is refused when deleting a state, and the count that follows proves
            // the row survived the refused call.
            Refused(await HostFixture.CallAsync(admin, "states/delete", new { id }), "该记录不能删除");
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM SysState WHERE Id = @p0", id));
            // Creating with an id that already exists is refused rather than overwriting the row.
            Refused(await HostFixture.CallAsync(admin, "state/create", new { id, state.stateNo, state.tableName, state.columnName, codeValue = "9", state.displayValue }), "主键已存在");

            // A user from SignInNewUserAsync with default arguments may read a state (getDtoById
            // succeeds) but may not create or update one.
            var other = await _host.SignInNewUserAsync(admin);
            Refused(await HostFixture.CallAsync(other, "states/create", state), "没有此操作的权限");
            Refused(await HostFixture.CallAsync(other, "states/update", new { id, state.stateNo, state.tableName, state.columnName, state.codeValue, displayValue = "x" }), "没有此操作的权限");
            // Reading the row directly confirms the refused update left DisplayValue as "one".
            Assert.Equal("one", _host.Sql("SELECT DisplayValue FROM SysState WHERE Id = @p0", id));
            Ok(await HostFixture.CallAsync(other, "states/getDtoById", new { id }));
        }

        [Fact]
        public async Task Helps_are_kept_and_listed_by_sequence()
        {
            var admin = await _host.SignInAsync();
            var cls = Unique("C");
            // Inserting in the order 3, 1, 2 means the listed order cannot come from insertion
            // order.
            foreach (var seq in new[] { 3, 1, 2 })
                Ok(await HostFixture.CallAsync(admin, "helps/create", new { classification = cls, helpTitle = "t" + seq, helpContent = "c", sequence = seq }));

            var all = await HostFixture.CallAsync(admin, "helps/getAll", new { keyField = "Classification", keyWords = cls, sorting = "Sequence desc", maxResultCount = 10 });
            Ok(all);
            // The request asks for "Sequence desc", yet the assertion expects ascending titles t1,
            // t2, t3.
            Assert.Equal(new[] { "t1", "t2", "t3" }, all["result"]["items"].Select(i => (string)i["helpTitle"]));

            var first = (JObject)all["result"]["items"][0];
            first["helpTitle"] = "renamed";
            Ok(await HostFixture.CallAsync(admin, "helps/update", first));
            Assert.Equal("renamed", (string)(await HostFixture.CallAsync(admin, "helps/getDtoById", new { id = (int)first["id"] }))["result"]["helpTitle"]);
            Ok(await HostFixture.CallAsync(admin, "helps/delete", new { id = (int)first["id"] }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM SysHelp WHERE Id = @p0", (int)first["id"]));

            // With empty roleNames the user gets no role, so each of the five help calls is
            // refused with a message naming the Pages.SystemMg.HelpMg permission.
            var plain = await _host.SignInNewUserAsync(admin, roleNames: "");
            foreach (var call in new[] { "helps/getAll", "helps/getDtoById", "helps/create", "helps/update", "helps/delete" })
                Refused(await HostFixture.CallAsync(plain, call, new { id = (int)first["id"], helpTitle = "t" }), "Pages.SystemMg.HelpMg");
        }

        [Fact]
        public async Task Functions_are_kept_moved_and_refreshed_into_the_permission_tree()
        {
            var admin = await _host.SignInAsync();
            var no = Unique("F");
            // Both functions sit under "Pages" with adjacent sorts 1000 and 1001, so moving one
            // past the other swaps exactly these two values.
            Ok(await HostFixture.CallAsync(admin, "functions/create", new { functionNo = no, parentNo = "Pages", functionName = "a", permissionName = no, sort = 1000 }));
            Ok(await HostFixture.CallAsync(admin, "functions/create", new { functionNo = no + "b", parentNo = "Pages", functionName = "b", permissionName = no + "b", sort = 1001 }));
            var a = Convert.ToInt32(_host.Sql("SELECT Id FROM SysFunction WHERE FunctionNo = @p0", no));
            var b = Convert.ToInt32(_host.Sql("SELECT Id FROM SysFunction WHERE FunctionNo = @p0", no + "b"));

            // Moving a down past b swaps their Sort values, making a 1001 and b 1000. Moving a
            // back up with b as prevId restores a to 1000.
            Ok(await HostFixture.CallAsync(admin, "functions/moveDown", new { id = a, nextId = b }));
            Assert.Equal(1001, Convert.ToInt32(_host.Sql("SELECT Sort FROM SysFunction WHERE Id = @p0", a)));
            Assert.Equal(1000, Convert.ToInt32(_host.Sql("SELECT Sort FROM SysFunction WHERE Id = @p0", b)));
            Ok(await HostFixture.CallAsync(admin, "functions/moveUp", new { id = a, prevId = b }));
            Assert.Equal(1000, Convert.ToInt32(_host.Sql("SELECT Sort FROM SysFunction WHERE Id = @p0", a)));

            var got = await HostFixture.CallAsync(admin, "functions/getDtoById", new { id = a });
            Assert.Equal(no, (string)got["result"]["functionNo"]);
            Ok(await HostFixture.CallAsync(admin, "functions/delete", new { id = b }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM SysFunction WHERE Id = @p0", b));

            // the role permission tree reads function names through the cache; Refresh drops the stale one
            var root = Convert.ToInt32(_host.Sql("SELECT Id FROM SysFunction WHERE FunctionNo = 'Pages.SystemMg'"));
            // This first call builds the permission tree while the function still has its original
            // name.
            Ok(await HostFixture.CallAsync(admin, "roles/getPermissions", new { roleId = 1 }));
            var fun = (JObject)(await HostFixture.CallAsync(admin, "functions/getDtoById", new { id = root }))["result"];
            var name = (string)fun["functionName"];
            fun["functionName"] = name + "*";
            Ok(await HostFixture.CallAsync(admin, "functions/update", fun));
            // Read before refresh, this tree still carries the old name, as the stale assertion
            // below expects.
            var stale = await HostFixture.CallAsync(admin, "roles/getPermissions", new { roleId = 1 });
            Ok(await HostFixture.CallAsync(admin, "functions/refresh"));
            var tree = await HostFixture.CallAsync(admin, "roles/getPermissions", new { roleId = 1 });
            // The original name is restored and refreshed before any assertion, so a failure does
            // not leave the shared Pages.SystemMg row renamed for other tests.
            fun["functionName"] = name;
            Ok(await HostFixture.CallAsync(admin, "functions/update", fun));
            Ok(await HostFixture.CallAsync(admin, "functions/refresh"));
            Assert.Contains(stale["result"]["children"], c => (string)c["name"] == "Pages.SystemMg" && (string)c["permDisplayName"] == name);
            Assert.Contains(tree["result"]["children"], c => (string)c["name"] == "Pages.SystemMg" && (string)c["permDisplayName"] == name + "*");
        }

        [Fact]
        public async Task Attachments_are_uploaded_queried_and_listed()
        {
            var admin = await _host.SignInAsync();
            var key = Unique("K");
            // Base64 of the three bytes 1, 2, 3. The file written to disk and the file served back
            // must equal these bytes.
            var content = Convert.ToBase64String(new byte[] { 1, 2, 3 });
            // This upload sends a data URL with an image/png prefix and the later one sends bare
            // base64, so both forms of fileInfo are accepted. The title contains angle brackets to
            // test HTML encoding further down.
            Ok(await HostFixture.CallAsync(admin, "attachFiles/fileUpload", new { tableName = "TestTable", columnName = "Photo", sourceKey = key, fileTitle = "pic<1>", fileExt = "png", fileInfo = "data:image/png;base64," + content }));

            var one = await HostFixture.CallAsync(admin, "attachFiles/queryAttach", new { tableName = "TestTable", colName = "Photo", key });
            Ok(one);
            var no = (string)one["result"]["attachNo"];
            // The server generates attachNo with the prefix "BAS" and names the stored file after
            // it, under Upload/<tableName>, with the given extension.
            Assert.StartsWith("BAS", no);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_host.DataFolder, "Upload", "TestTable", no + ".png")));
            Assert.Equal($"/Upload/TestTable/{no}.png", (string)one["result"]["filePath"]);
            // The same relative path is fetched over HTTP, so uploaded files are reachable through
            // the host.
            Assert.Equal(new byte[] { 1, 2, 3 }, await admin.GetByteArrayAsync($"/Upload/TestTable/{no}.png"));

            Ok(await HostFixture.CallAsync(admin, "attachFiles/fileUpload", new { tableName = "TestTable", columnName = "Photo", sourceKey = key, fileTitle = "pic2", fileExt = "png", fileInfo = content }));
            var many = await HostFixture.CallAsync(admin, "attachFiles/queryAttaches", new { tableName = "TestTable", colName = "Photo", key });
            // Two uploads for the same table, column and key yield two rows with distinct attach
            // numbers.
            Assert.Equal(2, many["result"].Count());
            Assert.NotEqual((string)many["result"][0]["attachNo"], (string)many["result"][1]["attachNo"]);
            // A different column returns an empty list, and an unknown key below returns a null
            // result, both without an error.
            Assert.Empty((await HostFixture.CallAsync(admin, "attachFiles/queryAttaches", new { tableName = "TestTable", colName = "Other", key }))["result"]);
            var none = await HostFixture.CallAsync(admin, "attachFiles/queryAttach", new { tableName = "TestTable", colName = "Photo", key = key + "x" });
            Ok(none);
            Assert.Equal(JTokenType.Null, none["result"].Type);

            // As with states, the page holds one item while totalCount reports both attachments.
            var page = await HostFixture.CallAsync(admin, "attachFiles/getAll", new { keyField = "SourceKey", keyWords = key, maxResultCount = 1 });
            Assert.Equal(2, (int)page["result"]["totalCount"]);
            Assert.Single(page["result"]["items"]);

            var list = await HostFixture.CallAsync(admin, "attachFiles/getTableSelectList", new { tableName = "TestTable", colName = "Photo" });
            // The select list carries the raw title, while the select string HTML-encodes it, so
            // "pic<1>" appears as "pic&lt;1&gt;" inside the option.
            Assert.Contains(list["result"], i => (string)i["value"] == no && (string)i["text"] == "pic<1>");
            var str = (string)(await HostFixture.CallAsync(admin, "attachFiles/getTableSelectStr", new { tableName = "TestTable", colName = "Photo" }))["result"];
            Assert.Contains($"<option value=\"{no}\">pic&lt;1&gt;</option>", str);
            Assert.Contains((await HostFixture.CallAsync(admin, "attachFiles/getSelectList"))["result"], i => (string)i["value"] == no);
            Assert.Contains(no, (string)(await HostFixture.CallAsync(admin, "attachFiles/getSelectStr"))["result"]);
        }
    }
}
