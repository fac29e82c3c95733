using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>A drill session of a camp, run by the engine (PlayState: PlayStateType).</summary>
    public class CampPlayInfo : AuditedEntity<string>
    {
        public string Name { get; set; }

        public string CampNo { get; set; }

        [ForeignKey("CampNo")]
        public virtual CampInfo CampInfo { get; set; }

        public string CampName { get; set; }

        /// <summary>PlayModel: 1 = single player, 2 = multi-player.</summary>
        public int PlayModel { get; set; }

        public bool IsPublic { get; set; }

        public string InvitationCode { get; set; }

        public string PlayRoleNames { get; set; }

        public int PlayState { get; set; }

        public int RoundIndex { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal TrainingMinute { get; set; }

        /// <summary>JSON of the running PackageDataNode, written by the engine.</summary>
        public string RunningInfo { get; set; }
    }
}
