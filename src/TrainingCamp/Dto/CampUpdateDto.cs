/*
 * Holds the input for editing an existing camp. It is validated by data annotations and mapped
 * onto CampInfo. It repeats CampCreateDto's fields and limits but takes a string Id from
 * EntityDto<string> and has no CampState member, so mapping it gives CampInfo no state value.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;
using System;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.TrainingCamp.Dto
{
    [AutoMapTo(typeof(CampInfo))]
    public class CampUpdateDto : EntityDto<string>
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only names, and StringLength caps them at 50
        /// characters, the same as on create.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [Required]
        [StringLength(20)]
        public string PackageNo { get; set; }

        [StringLength(50)]
        public string PackageName { get; set; }

        [Required]
        [StringLength(100)]
        public string Organizer { get; set; }

        [StringLength(50)]
        public string ContactInfo { get; set; }
        

        [StringLength(500)]
        public string Purposes { get; set; }

        [StringLength(500)]
        public string AssessRoleNames { get; set; }

        public decimal RoundScore { get; set; }

        [StringLength(1000)]
        public string Variable { get; set; }


        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal MaxTrainingMinute { get; set; }

        [StringLength(500)]
        public string Description { get; set; }

        [StringLength(500)]
        public string EvalBehaviorTags { get; set; }

        /// <summary>
        /// MaxLength(int.MaxValue) leaves StudyContent effectively unbounded.
        /// </summary>
        [MaxLength(int.MaxValue)]
        public string StudyContent { get; set; }

        [MaxLength(128)]
        public string SubjectType { get; set; }

        public int SubjectPoint { get; set; }
    }
}
