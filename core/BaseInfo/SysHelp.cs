/*
 * Declares a help article with an int key and audit columns, tied to a function by number and
 * permission name and carrying an int Sequence.
 */
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.BaseInfo
{
    public class SysHelp : AuditedEntity<int>
    {
        public string Classification { get; set; }

        public string HelpTitle { get; set; }

        public string HelpKeyWords { get; set; }

        public string HelpContent { get; set; }

        public string FunctionNo { get; set; }

        public string PermissionName { get; set; }

        public int Sequence { get; set; }
    }
}
