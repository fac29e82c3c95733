using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;

namespace WeOnlineApp.Question.Dto
{
    /// <summary>
    /// Mapped both ways with QuestionAnswerInfo, so renaming a property here breaks the match with
    /// the entity unless the mapping is configured by hand. AnswerState is nullable, unlike the
    /// question's state, so a mapped-back answer may carry no state.
    /// </summary>
    [AutoMapTo(typeof(QuestionAnswerInfo))]
    [AutoMapFrom(typeof(QuestionAnswerInfo))]
    public class AnswerDto : IwbEntityDto
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string AnswerNo { get; set; }
        /// <summary>
        /// 提问编码
        /// </summary>
        public string QuestionNo { get; set; }
        /// <summary>
        /// 回答默认状态（-250 未阅读, 0 已阅读 50 已回复）
        /// </summary>
        public Int32? AnswerState { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string ContentInfo { get; set; }
        /// <summary>
        /// 回答次数
        /// </summary>
        public int ChildrenCount { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户真实姓名
        /// </summary>
        public string RealName { get; set; }
        /// <summary>
        /// 头像图片存储地址
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// Paging input for child answers. Skip and Take are nullable, so a caller may leave either
    /// unset.
    /// </summary>
    public class QueryChildAnswerDto
    {
        public string AnswerNo { get; set; }
        /// <summary>
        /// 提问编码
        /// </summary>
        public string QuestionNo { get; set; }
        /// <summary>
        /// 跳过几条
        /// </summary>
        public int? Skip { get; set; }
        /// <summary>
        /// 取几条数据
        /// </summary>
        public int? Take { get; set; }
    }

    /// <summary>
    /// The Id is a string key, matching the other question DTOs.
    /// </summary>
    public class FavoriteDto : EntityDto<string>
    {
        /// <summary>
        /// 是否收藏
        /// </summary>
        public bool IsFavorite { get; set; }
    }
}
