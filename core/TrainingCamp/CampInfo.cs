using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities.Auditing;
using WeOnlineApp.Basic;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>A training camp built on a scenario package of the data center. CampState: 1 = new, 2 = activated.</summary>
    public class CampInfo : AuditedEntity<string>
    {
        public string Name { get; set; }

        public string PackageNo { get; set; }

        /// <summary>Course number; scenes are pushed on the MQTT topic "course_{CourseNo}".</summary>
        public string CourseNo { get; set; }

        public string PackageName { get; set; }

        public string Organizer { get; set; }

        public string ContactInfo { get; set; }

        public int CampState { get; set; }

        public string Purposes { get; set; }

        public string AssessRoleNames { get; set; }

        public decimal RoundScore { get; set; }

        public string Variable { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal MaxTrainingMinute { get; set; }

        public string Description { get; set; }

        public string EvalBehaviorTags { get; set; }

        public string StudyContent { get; set; }

        /// <summary>Subject category number.</summary>
        public string SubjectType { get; set; }

        [ForeignKey("SubjectType")]
        public virtual SubjectCategoryInfo Subject { get; set; }

        public int SubjectPoint { get; set; }
    }
}
