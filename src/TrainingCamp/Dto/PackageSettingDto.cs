/*
 * Groups a package's assessment settings: the selected role numbers and names as strings, the full
 * role list, an automatic-assessment flag, the round score and the variable text.
 */
using Abp.Application.Services.Dto;
using System.Collections.Generic;
using WeEngine.CommonDto.WeInfo;

namespace WeOnlineApp.TrainingCamp.Dto
{
    public class PackageSettingDto 
    {
        public string AssessRoleNos { get; set; }

        public string AssessRoleNames { get; set; }

        public List<WeRoleDto> AllRoles { get; set; }

        public bool AssessAuto { get; set; }

        public decimal RoundScore { get; set; }

        public string Variable { get; set; }

    }
}
