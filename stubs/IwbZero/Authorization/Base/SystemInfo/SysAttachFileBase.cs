// Stands in for the IwbZero framework: the columns of an attachment row (a stored file).
using Abp.Domain.Entities.Auditing;

namespace IwbZero.Authorization.Base.SystemInfo
{
    public abstract class SysAttachFileBase : AuditedEntity<int>
    {
        public string AttachNo { get; set; }

        /// <summary>Table, column and key of the record the file belongs to.</summary>
        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public string SourceKey { get; set; }

        public string FileTitle { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string FileExt { get; set; }

        public string FileType { get; set; }
    }
}
