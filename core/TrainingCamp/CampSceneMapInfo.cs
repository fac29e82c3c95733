using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>The attachments (comma-separated AttachNos) configured for one scene of a camp.</summary>
    public class CampSceneMapInfo : AuditedEntity<int>
    {
        public string CampNo { get; set; }

        public string SceneNo { get; set; }

        public string SceneName { get; set; }

        public string AttachNos { get; set; }
    }
}
