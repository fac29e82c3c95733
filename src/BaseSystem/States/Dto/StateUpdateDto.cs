/*
 * Input shape for updating a SysState row. It has the same fields and limits as the create DTO,
 * but derives from ABP's EntityDto<int>, so its Id is a plain int rather than nullable.
 */
using System.ComponentModel.DataAnnotations;
using WeOnlineApp.BaseInfo;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

using IwbZero.AppServiceBase; 

namespace WeOnlineApp.BaseSystem.States.Dto
{
    /// <summary>
    /// The required TableName, ColumnName and CodeValue are joined with dots into the cache key
    /// that StatesAppService.Update removes after saving, e.g. "Order.Status.1".
    /// </summary>
    [AutoMapTo(typeof(SysState))]
    public class StateUpdateDto:EntityDto<int>
    {
        /// <summary>
        /// 编号
        /// </summary>
        [StringLength(32)]
        public string StateNo { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [StringLength(50)]
        public string StateName { get; set; }


        

        /// <summary>
        /// 表名
        /// </summary>
        [Required]
        [StringLength(50)]
        public string TableName { get; set; }

        /// <summary>
        /// 列名
        /// </summary>
        [Required]
        [StringLength(50)]
        public string ColumnName { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        [Required]
        [StringLength(100)]
        public string CodeValue { get; set; }

        /// <summary>
        /// 编码名称
        /// </summary>
        [Required]
        [StringLength(100)]
        public string DisplayValue { get; set; }

    }
}
