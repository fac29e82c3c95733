/*
 * Attachment DTO that AutoMapper maps in both directions with SysAttachFile, pairing properties by
 * name. EntityDto adds the int Id. Any property without a namesake on the entity is left unmapped.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.BaseSystem.AttachFile.Dto
{
    /// <summary>
    /// 附件信息
    /// </summary>
    [AutoMap(typeof(SysAttachFile))]
    public class AttachFileDto : EntityDto
    {
        public string AttachNo { get; set; }

        public string TableName { get; set; }

        public string ColumnName { get; set; }

        /// <summary>
        /// 关联记录的键
        /// </summary>
        public string SourceKey { get; set; }

        public string FileTitle { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string FileExt { get; set; }

        public string FileType { get; set; }
    }
}
