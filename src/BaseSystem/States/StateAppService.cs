/*
 * Minimal dictionary service that creates SysState rows only through the base CreateEntity, which
 * rejects an existing key, then maps, inserts and saves.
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
using IwbZero.ToolCommon.Lambda;
using Abp.Auditing;

namespace WeOnlineApp.BaseSystem.States
{
    /// <summary>
    /// 字典应用层服务的实现方法
    /// </summary>
    public class StateAppService: IwbAppServiceBase<SysState, int>
    {
        /// <summary>
        /// Both dependencies go to the base, which keeps the repository for CreateEntity.
        /// </summary>
        public StateAppService(
            ICacheManager cacheManager,
            IRepository<SysState, int> repository) : base(repository, cacheManager)
        {
        }

        public async Task Create(StateCreateDto input)
        {
            // The mapped StateDto result is discarded, so callers get no created data back.
            await CreateEntity<StateDto, StateCreateDto>(input);
        }
    }
}
