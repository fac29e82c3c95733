/*
 * Declares a row recording that one user marked one question, with creation audit.
 */
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.Question
{
    public class QuestionFavoriteInfo : CreationAuditedEntity<int>
    {
        public string QuestionNo { get; set; }

        public long UserId { get; set; }
    }
}
