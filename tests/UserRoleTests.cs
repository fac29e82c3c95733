/*
 * Covers user and role administration through the host's HTTP API. This includes creating users of
 * each account type and signing them in, reading, updating and deleting them, passwords, lockout
 * and language, permission trees, and role CRUD with membership cleanup. The later tests sign in
 * as a non-admin manager. They check that the manager may handle only users and roles whose type
 * number is greater than its own, sees only some users, and can change only the grants it holds
 * itself. CreateRoleAsync makes a uniquely named role and optionally grants it; Find walks a
 * permission tree by name.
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
    /// <summary>Users and roles administration, grants and their enforcement.</summary>
    [Collection("host")]
    public class UserRoleTests
    {
        private readonly HostFixture _host;

        public UserRoleTests(HostFixture host) => _host = host;

        /// <summary>Creates a role through Roles.Create and grants it the given names; returns its id and name.</summary>
        private async Task<(int Id, string Name)> CreateRoleAsync(HttpClient caller, int roleType, params string[] grants)
        {
            // A unique name lets the role be found again by direct SQL.
            var name = Unique("r");
            Ok(await CallAsync(caller, "roles/create", new { name, displayName = "D" + name, roleType, accountType = 1 }));
            var id = Convert.ToInt32(_host.Sql("SELECT Id FROM Role WHERE Name = @p0", name));
            // Grants go through roles/auth only when names are given; with none the role is left
            // without permissions.
            if (grants.Length > 0) Ok(await CallAsync(caller, "roles/auth", new { id, permissionNames = grants }));
            return (id, name);
        }

        /// <summary>
        /// Depth-first search: returns the node if its name matches, otherwise the first match
        /// among its children's recursive results, or null. It relies on every node having a
        /// children array.
        /// </summary>
        private static JObject Find(JToken node, string name) =>
            (string)node["name"] == name ? (JObject)node : node["children"].Select(c => Find(c, name)).FirstOrDefault(f => f != null);

        [Fact]
        public async Task Users_are_created_signed_in_read_updated_and_deleted()
        {
            var admin = await _host.SignInAsync();
            var role = await CreateRoleAsync(admin, 3);
            var s = await _host.CreateUserAsync(admin, 3, 1, role.Name);
            var g = await _host.CreateUserAsync(admin, 3, 2);
            // The two users differ only in the third argument (1 and 2), and their generated names
            // take the prefixes S and G followed by digits.
            Assert.Matches("^S[0-9]+$", s.UserName);
            Assert.Matches("^G[0-9]+$", g.UserName);
            await _host.SignInAsync(s.UserName, "123qwe");
            // Account type 3 is refused on create.
            Refused(await CallAsync(admin, "users/create", new { emailAddress = Unique("x") + "@test.local", userType = 3, accountType = 3 }), "无效的账号类型");

            var user = Ok(await CallAsync(admin, "users/getUser", new { id = s.Id }))["result"];
            Assert.Equal(s.UserName, (string)Ok(await CallAsync(admin, "users/getEntityById", new { id = s.Id }))["result"]["userName"]);
            // getUser and getUserRoles both report role names, here the single role assigned at
            // creation.
            Assert.Equal(new[] { role.Name }, user["roles"].Values<string>());
            var roles = Ok(await CallAsync(admin, "users/getUserRoles", new { userId = s.Id }))["result"];
            Assert.Equal(new[] { role.Name }, roles.Values<string>());
            var all = Ok(await CallAsync(admin, "users/getAll", new { keyField = "UserName", keyWords = s.UserName }))["result"];
            Assert.Contains(s.Id, all["items"].Select(i => (long)i["id"]));
            var types = Ok(await CallAsync(admin, "users/getUserTypeSelect"))["result"];
            // The admin is offered user types 1 to 4; the manager below is offered only 3 and 4.
            Assert.Equal(new[] { "1", "2", "3", "4" }, types.Select(t => (string)t["value"]));

            // An update that keeps account type 1 succeeds; changing it to 2 is refused and the
            // stored value stays 1.
            Ok(await CallAsync(admin, "users/update", new { id = s.Id, name = "renamed", emailAddress = Unique("u") + "@test.local", userType = 3, accountType = 1 }));
            Assert.Equal("renamed", _host.Sql("SELECT Name FROM [User] WHERE Id = @p0", s.Id));
            Refused(await CallAsync(admin, "users/update", new { id = s.Id, name = "x", userType = 3, accountType = 2 }), "不能修改账号类型");
            Assert.Equal(1, Convert.ToInt32(_host.Sql("SELECT AccountType FROM [User] WHERE Id = @p0", s.Id)));

            Ok(await CallAsync(admin, "users/delete", new { id = g.Id }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM [User] WHERE Id = @p0", g.Id));
            // User 1 cannot be deleted, and the count confirms it still exists.
            Refused(await CallAsync(admin, "users/delete", new { id = 1 }), "不能删除该用户");
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM [User] WHERE Id = 1"));
        }

        [Fact]
        public async Task Passwords_are_changed_reset_and_locks_undone()
        {
            var admin = await _host.SignInAsync();
            // the service's class-level grant holds for ChangePassword and ChangeLanguage too
            var role = await CreateRoleAsync(admin, 3, "Pages.SystemMg.UserMg");
            var u = await _host.CreateUserAsync(admin, 3, 1, role.Name);
            var client = await _host.SignInAsync(u.UserName, "123qwe");

            // A wrong current password is refused. After the change, only the new password signs
            // in.
            Refused(await CallAsync(client, "users/changePassword", new { currentPassword = "wrong", newPassword = "new-pass1" }), "密码错误");
            Ok(await CallAsync(client, "users/changePassword", new { currentPassword = "123qwe", newPassword = "new-pass1" }));
            await _host.SignInAsync(u.UserName, "new-pass1");
            Assert.False((bool)(await LoginAsync(_host.CreateClient(), u.UserName, "123qwe"))["success"]);

            // resetPassword puts the password back to "123qwe".
            Ok(await CallAsync(admin, "users/resetPassword", new { id = u.Id }));
            await _host.SignInAsync(u.UserName, "123qwe");

            // Five wrong attempts lock the account, so even the correct password fails until
            // resetLock is called.
            for (var i = 0; i < 5; i++) await LoginAsync(_host.CreateClient(), u.UserName, "wrong");
            Assert.False((bool)(await LoginAsync(_host.CreateClient(), u.UserName, "123qwe"))["success"]);
            Ok(await CallAsync(admin, "users/resetLock", new { id = u.Id }));
            await _host.SignInAsync(u.UserName, "123qwe");

            Ok(await CallAsync(client, "users/changeLanguage", new { languageName = "en" }));
            // The language is stored as a user-level setting row named
            // Abp.Localization.DefaultLanguageName.
            Assert.Equal("en", _host.Sql("SELECT Value FROM SysSetting WHERE UserId = @p0 AND Name = 'Abp.Localization.DefaultLanguageName'", u.Id));
            // After switching to "en", the same refusal comes back in English, so error texts
            // follow the caller's language.
            Refused(await CallAsync(client, "users/changePassword", new { currentPassword = "wrong", newPassword = "new-pass1" }), "password is wrong");
        }

        [Fact]
        public async Task User_grants_show_in_the_permission_tree_and_admin_is_not_granted()
        {
            var admin = await _host.SignInAsync();
            var u = await _host.CreateUserAsync(admin, 3);
            // Grants a parent chain down to Pages.SystemMg.UserMg but none of its children.
            Ok(await CallAsync(admin, "users/auth", new { id = u.Id, permissionNames = new[] { "Pages", "Pages.SystemMg", "Pages.SystemMg.UserMg" } }));

            var tree = Ok(await CallAsync(admin, "users/getPermissions", new { userId = u.Id }))["result"];
            Assert.Equal("Pages", (string)tree["name"]);
            Assert.True((bool)tree["isAuth"]);
            var userMg = Find(tree, "Pages.SystemMg.UserMg");
            Assert.True((bool)userMg["isAuth"]);
            Assert.Equal("用户管理", (string)userMg["permDisplayName"]);
            Assert.Equal(3, (int)userMg["sort"]);
            // Granting Pages.SystemMg.UserMg does not mark its Query child as granted in the tree.
            Assert.False((bool)Find(tree, "Pages.SystemMg.UserMg.Query")["isAuth"]);

            // The grants of user 1 cannot be changed.
            Refused(await CallAsync(admin, "users/auth", new { id = 1, permissionNames = new[] { "Pages" } }), "不能修改admin的权限");
        }

        [Fact]
        public async Task Roles_are_created_listed_read_and_deleted_with_their_users()
        {
            var admin = await _host.SignInAsync();
            var role = await CreateRoleAsync(admin, 3);
            var u = await _host.CreateUserAsync(admin, 3, 1, role.Name);

            // Changes the name, the display name and the role type (from 3 to 4) in one update.
            Ok(await CallAsync(admin, "roles/update", new { id = role.Id, name = "N" + role.Name, displayName = "A" + role.Name, roleType = 4, accountType = 1 }));
            var read = Ok(await CallAsync(admin, "roles/getRoleById", new { roleId = role.Id }))["result"];
            Assert.Equal("A" + role.Name, (string)read["displayName"]);
            Assert.Equal(4, (int)read["roleType"]);
            var all = Ok(await CallAsync(admin, "roles/getAll", new { maxResultCount = 1000 }))["result"]["items"];
            var names = all.Select(r => (string)r["displayName"]).ToList();
            // getAll lists roles sorted by display name in ordinal order.
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
            Assert.Contains(role.Id, all.Select(r => (int)r["id"]));
            var types = Ok(await CallAsync(admin, "roles/getRoleTypeSelect"))["result"];
            Assert.Equal(new[] { "1", "2", "3", "4" }, types.Select(t => (string)t["value"]));
            // The lookup is given the upper-cased form of the new name and returns the one member
            // created above.
            var members = Ok(await CallAsync(admin, "roles/getUsersInRole", new { roleName = ("N" + role.Name).ToUpperInvariant() }))["result"];
            Assert.Equal(new[] { u.Id }, members.Values<long>());

            // Role 1 is static and cannot be deleted. Deleting the custom role also removes its
            // UserRole rows, as the last count shows.
            Refused(await CallAsync(admin, "roles/delete", new { id = 1 }), "静态角色不能删除");
            Ok(await CallAsync(admin, "roles/delete", new { id = role.Id }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM Role WHERE Id = @p0", role.Id));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM UserRole WHERE UserId = @p0", u.Id));
        }

        [Fact]
        public async Task Non_admin_callers_are_held_to_higher_types_and_their_own_grants()
        {
            var admin = await _host.SignInAsync();
            // The manager's role type is 2, with user query, create and auth grants and role
            // create, update, delete and auth grants.
            var manage = await CreateRoleAsync(admin, 2, "Pages", "Pages.SystemMg", "Pages.SystemMg.UserMg", "Pages.SystemMg.UserMg.Query",
                "Pages.SystemMg.UserMg.Create", "Pages.SystemMg.UserMg.Auth", "Pages.SystemMg.RoleMg", "Pages.SystemMg.RoleMg.Create", "Pages.SystemMg.RoleMg.Update",
                "Pages.SystemMg.RoleMg.Delete", "Pages.SystemMg.RoleMg.Auth");
            var m = await _host.CreateUserAsync(admin, 2, 2, manage.Name);
            var manager = await _host.SignInAsync(m.UserName, "123qwe");

            // users and roles of a type not above the caller's are refused
            Refused(await CallAsync(manager, "users/create", new { emailAddress = Unique("x") + "@test.local", userType = 2, accountType = 2 }), "此类型的用户");
            var low = await _host.CreateUserAsync(manager, 3, 2);
            var other = await _host.CreateUserAsync(admin, 3, 1);
            // The manager's list holds the user it created but neither the type 3 user the admin
            // created nor the manager itself.
            var seen = Ok(await CallAsync(manager, "users/getAll", new { maxResultCount = 1000 }))["result"]["items"].Select(i => (long)i["id"]).ToList();
            Assert.Contains(low.Id, seen);
            Assert.DoesNotContain(other.Id, seen);
            Assert.DoesNotContain(m.Id, seen);
            // The manager cannot create a type 2 role, raise its own type 3 role to type 1, or
            // change or delete the admin's type 2 role, whose RoleType stays 2.
            Refused(await CallAsync(manager, "roles/create", new { name = Unique("r"), displayName = Unique("d"), roleType = 2 }), "此类型的角色");
            var own = await CreateRoleAsync(manager, 3);
            Refused(await CallAsync(manager, "roles/update", new { id = own.Id, name = own.Name, displayName = "D" + own.Name, roleType = 1 }), "此类型的角色");
            var high = await CreateRoleAsync(admin, 2);
            Refused(await CallAsync(manager, "roles/update", new { id = high.Id, name = high.Name, displayName = "D" + high.Name, roleType = 3 }), "此类型的角色");
            Refused(await CallAsync(manager, "roles/delete", new { id = high.Id }), "此类型的角色");
            Assert.Equal(2, Convert.ToInt32(_host.Sql("SELECT RoleType FROM Role WHERE Id = @p0", high.Id)));
            Assert.Equal(new[] { "3", "4" }, Ok(await CallAsync(manager, "users/getUserTypeSelect"))["result"].Select(t => (string)t["value"]));
            Assert.Equal(new[] { "3", "4" }, Ok(await CallAsync(manager, "roles/getRoleTypeSelect"))["result"].Select(t => (string)t["value"]));

            // a name the caller lacks keeps the role's old grant; one the caller holds follows the input
            var role = await CreateRoleAsync(admin, 3, "Pages.TrainMg", "Pages.SystemMg.RoleMg.Create");
            // The manager lacks Pages.TrainMg, so the role keeps it. The manager holds UserMg,
            // which is added, and RoleMg.Create, which is dropped because it is missing from the
            // input.
            Ok(await CallAsync(manager, "roles/auth", new { id = role.Id, permissionNames = new[] { "Pages.SystemMg.UserMg" } }));
            var tree = Ok(await CallAsync(admin, "roles/getPermissions", new { roleId = role.Id }))["result"];
            Assert.True((bool)Find(tree, "Pages.TrainMg")["isAuth"]);
            Assert.True((bool)Find(tree, "Pages.SystemMg.UserMg")["isAuth"]);
            Assert.False((bool)Find(tree, "Pages.SystemMg.RoleMg.Create")["isAuth"]);
            // For a user, a requested name the caller lacks (Pages.TrainMg) is not granted, while
            // one it holds is.
            Ok(await CallAsync(manager, "users/auth", new { id = low.Id, permissionNames = new[] { "Pages.TrainMg", "Pages.SystemMg.UserMg" } }));
            tree = Ok(await CallAsync(admin, "users/getPermissions", new { userId = low.Id }))["result"];
            Assert.False((bool)Find(tree, "Pages.TrainMg")["isAuth"]);
            Assert.True((bool)Find(tree, "Pages.SystemMg.UserMg")["isAuth"]);
        }

        [Fact]
        public async Task Users_GetAll_is_refused_without_the_grant_and_allowed_after_a_role_gives_it()
        {
            var admin = await _host.SignInAsync();
            var u = await _host.CreateUserAsync(admin, 3);
            var client = await _host.SignInAsync(u.UserName, "123qwe");
            // Without any role the user is refused with a message naming Pages.SystemMg.UserMg.
            Refused(await CallAsync(client, "users/getAll"), "Pages.SystemMg.UserMg");

            var role = await CreateRoleAsync(admin, 3, "Pages", "Pages.SystemMg", "Pages.SystemMg.UserMg", "Pages.SystemMg.UserMg.Query");
            // The role is attached by an update. The client signed in earlier then succeeds, so
            // grants take effect on the next call without a new sign-in.
            Ok(await CallAsync(admin, "users/update", new { id = u.Id, userType = 3, accountType = 1, roleNames = role.Name }));
            Ok(await CallAsync(client, "users/getAll"));
        }
    }
}
