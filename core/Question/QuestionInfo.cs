/*
 * Declares a question entity with a string key. It links to a subject category and a camp through
 * string foreign keys. Its two collections load the answers and favorites whose QuestionNo holds
 * its id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities.Auditing;
using WeOnlineApp.Basic;
using WeOnlineApp.TrainingCamp;

namespace WeOnlineApp.Question
{
    public class QuestionInfo : AuditedEntity<string>
    {
        public string SubjectCategoryNo { get; set; }

        /// <summary>
        /// SubjectCategoryNo is the key column for this navigation, which targets
        /// SubjectCategoryInfo's string id.
        /// </summary>
        [ForeignKey("SubjectCategoryNo")]
        public virtual SubjectCategoryInfo SubjectCategory { get; set; }

        public string CampNo { get; set; }

        [ForeignKey("CampNo")]
        public virtual CampInfo Camp { get; set; }

        public string Title { get; set; }

        public string ContentInfo { get; set; }

        /// <summary>1 = asked, 2 = an answer was selected.</summary>
        public int? QuestionState { get; set; }

        /// <summary>The selected answer.</summary>
        public string AnswerNo { get; set; }

        public DateTime? AnswerDateTime { get; set; }

        /// <summary>
        /// On a collection, ForeignKey names the property on the dependent rows, so answers and
        /// favorites join through their own QuestionNo.
        /// </summary>
        [ForeignKey("QuestionNo")]
        public virtual ICollection<QuestionAnswerInfo> AnswerInfos { get; set; }

        [ForeignKey("QuestionNo")]
        public virtual ICollection<QuestionFavoriteInfo> Favorites { get; set; }
    }
}
