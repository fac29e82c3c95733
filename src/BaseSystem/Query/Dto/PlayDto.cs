/*
 * Flat read shape keyed by a string Id that combines a name, camp and package names, and a public
 * flag. It also holds training limits and an end date that may be null.
 */
using Abp.Application.Services.Dto;
using System;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.BaseSystem.Query.Dto
{
    public class PlayDto: EntityDto<string>
    {
        public string Name { get; set; }

        public string CampName { get; set; }

        public bool IsPublic { get; set; }

        public string PackageName { get; set; }
        /// <summary>
        /// Decimal rather than int, so fractional minutes can be stored.
        /// </summary>
        public decimal MaxTrainingMinute { get; set; }
        public int SubjectPoint { get; set; }

        public DateTime? EndDate { get; set; }

       
    }
}
