using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace WeOnlineApp.Question.Dto
{
    /// <summary>
    /// Mapped both ways with QuestionInfo. Camp holds the entity type itself rather than a DTO, so
    /// serializing a question also serializes whatever CampInfo exposes.
    /// </summary>
    [AutoMapTo(typeof(QuestionInfo))]
    [AutoMapFrom(typeof(QuestionInfo))]
    public class QuestionDto : EntityDto<string>
    {
        /// <summary>
        /// 场景类型编码
        /// </summary>
        public string SubjectCategoryNo { get; set; }
        /// <summary>
        /// 场景类型名
        /// </summary>
        public string SubjectCategoryName { get; set; }
        /// <summary>
        /// 营地
        /// </summary>
        public WeOnlineApp.TrainingCamp.CampInfo Camp { get; set; }
        /// <summary>
        /// 营地
        /// </summary>
        public string CampName { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string ContentInfo { get; set; }
        /// <summary>
        /// 是否收藏
        /// </summary>
        public bool IsFavorite { get; set; }
        /// <summary>
        /// 提问默认状态（-250 未阅读, 0 已阅读 50 已回复）
        /// </summary>
        public Int32? QuestionState { get; set; }
        /// <summary>
        /// AI支持答复的时间
        /// </summary>
        public DateTime? AnswerDateTime { get; set; }
        /// <summary>
        /// 回答列表
        /// </summary>
        public List<AnswerDto> Answers { get; set; }

        /// <summary>
        /// Nullable, so a question may have no recorded creator.
        /// </summary>
        public Int64? CreatorUserId { get; set; }
    }
}
