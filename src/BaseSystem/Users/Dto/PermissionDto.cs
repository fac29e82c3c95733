/*
 * Mapped from ABP's Permission. Parent maps recursively, so each node carries its ancestor chain.
 */
using Abp.Authorization;
using Abp.AutoMapper;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    [AutoMapFrom(typeof(Permission))]
    public class PermissionDto
    {
        public string Name { get; set; }

        public PermissionDto Parent { get; set; }

        public int Sort { get; set; }
    }
}
