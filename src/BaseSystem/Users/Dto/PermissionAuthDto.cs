/*
 * Recursive node of a permission tree. Nothing here sets Children, so a leaf's Children may be
 * null.
 */
using System.Collections.Generic;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    /// <summary>
    /// 权限树节点
    /// </summary>
    public class PermissionAuthDto
    {
        public string Name { get; set; }

        public string PermDisplayName { get; set; }

        public bool IsAuth { get; set; }

        public int Sort { get; set; }

        public string Icon { get; set; }

        public bool IsOpen { get; set; }

        public List<PermissionAuthDto> Children { get; set; }
    }
}
