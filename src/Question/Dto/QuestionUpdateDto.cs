/*
 * Update input for a question, mapped onto QuestionInfo. Category, title and content are required
 * and length-limited, while camp and the AI answer time may be left empty. QuestionState is a
 * plain int, so an omitted value arrives as 0, which the field's comment lists as the read state.
 * SelectAnswerDto pairs an Id with the number of an answer to pick.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;

namespace WeOnlineApp.Question.Dto
{
    [AutoMapTo(typeof(QuestionInfo))]
    public class QuestionUpdateDto : EntityDto<string>
    {
        /// <summary>
        /// 场景类别编码
        /// </summary>
        [Required]
        [StringLength(128)]
        public string SubjectCategoryNo { get; set; }
        /// <summary>
        /// 关联营地
        /// </summary>
        [StringLength(128)]
        public string CampNo { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        [Required]
        [StringLength(500)]
        public string Title { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        [Required]
        [StringLength(1000)]
        public string ContentInfo { get; set; }
        /// <summary>
        /// 提问默认状态（-250 未阅读, 0 已阅读 50 已回复）
        /// </summary>
        public Int32 QuestionState { get; set; }
        /// <summary>
        /// AI支持答复的时间
        /// </summary>
        public DateTime? AnswerDateTime { get; set; }
    }

    public class SelectAnswerDto : EntityDto<string>
    {
        public string AnswerNo { get; set; }
    }
}
