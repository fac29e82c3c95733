using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.Question
{
    public class QuestionAnswerInfo : AuditedEntity<string>
    {
        public string QuestionNo { get; set; }

        /// <summary>The answer this one replies to (null for a direct answer to the question).</summary>
        public string AnswerNo { get; set; }

        /// <summary>1 = given, 2 = selected.</summary>
        public int? AnswerState { get; set; }

        public string ContentInfo { get; set; }
    }
}
