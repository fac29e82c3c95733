/*
 * Holds the input for creating a camp. The AutoMapTo attribute lets it be mapped onto CampInfo,
 * and the data annotations check required fields and length limits for any caller that validates
 * it.
 */
using Abp.AutoMapper;
using IwbZero.AppServiceBase;
using System;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.TrainingCamp.Dto
{
    [AutoMapTo(typeof(CampInfo))]
    public class CampCreateDto : IwbEntityDto
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only values by default, and StringLength
        /// caps the name at 50 characters.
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

        /// <summary>
        /// Nullable, so a create request may leave the state unset; CampDto carries it as a plain
        /// int.
        /// </summary>
        public int? CampState { get; set; }
        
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
        /// MaxLength(int.MaxValue) sets no practical limit, so StudyContent can hold text of any
        /// length.
        /// </summary>
        [MaxLength(int.MaxValue)]
        public string StudyContent { get; set; }

        [MaxLength(128)]
        public string SubjectType { get; set; }
        
        public int SubjectPoint { get; set; }
    }
}
