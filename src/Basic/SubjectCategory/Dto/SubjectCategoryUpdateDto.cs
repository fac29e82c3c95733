/*
 * Update input that carries only the name, sort order and description beside the Id, so parent,
 * path and depth are not part of what an update sends.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;

namespace WeOnlineApp.Basic.SubjectCategory.Dto
{
    [AutoMapTo(typeof(SubjectCategoryInfo))]
    public class SubjectCategoryUpdateDto : EntityDto<string>
    {
        /// <summary>
        /// 分类名
        /// </summary>
        [StringLength(50)]
        public string CategoryName { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public Int32 Sort { get; set; }
        /// <summary>
        /// 场景描述
        /// </summary>
        [StringLength(500)]
        public string Description { get; set; }
    }
}
