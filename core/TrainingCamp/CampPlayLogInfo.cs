/*
 * Stores one log entry of a play, tied to its camp, play and round and to the user and role that
 * produced it. As an AuditedEntity<int> it gets an int Id and creation and modification audit
 * columns, which ABP fills on save.
 */
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>A command, record or chat line of a play (LogType: CampPlayLogType, LogState: LogStateType).</summary>
    public class CampPlayLogInfo : AuditedEntity<int>
    {
        public string CampNo { get; set; }

        public string PlayNo { get; set; }

        public int RoundIndex { get; set; }

        /// <summary>
        /// Stored as a plain int. The numbers in CampPlayLogType and LogStateType therefore have to
        /// keep their values once rows exist.
        /// </summary>
        public int LogType { get; set; }

        public string LogCommand { get; set; }

        public string LogMessage { get; set; }

        public int LogState { get; set; }

        public decimal LogScore { get; set; }

        public string ScenePath { get; set; }

        public string RoleName { get; set; }

        public long UserId { get; set; }

        public string UserName { get; set; }
    }
}
