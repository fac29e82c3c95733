/*
 * Shape for help entries in both directions: results are mapped from SysHelp and updates can be
 * mapped back onto it. Unlike the create DTO, it carries the int Id from EntityDto and sets no
 * length limits.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.BaseInfo;
using IwbZero.AppServiceBase;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Help.Dto
{
    [AutoMapTo(typeof(SysHelp))]
    [AutoMapFrom(typeof(SysHelp))]
    public class SysHelpDto : EntityDto
    {
        public string Classification { get; set; }

        [Required]
        public string HelpTitle { get; set; }

        public string HelpKeyWords { get; set; }

        public string HelpContent { get; set; }

        public string FunctionNo { get; set; }

        public string PermissionName { get; set; }

        public int Sequence { get; set; }
    }
}
