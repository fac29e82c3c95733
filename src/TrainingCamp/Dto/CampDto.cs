/*
 * Read-and-write view of a camp. AutoMapFrom fills it from CampInfo and AutoMapTo copies it back,
 * keyed by the string Id from EntityDto<string>. Unlike the create and update inputs, it carries
 * no validation attributes.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using IwbZero.AppServiceBase;
using System;

namespace WeOnlineApp.TrainingCamp.Dto
{
    [AutoMapTo(typeof(CampInfo))]
    [AutoMapFrom(typeof(CampInfo))]
    public class CampDto : EntityDto<string>
    {
        public string Name { get; set; }

        public string PackageNo { get; set; }

        public string PackageName { get; set; }

        public string Organizer { get; set; }

        public string ContactInfo { get; set; }

        /// <summary>
        /// Non-nullable here, unlike the int? on CampCreateDto, so this view always holds a state
        /// number.
        /// </summary>
        public int CampState { get; set; }

        public string Purposes { get; set; }

        public string AssessRoleNames { get; set; }

        public decimal RoundScore { get; set; }

        public string Variable { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal MaxTrainingMinute { get; set; }

        public string Description { get; set; }

        public string EvalBehaviorTags { get; set; }

        public string SubjectType { get; set; }

        public int SubjectPoint { get; set; }

        public string StudyContent { get; set; }
        
    }
}
