namespace WeOnlineApp.BaseSystem.Settings.Dto
{
    /// <summary>
    /// ImageInfo holds base64 text; a full file name is ImageName plus ImageExt, since the
    /// extension keeps its leading dot.
    /// </summary>
    public class ImageDto
    {
        /// <summary>
        /// 图片数据 base64编码的字符串
        /// </summary>
        public string ImageInfo { get; set; }

        /// <summary>
        /// 图片名称 名称不包含格式后缀
        /// </summary>
        public string ImageName { get; set; }

        /// <summary>
        /// 图片格式 带.的
        /// </summary>
        public string ImageExt { get; set; }
    }
}
