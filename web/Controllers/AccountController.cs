/*
 * Signs users in through a JSON POST. The credentials go to the login manager. On success, the
 * user's profile fields and each role's name and id become claims on a cookie identity, which is
 * then signed in, and the call returns the user and tenant ids. A failed login returns an
 * AjaxResponse error naming the result type and sets no cookie.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Abp.AspNetCore.Mvc.Controllers;
using Abp.Domain.Repositories;
using Abp.Runtime.Security;
using Abp.Web.Models;
using IwbZero.Authorization.Base.Users;
using IwbZero.Runtime.Session;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using WeOnlineApp.Authorization.Roles;
using WeOnlineApp.Authorization.Users;

namespace WeOnlineApp.Web.Controllers
{
    /// <summary>
    /// Request body of Login; TenancyName is passed to LoginAsync as the tenant to sign in under.
    /// </summary>
    public class LoginModel
    {
        public string TenancyName { get; set; }

        public string UsernameOrEmailAddress { get; set; }

        public string Password { get; set; }
    }

    public class AccountController : AbpController
    {
        private readonly LogInManager _logInManager;
        private readonly IRepository<UserRole, long> _userRoleRepository;
        private readonly IRepository<Role> _roleRepository;

        public AccountController(LogInManager logInManager, IRepository<UserRole, long> userRoleRepository, IRepository<Role> roleRepository)
        {
            _logInManager = logInManager;
            _userRoleRepository = userRoleRepository;
            _roleRepository = roleRepository;
        }

        /// <summary>
        /// Takes a JSON body; signs the user in with a cookie carrying the session claims.
        /// A failed attempt is answered with an error (LogInManager has recorded it).
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Login([FromBody] LoginModel model)
        {
            var login = await _logInManager.LoginAsync(model.UsernameOrEmailAddress, model.Password, model.TenancyName);
            if (login.Result != IwbLoginResultType.Success)
            {
                return Json(new AjaxResponse(new ErrorInfo("登录失败: " + login.Result), false));
            }

            var user = login.User;
            var identity = new ClaimsIdentity(CookieAuthenticationDefaults.AuthenticationScheme);
            // Skips null values, so a host user's missing tenant id or an empty avatar path adds
            // no claim; every other value is stored as its ToString text.
            void Add(string type, object value)
            {
                if (value != null) identity.AddClaim(new Claim(type, value.ToString()));
            }
            Add(AbpClaimTypes.UserId, user.Id);
            Add(AbpClaimTypes.TenantId, user.TenantId);
            Add(IwbClaimTypes.UserName, user.UserName);
            Add(IwbClaimTypes.RealName, user.Name);
            Add(IwbClaimTypes.EmailAddress, user.EmailAddress);
            Add(IwbClaimTypes.AvatarImagePath, user.AvatarImagePath);
            Add(IwbClaimTypes.UserType, user.UserType);
            Add(IwbClaimTypes.AccountType, user.AccountType);
            Add(IwbClaimTypes.AccountNo, user.AccountNo);
            // Sets the unit of work's tenant filter to the user's tenant so the role queries read
            // that tenant's rows; a null tenant id reads host rows.
            using (CurrentUnitOfWork.SetTenantId(user.TenantId))
            {
                // Role ids are loaded into a list first and then used in a Contains filter; a user
                // with no roles gets no role claims.
                var roleIds = _userRoleRepository.GetAll().Where(ur => ur.UserId == user.Id).Select(ur => ur.RoleId).ToList();
                foreach (var role in _roleRepository.GetAll().Where(r => roleIds.Contains(r.Id)).ToList())
                {
                    // Each role adds one name claim and one id claim, so these claim types repeat
                    // once per role.
                    Add(IwbClaimTypes.UserRoles, role.Name);
                    Add(IwbClaimTypes.UserRoleIds, role.Id);
                }
            }
            // Sign-in comes after all claims are added, because the cookie holds only the
            // identity's claims at this point.
            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
            return Json(new { userId = user.Id, tenantId = user.TenantId });
        }
    }
}
