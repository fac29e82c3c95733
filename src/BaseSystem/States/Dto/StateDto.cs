using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.BaseInfo; 

namespace WeOnlineApp.BaseSystem.States.Dto
{
    /// <summary>
    /// Maps both ways with SysState. It is the read model for queries and the mapped result of
    /// create. It has no validation attributes.
    /// </summary>
    [AutoMapTo(typeof(SysState))]
    [AutoMapFrom(typeof(SysState))]
    public class StateDto : EntityDto<int>
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string StateNo { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string StateName { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 列名
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public string CodeValue { get; set; }

        /// <summary>
        /// 编码名称
        /// </summary>
        public string DisplayValue { get; set; }
    }
}
