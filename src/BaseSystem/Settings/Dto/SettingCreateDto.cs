using Abp.AutoMapper;
using IwbZero.Authorization.Base.SystemInfo;
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Settings.Dto
{
    /// <summary>
    /// 创建配置DTO
    /// </summary>
    [AutoMapTo(typeof(SysSetting))]
    public class SettingCreateDto
    {
        /// <summary>
        /// 名称
        /// </summary>
        [Required]
        [StringLength(256)]
        public virtual string Name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        [StringLength(int.MaxValue)]
        public virtual string Value { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        [StringLength(50)]
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public virtual int? Type { get; set; }
        
        /// <summary>
        /// 描述
        /// </summary>
        [StringLength(500)]
        public string Description { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [StringLength(500)]
        public string Remark { get; set; }

    }
}
