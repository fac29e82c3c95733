/*
 * Input shape for changing a setting: AutoMapper maps it onto SysSetting in that direction only,
 * and its annotations declare a required name and length limits that validation can check.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using IwbZero.Authorization.Base.SystemInfo;
using Abp.AutoMapper;

namespace WeOnlineApp.BaseSystem.Settings.Dto
{
    [AutoMapTo(typeof(SysSetting))]
    public class SettingUpdateDto : EntityDto<long>
    {
        [Required]
        [StringLength(256)]
        public virtual string Name { get; set; }

        /// <summary>
        /// int.MaxValue sets no practical cap on the value's length.
        /// </summary>
        [StringLength(int.MaxValue)]
        public virtual string Value { get; set; }

        [StringLength(50)]
        public virtual string DisplayName { get; set; }

        public virtual int? Type { get; set; }

        [StringLength(500)]
        public string Description { get; set; }

        [StringLength(500)]
        public string Remark { get; set; }
    }
}
