/*
 * Holds one round's scores for a camp and group and maps both ways with CampPlayScoreInfo. The
 * Ignore attribute keeps AutoMapper from filling IsSend when a DTO is mapped from an entity.
 */
using Abp.AutoMapper;
using AutoMapper.Configuration.Annotations;
using WeOnlineApp.TrainingCamp;

namespace WeOnlineApp.TrainingCampPlay.Dto
{
    /// <summary>
    /// With both attributes, a DTO can be read from a score entity and written back to one.
    /// </summary>
    [AutoMapFrom(typeof(CampPlayScoreInfo))]
    [AutoMapTo(typeof(CampPlayScoreInfo))]
    public class PlayScoreDto
    {
        /// <summary>
        /// Round, camp and group numbers together tell which score row this is.
        /// </summary>
        public int RoundIndex { get; set; }

        public string CampNo { get; set; }

        public string GroupNo { get; set; }

        /// <summary>
        /// 系统评分
        /// </summary>
        public decimal SystemScore { get; set; }

        /// <summary>
        /// 修正评分
        /// </summary>
        public decimal CorrectionScore { get; set; }

        /// <summary>
        /// 专家评分
        /// </summary>
        public decimal SpecialistScore { get; set; }

        /// <summary>
        /// 观众评分
        /// </summary>
        public decimal AudienceScore { get; set; }

        /// <summary>
        /// 参照评分
        /// </summary>
        public decimal ReferenceScore { get; set; }

        /// <summary>
        /// 最终评分
        /// </summary>
        public decimal FinalTotalScore { get; set; }

        /// <summary>
        /// 行为标签得分集
        /// </summary>
        public string BehaviorTagScoreInfo { get; set; }

        /// <summary>
        /// 是否已回传
        /// </summary>
        [Ignore]
        public bool IsSend { get; set; }
    }
}
