/*
 * Declares a menu-node entity with an int key and audit columns. Its string columns hold the
 * node's number, parent number, name, permission, route parts, link, icon, class and script, and
 * its int and bool columns hold sort, depth, type and a flag for authorization.
 */
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.BaseInfo
{
    /// <summary>A menu node; one per permission (PermissionName).</summary>
    public class SysFunction : AuditedEntity<int>
    {
        public string FunctionNo { get; set; }

        public string ParentNo { get; set; }

        public string FunctionName { get; set; }

        public string PermissionName { get; set; }

        public int FunctionType { get; set; }

        public string FunctionPath { get; set; }

        public string Action { get; set; }

        public string Controller { get; set; }

        public string Url { get; set; }

        public string Icon { get; set; }

        public string Class { get; set; }

        public string Script { get; set; }

        public int Sort { get; set; }

        public int Depth { get; set; }

        public bool NeedAuth { get; set; }
    }
}
