using System.Collections.Generic;

namespace WeOnlineApp.TrainingCamp.Dto
{
    /// <summary>
    /// 情景附件配置：AttachNos holds the attachment numbers separated by commas.
    /// </summary>
    public class CampSceneAttachDto
    {
        public string CampNo { get; set; }

        public string CampName { get; set; }

        public string SceneNo { get; set; }

        public string SceneName { get; set; }

        public string AttachNos { get; set; }

        public List<CampAttachDto> AttachInfos { get; set; }
    }
}
