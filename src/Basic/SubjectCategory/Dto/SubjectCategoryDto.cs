using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace WeOnlineApp.Basic.SubjectCategory.Dto
{
    /// <summary>
    /// CategoryPath is a comma-joined chain of Ids from the root down to this category.
    /// </summary>
    [AutoMapTo(typeof(SubjectCategoryInfo))]
    [AutoMapFrom(typeof(SubjectCategoryInfo))]
    public class SubjectCategoryDto : EntityDto<string>
    {
        /// <summary>
        /// 父级编码
        /// </summary>
        public string ParentNo { get; set; }
        /// <summary>
        /// 分类名
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// 分类路径
        /// </summary>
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
        public string Description { get; set; }
    }
}
