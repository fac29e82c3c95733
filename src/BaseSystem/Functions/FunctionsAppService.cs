/*
 * Application service for the function menu. The generic base supplies create, read, update and
 * delete over SysFunction, and this class adds reordering and cache clearing. MoveUp and MoveDown
 * both go through SwapSort, which loads the two rows and exchanges their Sort values. AbpAuthorize
 * makes every method require a signed-in user.
 */
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.BaseSystem.Functions.Dto;

namespace WeOnlineApp.BaseSystem.Functions
{
    /// <summary>
    /// 功能管理
    /// </summary>
    [AbpAuthorize]
    [AuditLog("系统功能", "功能")]
    public class FunctionsAppService : IwbAsyncCrudAppService<SysFunction, FunctionDto, int, IwbPagedRequestDto, FunctionCreateDto, FunctionUpdateDto>, IFunctionsAppService
    {
        public FunctionsAppService(ICacheManager cacheManager, IRepository<SysFunction, int> repository) : base(repository, "FunctionNo")
        {
            // Sets the base class's CacheManager property from the injected instance, which
            // Refresh then uses.
            CacheManager = cacheManager;
        }

        /// <summary>
        /// 上移：与上一节点交换排序
        /// </summary>
        public async Task MoveUp(MoveUpFunctionDto input)
        {
            // SwapSort exchanges with whatever row PrevId names, so the caller has to send the id
            // of the actual neighbor.
            await SwapSort(input.Id, input.PrevId);
        }

        /// <summary>
        /// 下移：与下一节点交换排序
        /// </summary>
        public async Task MoveDown(MoveDownFunctionDto input)
        {
            await SwapSort(input.Id, input.NextId);
        }

        /// <summary>
        /// 刷新缓存
        /// </summary>
        public async Task Refresh()
        {
            // Empties the whole FunctionCache, not only a single entry.
            await CacheManager.GetCache(CacheName.FunctionCache).ClearAsync();
        }

        /// <summary>
        /// Example: rows with Sort 3 and Sort 5 end with 5 and 3. Equal Sort values stay equal, and
        /// the same id twice changes nothing. A missing id makes GetAsync throw
        /// EntityNotFoundException before any update. Both updates run in the method's unit of work
        /// and are saved together.
        /// </summary>
        private async Task SwapSort(int id, int otherId)
        {
            var entity = await Repository.GetAsync(id);
            var other = await Repository.GetAsync(otherId);
            var sort = entity.Sort;
            entity.Sort = other.Sort;
            other.Sort = sort;
            await Repository.UpdateAsync(entity);
            await Repository.UpdateAsync(other);
        }
    }
}
