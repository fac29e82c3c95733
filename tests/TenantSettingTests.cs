/*
 * Drives tenant administration and the settings service through the host. Creating a tenant is
 * checked for its encrypted connection string, a static Admin role with grants, a SYSTEMNAME row
 * and an admin who can sign in, followed by listing, updating, selecting and deleting tenants.
 * Settings are checked for how values resolve and where rows are stored for a tenant, a user and
 * the host. The remaining tests cover images written under path settings, cache refresh by name or
 * in full, and localization rereads, with permission refusals along the way.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Tenants administration and settings.</summary>
    [Collection("host")]
    public class TenantSettingTests
    {
        /// <summary>
        /// Image payload used wherever a non-empty upload is needed; the tests only check that a
        /// file appears, not its content.
        /// </summary>
        private const string Png = "data:image/png;base64,iVBORw0KGgo=";
        private readonly HostFixture _host;

        public TenantSettingTests(HostFixture host) => _host = host;

        /// <summary>Creates a tenant through the host; returns its tenancy name and id.</summary>
        private async Task<(string name, long id)> CreateTenantAsync(HttpClient admin, string displayName = "Tenant")
        {
            // The connection string passed in is not what gets stored; the create test checks the
            // stored value separately.
            var name = Unique("t");
            Ok(await CallAsync(admin, "tenants/create", new { tenancyName = name, name = displayName, connectionString = "ignored", isActive = true }));
            // The id is read back from the Tenant table by the unique tenancy name.
            return (name, (long)_host.Sql("SELECT Id FROM Tenant WHERE TenancyName = @p0", name));
        }

        private static async Task<string> SettingValueAsync(HttpClient client, string name)
        {
            // Reads up to 1000 setting rows and picks the one with the given name. Single throws,
            // and so fails the test, if the name is missing or listed twice.
            var all = Ok(await CallAsync(client, "settings/getAll", new { maxResultCount = 1000 }));
            return (string)all["result"]["items"].Single(i => (string)i["name"] == name)["value"];
        }

        [Fact]
        public async Task Tenant_create_makes_roles_admin_and_name_and_its_admin_signs_in()
        {
            var admin = await _host.SignInAsync();
            var (name, id) = await CreateTenantAsync(admin, "Tenant One");

            var stored = (string)_host.Sql("SELECT ConnectionString FROM Tenant WHERE Id = @p0", id);
            // The stored value is encrypted with ABP's SimpleStringCipher default instance.
            // Despite the "ignored" input, it decrypts to the application's SQLite data source.
            Assert.Equal("Data Source=|DataDirectory|WeOnlineApp.db", Abp.Runtime.Security.SimpleStringCipher.Instance.Decrypt(stored));
            var roleId = (long)_host.Sql("SELECT Id FROM Role WHERE TenantId = @p0 AND Name = 'Admin' AND IsStatic = 1", id);
            // More than ten granted rows for the tenant's static Admin role show that creation
            // granted it a broad permission set.
            Assert.True((long)_host.Sql("SELECT COUNT(*) FROM PermissionSetting WHERE RoleId = @p0 AND IsGranted = 1", roleId) > 10);
            // The tenant's display name becomes its SYSTEMNAME setting row.
            Assert.Equal("Tenant One", _host.Sql("SELECT Value FROM SysSetting WHERE TenantId = @p0 AND Name = 'SYSTEMNAME'", id));

            // The new tenant's admin signs in with the same user name and password as the default
            // admin.
            var tenantAdmin = await _host.SignInAsync("admin", "123qwe", name);
            var info = Ok(await CallAsync(tenantAdmin, "session/getCurrentLoginInformations"));
            Assert.Equal(name, (string)info["result"]["tenant"]["tenancyName"]);
            Assert.Equal("Tenant One", await SettingValueAsync(tenantAdmin, "SYSTEMNAME"));

            // the tenancy name follows its pattern and is unique
            Assert.False((bool)(await CallAsync(admin, "tenants/create", new { tenancyName = "1bad name", name = "x" }))["success"]);
            Assert.False((bool)(await CallAsync(admin, "tenants/create", new { tenancyName = name, name = "x" }))["success"]);
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM Tenant WHERE TenancyName = @p0", name));
        }

        [Fact]
        public async Task Tenants_are_listed_updated_selected_and_deleted()
        {
            var admin = await _host.SignInAsync();
            // A display name with angle brackets and an ampersand is used to test HTML encoding in
            // the option string.
            var (name, id) = await CreateTenantAsync(admin, "A<b>&");

            var all = Ok(await CallAsync(admin, "tenants/getAll", new { keyField = "TenancyName", keyWords = name, maxResultCount = 10 }));
            Assert.Equal(id, (long)all["result"]["items"].Single()["id"]);
            Ok(await CallAsync(admin, "tenants/update", new { id, tenancyName = name, name = "B<i>&", isActive = true }));
            Assert.Equal("B<i>&", _host.Sql("SELECT Name FROM Tenant WHERE Id = @p0", id));

            var list = Ok(await CallAsync(admin, "tenants/getSelectList"));
            Assert.Contains(list["result"], i => (string)i["value"] == name && (string)i["text"] == "B<i>&");
            var str = (string)Ok(await CallAsync(admin, "tenants/getSelectStr"))["result"];
            // In the option string the name is HTML-encoded, so "B<i>&" becomes "B&lt;i&gt;&amp;",
            // while the select list keeps the raw text.
            Assert.Contains($"<option value=\"{name}\">B&lt;i&gt;&amp;</option>", str);

            Ok(await CallAsync(admin, "tenants/delete", new { id }));
            // Once the tenant is deleted, signing in to it with its admin fails.
            Assert.False((bool)(await LoginAsync(_host.CreateClient(), "admin", "123qwe", name))["success"]);
        }

        [Fact]
        public async Task Settings_update_in_a_tenant_and_on_the_host_and_rows_are_created_and_deleted()
        {
            var admin = await _host.SignInAsync();
            var (name, id) = await CreateTenantAsync(admin);
            var tenantAdmin = await _host.SignInAsync("admin", "123qwe", name);

            // inside a tenant: a tenant value only when it differs from the resolved one
            Ok(await CallAsync(tenantAdmin, "settings/update", new { name = "LOGINPAGEPATH", value = "Upload/Login" }));
            // "Upload/Login" equals the value resolved above the tenant, so no tenant row is
            // written. The next path contains the tenancy name, so it differs and is stored.
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM SysSetting WHERE TenantId = @p0 AND Name = 'LOGINPAGEPATH'", id));
            var path = "Upload/" + name;
            Ok(await CallAsync(tenantAdmin, "settings/update", new { name = "LOGINPAGEPATH", value = path }));
            Assert.Equal(path, _host.Sql("SELECT Value FROM SysSetting WHERE TenantId = @p0 AND Name = 'LOGINPAGEPATH'", id));
            Assert.Equal(path, await SettingValueAsync(tenantAdmin, "LOGINPAGEPATH"));
            // The host admin still resolves "Upload/Login", so the tenant's row does not affect
            // the value seen outside it.
            Assert.Equal("Upload/Login", await SettingValueAsync(admin, "LOGINPAGEPATH"));
            Ok(await CallAsync(tenantAdmin, "settings/loginImage", new { imageInfo = Png }));
            // The login image lands in the folder named by the tenant's LOGINPAGEPATH, here
            // Upload/<tenancy name>/login.png.
            Assert.True(File.Exists(Path.Combine(_host.DataFolder, "Upload", name, "login.png")));
            // a user's own path: the tenant and user suffix is added once, however often the user uploads
            var uploader = await _host.CreateUserAsync(admin, 1, roleNames: "Admin");
            var uploaderClient = await _host.SignInAsync(uploader.UserName);
            // Two uploads must still leave Upload/Login/1/<user id>, not a path with the suffix
            // appended twice.
            for (var i = 0; i < 2; i++) Ok(await CallAsync(uploaderClient, "settings/loginImage", new { imageInfo = Png }));
            Assert.Equal($"Upload/Login/1/{uploader.Id}", _host.Sql("SELECT Value FROM SysSetting WHERE UserId = @p0 AND Name = 'LOGINPAGEPATH'", uploader.Id));

            // on the host (user systemHost, who sees every row): the application value; rows made and removed through the CRUD base
            var host = await SignInHostUserAsync();
            var setting = Unique("S");
            // A type 2 setting is created at host level. The ordinary tenant user below does not
            // see it and sees only type 1 rows.
            Ok(await CallAsync(host, "settings/create", new { name = setting, value = "v1", displayName = "d", type = 2 }));
            Assert.Equal("v1", await SettingValueAsync(host, setting));
            var user = await _host.SignInNewUserAsync(admin);
            var listed = Ok(await CallAsync(user, "settings/getAll", new { maxResultCount = 1000 }))["result"]["items"];
            Assert.DoesNotContain(listed, i => (string)i["name"] == setting);
            Assert.All(listed, i => Assert.Equal(1, (int)i["type"]));
            Ok(await CallAsync(host, "settings/update", new { name = setting, value = "v2" }));
            // The host update writes the row with neither TenantId nor UserId, which is the
            // application-level value.
            Assert.Equal("v2", _host.Sql("SELECT Value FROM SysSetting WHERE TenantId IS NULL AND UserId IS NULL AND Name = @p0", setting));
            Assert.Equal("v2", await SettingValueAsync(host, setting));
            // The row id is read directly because delete takes the id, not the name.
            var rowId = (long)_host.Sql("SELECT Id FROM SysSetting WHERE Name = @p0", setting);
            Ok(await CallAsync(host, "settings/delete", new { id = rowId }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM SysSetting WHERE Name = @p0", setting));
        }

        [Fact]
        public async Task Images_are_written_under_the_path_setting_and_empty_ones_refused()
        {
            var admin = await _host.SignInAsync();
            // An empty imageInfo and a missing one are both refused with the same message.
            Refused(await CallAsync(admin, "settings/loginImage", new { imageInfo = "" }), "未上传图片");
            Refused(await CallAsync(admin, "settings/homeImage", new { }), "未上传图片");
            Ok(await CallAsync(admin, "settings/homeImage", new { imageInfo = Png }));
            // The admin's home image goes to Upload/Home/home.png.
            Assert.True(File.Exists(Path.Combine(_host.DataFolder, "Upload", "Home", "home.png")));

            // a tenant user other than admin: suffixed with tenant and user, kept as that user's setting
            var user = await _host.SignInNewUserAsync(admin);
            var userId = (long)Ok(await CallAsync(user, "session/getCurrentLoginInformations"))["result"]["user"]["id"];
            Ok(await CallAsync(user, "settings/loginImage", new { imageInfo = Png }));
            // The user's login image goes under the default path with a "1" and user-id suffix,
            // and the new path is stored only as that user's setting, leaving the admin's value
            // unchanged.
            Assert.True(File.Exists(Path.Combine(_host.DataFolder, "Upload", "Login", "1", userId.ToString(), "login.png")));
            Assert.Equal($"Upload/Login/1/{userId}", _host.Sql("SELECT Value FROM SysSetting WHERE UserId = @p0 AND Name = 'LOGINPAGEPATH'", userId));
            Assert.Equal("Upload/Login", await SettingValueAsync(admin, "LOGINPAGEPATH"));
        }

        [Fact]
        public async Task Cache_refresh_clears_named_or_all_caches_for_user_types_0_and_1()
        {
            var admin = await _host.SignInAsync();
            var (name, id) = await CreateTenantAsync(admin, "Cached");
            var tenantAdmin = await _host.SignInAsync("admin", "123qwe", name);
            Assert.Equal("Cached", await SettingValueAsync(tenantAdmin, "SYSTEMNAME"));

            // Changing the row directly in the database bypasses the setting cache. The next read
            // still returns "Cached" until AbpTenantSettingsCache is refreshed by name.
            _host.Sql("UPDATE SysSetting SET Value = 'Fresh' WHERE TenantId = @p0 AND Name = 'SYSTEMNAME'", id);
            Assert.Equal("Cached", await SettingValueAsync(tenantAdmin, "SYSTEMNAME"));
            Ok(await CallAsync(tenantAdmin, "settings/cacheRefresh", new { id = "AbpTenantSettingsCache" }));
            Assert.Equal("Fresh", await SettingValueAsync(tenantAdmin, "SYSTEMNAME"));

            _host.Sql("UPDATE SysSetting SET Value = 'Again' WHERE TenantId = @p0 AND Name = 'SYSTEMNAME'", id);
            // A default new user may refresh all caches by calling cacheRefresh without an id,
            // which makes the second direct change visible.
            var user = await _host.SignInNewUserAsync(admin);
            Ok(await CallAsync(user, "settings/cacheRefresh"));
            Assert.Equal("Again", await SettingValueAsync(tenantAdmin, "SYSTEMNAME"));

            // A user created with the argument 2 is refused cacheRefresh, and the default user is
            // refused langRefresh.
            var other = await _host.SignInNewUserAsync(admin, 2);
            Refused(await CallAsync(other, "settings/cacheRefresh"), "没有此操作的权限");
            Refused(await CallAsync(user, "settings/langRefresh"), "没有此操作的权限");
        }

        [Fact]
        public async Task Lang_refresh_rereads_the_xml_files()
        {
            var admin = await _host.SignInAsync();
            // Edits the zh-Hans localization file copied beside the test binaries, which the host
            // reads its texts from.
            var file = Path.Combine(AppContext.BaseDirectory, "Localization", "IwbZero", "IwbZero-zh-Hans.xml");
            var original = File.ReadAllText(file);
            try
            {
                File.WriteAllText(file, original.Replace("未上传图片！", "请上传图片！"));
                // Before langRefresh the old message is still served; after it, the edited text
                // appears.
                Refused(await CallAsync(admin, "settings/loginImage", new { imageInfo = "" }), "未上传图片");
                Ok(await CallAsync(admin, "settings/langRefresh"));
                Refused(await CallAsync(admin, "settings/loginImage", new { imageInfo = "" }), "请上传图片！");
            }
            finally
            {
                // Restoring and reloading in finally keeps the original text for later tests even
                // if an assertion above fails.
                File.WriteAllText(file, original);
                Ok(await CallAsync(admin, "settings/langRefresh"));
            }
            Refused(await CallAsync(admin, "settings/loginImage", new { imageInfo = "" }), "未上传图片");
        }

        /// <summary>A host user (no tenant) named systemHost with the setting grants, signed in with an empty tenancy name.</summary>
        private async Task<HttpClient> SignInHostUserAsync()
        {
            // The user is inserted only once; when a previous call created it, the lookup finds a
            // row and the existing user is reused.
            if (_host.Sql("SELECT Id FROM [User] WHERE TenantId IS NULL AND UserName = 'systemHost'") == null)
            {
                // The new row copies the password hash and creation time from user 1, so it signs
                // in with that user's password. TenantId NULL makes it a host user.
                _host.Sql(@"INSERT INTO [User] (TenantId, UserName, NormalizedUserName, Name, Surname, EmailAddress, NormalizedEmailAddress, Password, UserType, AccountType, IsActive, IsEmailConfirmed, AccessFailedCount, CreationTime)
                    SELECT NULL, 'systemHost', 'SYSTEMHOST', 'host', 'host', 'host@host.local', 'HOST@HOST.LOCAL', Password, 0, 1, 1, 1, 0, CreationTime FROM [User] WHERE Id = 1");
                var userId = _host.Sql("SELECT Id FROM [User] WHERE UserName = 'systemHost'");
                // Only the setting Query and Update grants are given, and they go straight to the
                // user rather than through a role.
                foreach (var permission in new[] { "Pages.SystemMg.SettingMg.Query", "Pages.SystemMg.SettingMg.Update" })
                    _host.Sql("INSERT INTO PermissionSetting (TenantId, Name, IsGranted, UserId, CreationTime) VALUES (NULL, @p0, 1, @p1, '2026-01-01 00:00:00')", permission, userId);
            }
            // An empty tenancy name signs in at host level.
            return await _host.SignInAsync("systemHost", "123qwe", "");
        }
    }
}
