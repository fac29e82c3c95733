/*
 * Carries what a caller sends to create a help entry, and AutoMapper maps it onto SysHelp. The
 * length attributes bound each string before it reaches the entity.
 */
using Abp.AutoMapper;
using WeOnlineApp.BaseInfo;
using IwbZero.AppServiceBase;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Help.Dto
{
    [AutoMapTo(typeof(SysHelp))]
    public class SysHelpCreateDto 
    {
        [StringLength(40)]
        public string Classification { get; set; }

        /// <summary>
        /// HelpTitle is the only required field here, so any other string may arrive as null.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string HelpTitle { get; set; }

        [StringLength(50)]
        public string HelpKeyWords { get; set; }

        [StringLength(int.MaxValue)]
        public string HelpContent { get; set; }

        [StringLength(100)]
        public string FunctionNo { get; set; }

        [StringLength(500)]
        public string PermissionName { get; set; }

        /// <summary>
        /// Sequence is 0 when the caller leaves it out, and HelpsAppService lists entries in
        /// ascending order of this value.
        /// </summary>
        public int Sequence { get; set; }
    }
}
