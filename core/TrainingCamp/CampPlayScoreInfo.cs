using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>The score of one round of a play (written by the engine).</summary>
    public class CampPlayScoreInfo : AuditedEntity<int>
    {
        public string PlayNo { get; set; }

        public string CampNo { get; set; }

        public string GroupNo { get; set; }

        public int RoundIndex { get; set; }

        public decimal SystemScore { get; set; }

        public decimal CorrectionScore { get; set; }

        public decimal SpecialistScore { get; set; }

        public decimal AudienceScore { get; set; }

        public decimal ReferenceScore { get; set; }

        public decimal FinalTotalScore { get; set; }

        /// <summary>JSON list of the tag scores of the round.</summary>
        public string BehaviorTagScoreInfo { get; set; }
    }
}
