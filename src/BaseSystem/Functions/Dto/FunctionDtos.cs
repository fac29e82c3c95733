using Abp.AutoMapper;
using WeOnlineApp.BaseInfo;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;


namespace WeOnlineApp.BaseSystem.Functions.Dto
{
    /// <summary>
    /// Maps onto SysFunction by property name and has no Id, so the key is never taken from input.
    /// The length attributes are checked during input validation; Url and Script carry no length
    /// limit.
    /// </summary>
    [AutoMapTo(typeof(SysFunction))]
    public class FunctionCreateDto
    {
        /// <summary>
        /// 节点编号
        /// </summary>
        [MaxLength(100)]
        public string FunctionNo { get; set; }

        /// <summary>
        /// 上级编号
        /// </summary>
        [MaxLength(100)]
        public string ParentNo { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        [MaxLength(100)]
        public string FunctionName { get; set; }

        /// <summary>
        /// 权限编码
        /// </summary>
        [MaxLength(500)]
        public string PermissionName { get; set; }

        /// <summary>
        /// 节点类型
        /// </summary>
        public int FunctionType { get; set; }

        /// <summary>
        /// 菜单路径
        /// </summary>
        [MaxLength(500)]
        public string FunctionPath { get; set; }

        /// <summary>
        /// 操作方法名
        /// </summary>
        [StringLength(50)]
        public string Action { get; set; }

        /// <summary>
        /// 控制器
        /// </summary>
        [StringLength(50)]
        public string Controller { get; set; }

        /// <summary>
        /// Web请求URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 菜单图标
        /// </summary>
        [StringLength(50)]
        public string Icon { get; set; }

        /// <summary>
        /// 菜单CSS样式
        /// </summary>
        [StringLength(100)]
        public string Class { get; set; }

        /// <summary>
        /// 脚本
        /// </summary>
        public string Script { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 深度
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// 需要授权
        /// </summary>
        public bool NeedAuth { get; set; }
    }

    /// <summary>
    /// Mirrors FunctionCreateDto plus the Id inherited from EntityDto&lt;int&gt;. Keep the fields
    /// and their length limits in step with the create DTO so both inputs accept the same values.
    /// </summary>
    [AutoMapTo(typeof(SysFunction))]
    public class FunctionUpdateDto : EntityDto<int>
    {
        /// <summary>
        /// 节点编号
        /// </summary>
        [MaxLength(100)]
        public string FunctionNo { get; set; }

        /// <summary>
        /// 上级编号
        /// </summary>
        [MaxLength(100)]
        public string ParentNo { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        [MaxLength(100)]
        public string FunctionName { get; set; }

        /// <summary>
        /// 权限编码
        /// </summary>
        [MaxLength(500)]
        public string PermissionName { get; set; }

        /// <summary>
        /// 节点类型
        /// </summary>
        public int FunctionType { get; set; }

        /// <summary>
        /// 菜单路径
        /// </summary>
        [MaxLength(500)]
        public string FunctionPath { get; set; }

        /// <summary>
        /// 操作方法名
        /// </summary>
        [StringLength(50)]
        public string Action { get; set; }

        /// <summary>
        /// 控制器
        /// </summary>
        [StringLength(50)]
        public string Controller { get; set; }

        /// <summary>
        /// Web请求URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 菜单图标
        /// </summary>
        [StringLength(50)]
        public string Icon { get; set; }

        /// <summary>
        /// 菜单CSS样式
        /// </summary>
        [StringLength(100)]
        public string Class { get; set; }

        /// <summary>
        /// 脚本
        /// </summary>
        public string Script { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 深度
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// 需要授权
        /// </summary>
        public bool NeedAuth { get; set; }

    }

    /// <summary>
    /// Inherits Id from Entity&lt;int&gt;, so this input holds two keys: Id and PrevId.
    /// </summary>
    public class MoveUpFunctionDto : Entity<int>
    {
        /// <summary>
        /// Required never fails on a non-nullable int, so a missing PrevId arrives as 0 instead of
        /// being rejected.
        /// </summary>
        [Required]
        public int PrevId { get; set; }
    }

    /// <summary>
    /// Inherits Id from Entity&lt;int&gt;, so this input holds two keys: Id and NextId.
    /// </summary>
    public class MoveDownFunctionDto : Entity<int>
    {
        /// <summary>
        /// As with PrevId, a missing NextId binds as 0 and passes validation.
        /// </summary>
        [Required]
        public int NextId { get; set; }
    }
}
