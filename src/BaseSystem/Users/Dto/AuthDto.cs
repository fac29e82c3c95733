using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    /// <summary>
    /// 授权：Id is the user's or the role's id.
    /// </summary>
    public class AuthDto : EntityDto
    {
        public List<string> PermissionNames { get; set; }
    }
}
