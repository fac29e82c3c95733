using System.Collections.Generic;
using WeEngine.ModelInfo;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.BaseSystem.Query.Dto
{
    /// <summary>
    /// A package scene (copied from its SceneModel through JSON) with the play's run state,
    /// guides and attachments.
    /// </summary>
    public class SceneDto : SceneModel
    {
        /// <summary>
        /// 情景已结束
        /// </summary>
        public bool HasEnd { get; set; }

        public List<GuideModel> GuideInfos { get; set; }

        public List<SysAttachFile> Attaches { get; set; }
    }
}
