/*
 * Flat view of one camp attachment, listed in CampSceneAttachDto.AttachInfos. Every member is an
 * unvalidated string.
 */
namespace WeOnlineApp.TrainingCamp.Dto
{
    /// <summary>
    /// 培训营附件
    /// </summary>
    public class CampAttachDto
    {
        public string AttachNo { get; set; }

        public string CampNo { get; set; }

        public string FileTitle { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string FileExt { get; set; }

        public string FileType { get; set; }
    }
}
