/*
 * Output DTO filled from Role with an int Id. IsStatic appears in neither RoleCreateDto nor
 * RoleUpdateDto, so clients can read it but cannot set it through those inputs.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.Authorization.Roles;

namespace WeOnlineApp.BaseSystem.Roles.Dto
{
    [AutoMapFrom(typeof(Role))]
    public class RoleDto : EntityDto
    {
        [Required]
        [StringLength(32)]
        public string Name { get; set; }

        [Required]
        [StringLength(64)]
        public string DisplayName { get; set; }

        /// <summary>
        /// 角色类型
        /// </summary>
        public int RoleType { get; set; }

        /// <summary>
        /// 账户类型
        /// </summary>
        public int? AccountType { get; set; }

        public bool IsStatic { get; set; }
    }
}
