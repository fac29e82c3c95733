/*
 * Input for creating a category, mapped onto SubjectCategoryInfo. The service overwrites Id and
 * CategoryPath before saving, so values the caller sends for them are ignored. ParentNo picks the
 * parent, and the service does not compute Depth or Sort.
 */
using System;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.Basic.SubjectCategory.Dto
{
    [AutoMapTo(typeof(SubjectCategoryInfo))]
    public class SubjectCategoryCreateDto : IwbEntityDto
    {
        /// <summary>
        /// 父级编码
        /// </summary>
        [StringLength(128)]
        public string ParentNo { get; set; }
        /// <summary>
        /// 分类名
        /// </summary>
        [StringLength(50)]
        public string CategoryName { get; set; }
        /// <summary>
        /// 分类路径
        /// </summary>
        [StringLength(500)]
        public string CategoryPath { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public Int32 Sort { get; set; }
        /// <summary>
        /// 层级深度
        /// </summary>
        public Int32 Depth { get; set; }

        /// <summary>
        /// 场景描述
        /// </summary>
        [StringLength(500)]
        public string Description { get; set; }
    }
}
