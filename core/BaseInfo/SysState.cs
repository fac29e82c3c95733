using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.BaseInfo
{
    /// <summary>A dictionary entry: one code value of a table's column and its display text.</summary>
    public class SysState : AuditedEntity<int>
    {
        public string StateNo { get; set; }

        public string StateName { get; set; }

        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public string CodeValue { get; set; }

        public string DisplayValue { get; set; }
    }
}
