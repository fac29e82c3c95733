/*
 * Generic base classes for CRUD application services, set up like an arity chain: each shorter
 * parameter list inherits the next longer one and fills in a default type, ending at the
 * eight-parameter class that inherits IwbZeroAsyncCrudAppService. In that chain the key defaults
 * to int, the list input to IIwbPagedRequest, create and update input to the DTO (or update to the
 * create input), and get and delete input to EntityDto of the key. The full class sets null-object
 * managers and adds data permission checks that resolve an operation code from the calling wrapper
 * and ask UserManager whether the session user may act on a given key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.UI;
using IwbZero.AppServiceBase;
using Microsoft.AspNet.Identity;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.CommonManager.AppGuids;
using WeOnlineApp.CommonManager.AttachFiles;
using WeOnlineApp.CommonManager.Notifications;
using WeOnlineApp.CommonManager.States;

namespace WeOnlineApp
{
    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    /// <typeparam name="TPrimaryKey">实体主键的类型</typeparam>
    /// <typeparam name="TGetAllInput">查询所有记录时的输入项类型</typeparam>
    /// <typeparam name="TCreateInput">新增记录时CreateAsync输入项的类型</typeparam>
    /// <typeparam name="TUpdateInput">修改记录时UpdateAsync输入项的类型</typeparam>
    /// <typeparam name="TDeleteInput">删除记录时DeleteAsync输入项的类型</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput, TDeleteInput> : IwbZeroAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput, TDeleteInput>
      where TEntity : class, IEntity<TPrimaryKey>
      where TEntityDto : IEntityDto<TPrimaryKey>
      where TUpdateInput : IEntityDto<TPrimaryKey>
      where TGetInput : IEntityDto<TPrimaryKey>
      where TDeleteInput : IEntityDto<TPrimaryKey>
    {
        /// <summary>
        /// Only this constructor passes keyFiledName on to IwbZeroAsyncCrudAppService; the
        /// shorter-arity constructors below call it with the repository alone.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository, keyFiledName)
        {
            // Null-object defaults keep calls on these managers from failing on null when nothing
            // assigns real managers.
            AppGuidManager = NullAppGuidManager.Instance;
            AttachFileManager = NullAttachFileManager.Instance;
            StatesManager = NullStatesManager.Instance;
            NoticeManager = NullNotificationManager.Instance;
        }

        public IStatesManager StatesManager { get; set; }
        public IAttachFileManager AttachFileManager { get; set; }
        public IAppGuidManager AppGuidManager { get; set; }
        /// <summary>
        /// Unlike the other managers this one gets no default, so it must be assigned before
        /// CheckDataPermission runs for any user other than admin or system.
        /// </summary>
        public UserManager UserManager { get; set; }
        public INotificationManager NoticeManager { get; set; }

        /// <summary>
        /// 检查数据权限，不符合权限时抛出异常
        /// 不满足会自动抛出通知异常，不需要手工在调用端抛出异常
        /// </summary>
        /// <param name="permissionName">permission名称</param>
        /// <param name="key">关键分类（如分类ID）</param>
        /// <param name="operType">操作类型</param>
        /// <returns></returns>
        protected virtual async Task CheckDataPermission(string permissionName, string key, int operType)
        {
            // A null or empty permission name stops the check before the session is read; the
            // return keeps the method from going on if ThrowError comes back without throwing.
            if (string.IsNullOrEmpty(permissionName))
            {
                ThrowError("DataPermissionNameIsNull", true);
                return;
            }

            long? userId = AbpSession.UserId;
            // A missing id and an id of 0 are both reported as a timed-out session.
            if (userId == null || userId == 0)
            {
                ThrowError("UserSessionTimeout", true);
                return;
            }

            // Exact, case-sensitive name match: sessions named admin or system skip the per-data
            // check entirely, so their calls pass whatever the key or operation.
            if (AbpSession.UserName != "admin" && AbpSession.UserName != "system")
            {
                // userId is known here to be neither null nor 0, so the default of 0 is never
                // used; the check gets user, key, operation code and permission name.
                if (!await UserManager.IsGrantedAsync(userId.GetValueOrDefault(0), key, operType, permissionName, false))
                {
                    // A refused check throws an authorization exception with a localized message,
                    // so callers need no return value to test.
                    throw new AbpAuthorizationException(L("NoPermissionOperation"));
                }
            }
        }


        /// <summary>
        /// 检查数据查询权限
        /// 不满足会自动抛出通知异常，不需要手工在调用端抛出异常
        /// </summary>
        /// <param name="permissionName">permission名称</param>
        /// <param name="key">关键分类（如分类ID）</param>
        /// <returns></returns>
        protected virtual async Task CheckDataQueryPermission(string permissionName, string key)
        {
            // Wrapper that fixes the operation code at 5 for queries.
            await CheckDataPermission(permissionName, key, 5);
        }


        /// <summary>
        /// 检查数据修改权限
        /// 不满足会自动抛出通知异常，不需要手工在调用端抛出异常
        /// </summary>
        /// <param name="permissionName">permission名称</param>
        /// <param name="key">关键分类（如分类ID）</param>
        /// <returns></returns>
        protected virtual async Task CheckDataUpdatePermission(string permissionName, string key)
        {
            // Wrapper that fixes the operation code at 3 for updates.
            await CheckDataPermission(permissionName, key, 3);
        }


        /// <summary>
        /// 数据数据删除权限
        /// 不满足会自动抛出通知异常，不需要手工在调用端抛出异常
        /// </summary>
        /// <param name="permissionName">permission名称</param>
        /// <param name="key">关键分类（如分类ID）</param>
        /// <returns></returns>
        protected virtual async Task CheckDataDeletePermission(string permissionName, string key)
        {
            // Wrapper that fixes the operation code at 4 for deletes.
            await CheckDataPermission(permissionName, key, 4);
        }
    }


    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto> : IwbAsyncCrudAppService<TEntity, TEntityDto, int>
        where TEntity : class, IEntity<int>
        where TEntityDto : IEntityDto<int>
    {
        /// <summary>
        /// The key name is not passed up the chain; it is assigned after all base constructors
        /// finish. For new service(repo, "Code"), each base level runs first with a null key name,
        /// then each level's body sets KeyFiledName in turn, this one last, so the value ends as
        /// "Code" but base constructor code only ever sees null.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, int> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
        }
    }


    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    /// <typeparam name="TPrimaryKey">实体主键的类型</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey> : IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, IIwbPagedRequest>
      where TEntity : class, IEntity<TPrimaryKey>
      where TEntityDto : IEntityDto<TPrimaryKey>
    {
        /// <summary>
        /// Fixes the list input to IIwbPagedRequest; the key name is set after the base
        /// constructors, as in the int-key class.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
        }
    }

    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    /// <typeparam name="TPrimaryKey">实体主键的类型</typeparam>
    /// <typeparam name="TGetAllInput">查询所有记录时的输入项类型</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput> : IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TEntityDto, TEntityDto>
      where TEntity : class, IEntity<TPrimaryKey>
      where TEntityDto : IEntityDto<TPrimaryKey>
      where TGetAllInput : IIwbPagedRequest
    {
        /// <summary>
        /// Uses the DTO type for both create and update input; base constructors still see no key
        /// name until this body runs.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
        }
    }

    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    /// <typeparam name="TPrimaryKey">实体主键的类型</typeparam>
    /// <typeparam name="TGetAllInput">查询所有记录时的输入项类型</typeparam>
    /// <typeparam name="TCreateInput">新增记录时CreateAsync输入项的类型</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput> : IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TCreateInput>
        where TEntity : class, IEntity<TPrimaryKey>
        where TEntityDto : IEntityDto<TPrimaryKey>
        where TGetAllInput : IIwbPagedRequest
        where TCreateInput : IEntityDto<TPrimaryKey>
    {
        /// <summary>
        /// Reuses the create input type as the update input, so it must also implement IEntityDto
        /// of the key.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
        }
    }

    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    /// <typeparam name="TPrimaryKey">实体主键的类型</typeparam>
    /// <typeparam name="TGetAllInput">查询所有记录时的输入项类型</typeparam>
    /// <typeparam name="TCreateInput">新增记录时CreateAsync输入项的类型</typeparam>
    /// <typeparam name="TUpdateInput">修改记录时UpdateAsync输入项的类型</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput> : IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, EntityDto<TPrimaryKey>>
        where TEntity : class, IEntity<TPrimaryKey>
        where TEntityDto : IEntityDto<TPrimaryKey>
        where TGetAllInput : IIwbPagedRequest
        where TUpdateInput : IEntityDto<TPrimaryKey>
    {
        /// <summary>
        /// Defaults the get-one input to EntityDto of the key; the key name is assigned after base
        /// construction.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
        }
    }

    /// <summary>
    /// 系统应用服务基类（类似EFCoreRepositoryBase里主键类型群举的类）
    /// </summary>
    /// <typeparam name="TEntity">实体对象</typeparam>
    /// <typeparam name="TEntityDto">把实体转成DTO后的对象（确保其转换方法在Application层中AbpAutoMapperConfiguration里的Configuration.Modules.AbpAutoMapper().Configurators.Add中定义）</typeparam>
    /// <typeparam name="TPrimaryKey">实体主键的类型</typeparam>
    /// <typeparam name="TGetAllInput">查询所有记录时的输入项类型</typeparam>
    /// <typeparam name="TCreateInput">新增记录时CreateAsync输入项的类型</typeparam>
    /// <typeparam name="TUpdateInput">修改记录时UpdateAsync输入项的类型</typeparam>
    /// <typeparam name="TGetInput">获取单个对象GetAsync输入参数类型</typeparam>
    public abstract class IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput> : IwbAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput, EntityDto<TPrimaryKey>>
      where TEntity : class, IEntity<TPrimaryKey>
      where TEntityDto : IEntityDto<TPrimaryKey>
      where TGetAllInput : IIwbPagedRequest
      where TUpdateInput : IEntityDto<TPrimaryKey>
      where TGetInput : IEntityDto<TPrimaryKey>
    {
        /// <summary>
        /// Defaults the delete input to EntityDto of the key and reaches the full class, which
        /// passes a null key name to IwbZeroAsyncCrudAppService before this body sets the real one.
        /// </summary>
        protected IwbAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
        }
    }
}
