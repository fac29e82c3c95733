using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>A user in a play (PlayerType: PlayUserType, PlayerState: PlayUserStateType).</summary>
    public class CampPlayUserInfo : AuditedEntity<int>
    {
        public string CampNo { get; set; }

        public string PlayNo { get; set; }

        public long PlayUserId { get; set; }

        public string UserName { get; set; }

        public int PlayerType { get; set; }

        public int PlayerState { get; set; }

        /// <summary>The role chosen in the play.</summary>
        public string Role { get; set; }
    }
}
