using System;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.Question.Dto
{
    /// <summary>
    /// Maps only toward QuestionInfo, so it is used for writes and never filled from an entity.
    /// SubjectCategoryNo, Title and ContentInfo are required, and the string lengths are checked
    /// before mapping.
    /// </summary>
    [AutoMapTo(typeof(QuestionInfo))]
    public class QuestionCreateDto : IwbEntityDto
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
}
