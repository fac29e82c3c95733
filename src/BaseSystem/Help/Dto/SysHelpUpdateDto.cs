/*
 * Update input for SysHelp, mapped only onto the entity. ABP validation rejects a missing
 * HelpTitle or any field longer than its limit before Update runs.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.BaseInfo;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Help.Dto
{
    [AutoMapTo(typeof(SysHelp))]
    public class SysHelpUpdateDto : EntityDto
    {
        [StringLength(40)]
        public string Classification { get; set; }

        [Required]
        [StringLength(50)]
        public string HelpTitle { get; set; }

        [StringLength(50)]
        public string HelpKeyWords { get; set; }

        /// <summary>
        /// int.MaxValue sets no practical limit on the content length.
        /// </summary>
        [StringLength(int.MaxValue)]
        public string HelpContent { get; set; }

        [StringLength(100)]
        public string FunctionNo { get; set; }

        [StringLength(500)]
        public string PermissionName { get; set; }

        public int Sequence { get; set; }
    }
}
