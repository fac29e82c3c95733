/*
 * Full CRUD service for SysState dictionary entries with class-level authorization and audit
 * logging. Create and Update additionally require one of four fixed session user names. Update
 * also evicts the cached entry for the changed table, column and code. Delete never reaches the
 * repository and only calls ThrowError.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Microsoft.AspNet.Identity;
using IwbZero.Auditing;
using WeOnlineApp.Authorization.Users;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.BaseSystem.States.Dto;
using IwbZero.AppServiceBase;

namespace WeOnlineApp.BaseSystem.States
{
    /// <summary>
    /// 字典应用层服务的接口实现方法
    /// </summary>
    [AbpAuthorize()]
    [AuditLog("系统字典", "字典")]
    public class StatesAppService : IwbAsyncCrudAppService<SysState, StateDto, int, IwbPagedRequestDto, StateCreateDto, StateUpdateDto>, IStatesAppService
    {
        /// <summary>
        /// Get and GetAll share the same Query permission.
        /// </summary>
        protected override string GetPermissionName { get; set; } = "Pages.SystemMg.StateMg.Query";
        protected override string GetAllPermissionName { get; set; } = "Pages.SystemMg.StateMg.Query";
        protected override string CreatePermissionName { get; set; } = "Pages.SystemMg.StateMg.Create";
        protected override string UpdatePermissionName { get; set; } = "Pages.SystemMg.StateMg.Update";
        protected override string DeletePermissionName { get; set; } = "Pages.SystemMg.StateMg.Delete";

        /// <summary>
        /// Unlike StateAppService, the cache manager is not passed to the base; it is assigned
        /// afterwards so Update can evict entries.
        /// </summary>
        public StatesAppService(
            ICacheManager cacheManager,
            IRepository<SysState, int> repository) : base(repository, "StateNo")
        {
            CacheManager = cacheManager;
        }

        #region "重载提示消息"

        /// <summary>
        /// 获取Key存在的提示消息格式化模板，默认为“编号{0}已经存在”
        /// </summary>
        protected override string KeyExistMessage { get => string.Format(L("KeyExistMessageFormatter"), L("state")); }

        /// <summary>
        /// 获取Key不存在的提示消息格式化模板，默认为“编号{0}不存在”
        /// </summary>
        protected override string KeyNotExistMessage { get => string.Format(L("KeyNotExistMessageFormatter"), L("state")); }
        #endregion

        #region "重载增删改操作"

        public override async Task Create(StateCreateDto input)
        {
            // A null UserName (no signed-in user) matches none of the four names and takes the
            // error path.
            if(AbpSession.UserName != "administrator" && AbpSession.UserName != "systemHost" && AbpSession.UserName != "admin" && AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionOperation", true);
            }
            // This is reached only for the four listed user names.
            await base.Create(input);
        }

        public override async Task Update(StateUpdateDto input)
        {
            if (AbpSession.UserName != "administrator" && AbpSession.UserName != "systemHost" && AbpSession.UserName != "admin" && AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionOperation", true);
            }
            // The row is saved before the cache entry is removed, so a later read repopulates the
            // cache with the updated values.
            await base.UpdateEntity(input);
            // The key is built from the new input values, e.g. TableName "Order", ColumnName
            // "Status" and CodeValue "1" give "Order.Status.1".
            await base.CacheManager.GetCache("IwbAdminSysState").RemoveAsync(input.TableName + "." + input.ColumnName + "." + input.CodeValue);
        }

        /// <summary>
        /// The input is never used; every call goes straight to ThrowError with CanNotDeleteRecord.
        /// </summary>
        public override async Task Delete(EntityDto<int> input)
        {
            ThrowError("CanNotDeleteRecord", true);
        }
        #endregion
    }
}
