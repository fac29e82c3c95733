/*
 * Carries a system setting record between SysSetting and its callers through AutoMapper in both
 * directions, keyed by the long Id inherited from EntityDto.
 */
using Abp.Application.Services.Dto;
using IwbZero.Authorization.Base.SystemInfo;
using Abp.AutoMapper;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Settings.Dto
{
    [AutoMapTo(typeof(SysSetting))]
    [AutoMapFrom(typeof(SysSetting))]
    public class SettingDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Nullable, so a setting may have no type value.
        /// </summary>
        public int? Type { get; set; }

        public string Description { get; set; }

        public string Remark { get; set; }
    }
}
