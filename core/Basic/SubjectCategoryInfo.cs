using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.Basic
{
    /// <summary>A node of the subject-category tree; CategoryPath lists the ids from the root, comma-separated.</summary>
    public class SubjectCategoryInfo : AuditedEntity<string>
    {
        public string ParentNo { get; set; }

        public string CategoryName { get; set; }

        public string CategoryPath { get; set; }

        public int Sort { get; set; }

        public int Depth { get; set; }

        public string Description { get; set; }
    }
}
