/*
 * Generic service base that holds one repository and adds a guarded insert. CreateEntity looks up
 * the incoming Id through GetEntityById, which builds a primary-key predicate with LambdaHelper.
 * Only when no row is found does it map the DTO to the entity, insert it, save the unit of work
 * and map the saved entity to the output type.
 */
using System.Threading.Tasks;
using WeOnlineApp.Configuration;
using WeOnlineApp.EntityFramework;
using WeOnlineApp.Authorization.Roles;
using WeOnlineApp.MultiTenancy;
using Microsoft.AspNet.Identity;
using System.Collections.Generic;
using Abp.Domain.Entities;
using IwbZero.AppServiceBase;
using IwbZero.ToolCommon.Lambda;
using System;
using Abp.Runtime.Caching;
using Abp.Domain.Repositories;
using Abp.Auditing;

namespace WeOnlineApp.BaseSystem.States
{
    public class IwbAppServiceBase<TEntity, TPrimaryKey> : WeOnlineApp.IwbAppServiceBase
        where TEntity : class, IEntity<TPrimaryKey>
        where TPrimaryKey : struct
    {
        public IwbAppServiceBase(IRepository<TEntity, TPrimaryKey> repository, ICacheManager cacheManager = null) : base(cacheManager)
        {
            Repository = repository;

        }
        protected IRepository<TEntity, TPrimaryKey> Repository { get; }

        #region "新增"

        protected async Task<TOut> CreateEntity<TOut, TIn>(TIn input)
            where TIn : IIwbEntityDto<TPrimaryKey>
        {
            // A null Id becomes default(TPrimaryKey), so for int keys a DTO without an Id is
            // checked against key 0.
            var existing = await GetEntityById(input.Id.GetValueOrDefault()); //有主键

            if (existing != default)
            {
                // When the key is already taken, this reports KeyExist and returns default without
                // inserting.
                CheckErrors(L("KeyExist"));
                return default;
            }

            var item = ObjectMapper.Map<TEntity>(input);

            await Repository.InsertAsync(item);
            // Saving before mapping back means the returned DTO is built from the entity after the
            // insert is flushed.
            await CurrentUnitOfWork.SaveChangesAsync();
            return ObjectMapper.Map<TOut>(item);
        }

        #endregion


        /// <summary>
        /// 根据主键获取对应实体的方法
        /// </summary>
        /// <param name="id">主键值</param>
        /// <returns>根据主键查询的实体对象</returns>
        [DisableAuditing]
        public virtual async Task<TEntity> GetEntityById(TPrimaryKey id)
        {
            var predicate = LambdaHelper.CreatePrimaryKeyExp<TEntity, TPrimaryKey>(id);
            if (predicate == null)
            {
                // This branch runs when no key predicate could be built; the id is formatted into
                // the NoEntity message.
                CheckErrors(string.Format(L("NoEntity"), id)); 
            }

            // Returns null when no row matches, which CreateEntity treats as a free key.
            return await Repository.FirstOrDefaultAsync(predicate);
        }

    }
}
