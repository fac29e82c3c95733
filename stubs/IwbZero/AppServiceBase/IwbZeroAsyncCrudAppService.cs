// Stands in for the IwbZero framework: base of the CRUD application services, over ABP's CrudAppServiceBase.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Linq;
using Abp.Runtime.Caching;
using Abp.UI;
using IwbZero.Runtime.Session;
using IwbZero.ToolCommon.Lambda;
using Microsoft.AspNet.Identity;

namespace IwbZero.AppServiceBase
{
    public abstract class IwbZeroAsyncCrudAppService<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput, TDeleteInput>
        : CrudAppServiceBase<TEntity, TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput>,
          IIwbZeroAsyncCrudAppService<TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput, TDeleteInput>
        where TEntity : class, IEntity<TPrimaryKey>
        where TEntityDto : IEntityDto<TPrimaryKey>
        where TUpdateInput : IEntityDto<TPrimaryKey>
        where TGetInput : IEntityDto<TPrimaryKey>
        where TDeleteInput : IEntityDto<TPrimaryKey>
    {
        protected IwbZeroAsyncCrudAppService(IRepository<TEntity, TPrimaryKey> repository, string keyFiledName = null)
            : base(repository)
        {
            KeyFiledName = keyFiledName;
            LocalizationSourceName = IwbConsts.LocalizationSourceName;
        }

        public ICacheManager CacheManager { get; set; }

        public IAsyncQueryableExecuter AsyncQueryableExecuter { get; set; } = NullAsyncQueryableExecuter.Instance;

        /// <summary>The session with the signed-in user's details.</summary>
        protected new IIwbSession AbpSession => base.AbpSession as IIwbSession;

        /// <summary>Entity property holding the record number that <see cref="GetEntityByNo"/> looks up.</summary>
        protected string KeyFiledName { get; set; }

        /// <summary>Whether the database issues the key; when not, creating refuses a key that exists.</summary>
        protected virtual bool KeyIsAuto { get; set; } = true;

        protected virtual string KeyExistMessage => L("KeyExist");

        protected virtual string KeyNotExistMessage => L("KeyNotExist");

        protected string NotExistMessage => KeyNotExistMessage;

        public virtual async Task Create(TCreateInput input)
        {
            await CreateEntity(input);
        }

        /// <summary>Creates the record and returns its key as text.</summary>
        public virtual async Task<string> CreateRecord(TCreateInput input)
        {
            return (await CreateEntity(input)).Id?.ToString();
        }

        public virtual async Task Update(TUpdateInput input)
        {
            await UpdateEntity(input);
        }

        public virtual async Task Delete(TDeleteInput input)
        {
            await DeleteEntity(input);
        }

        public virtual async Task<PagedResultDto<TEntityDto>> GetAll(TGetAllInput input)
        {
            CheckGetAllPermission();
            var query = CreateFilteredQuery(input);
            query = ApplyFilter(query, input as IIwbPagedRequest);
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);
            var entities = await AsyncQueryableExecuter.ToListAsync(query);
            return new PagedResultDto<TEntityDto>(totalCount, entities.Select(MapToEntityDto).ToList());
        }

        public virtual async Task<TEntityDto> GetDto(TGetInput input)
        {
            CheckGetPermission();
            return MapToEntityDto(await GetEntity(input));
        }

        public virtual async Task<TEntityDto> GetDtoById(TPrimaryKey id)
        {
            CheckGetPermission();
            return MapToEntityDto(await GetEntityById(id));
        }

        public virtual async Task<TEntityDto> GetDtoByNo(string no)
        {
            CheckGetPermission();
            return MapToEntityDto(await GetEntityByNo(no));
        }

        public virtual Task<TEntity> GetEntity(TGetInput input) => GetEntityById(input.Id);

        public virtual Task<TEntity> GetEntityById(TPrimaryKey id) => Repository.FirstOrDefaultAsync(id);

        /// <summary>The entity whose <see cref="KeyFiledName"/> property equals <paramref name="no"/>.</summary>
        public virtual Task<TEntity> GetEntityByNo(string no)
        {
            if (string.IsNullOrEmpty(KeyFiledName))
                ThrowError("NoKeyFieldName");
            return Repository.FirstOrDefaultAsync(LambdaHelper.GetExp<TEntity>(new List<LambdaObject>
            {
                new LambdaObject { FieldName = KeyFiledName, FieldValue = no }
            }));
        }

        /// <summary>Every record as an option: value and text are the key.</summary>
        public virtual async Task<List<SelectListItem>> GetSelectList()
        {
            var list = new List<SelectListItem> { new SelectListItem { Text = "请选择...", Value = "", Selected = true } };
            foreach (var entity in await Repository.GetAllListAsync())
                list.Add(new SelectListItem { Text = entity.Id.ToString(), Value = entity.Id.ToString() });
            return list;
        }

        /// <summary><see cref="GetSelectList"/> as HTML option elements.</summary>
        public virtual async Task<string> GetSelectStr()
        {
            return string.Concat((await GetSelectList()).Select(a =>
                "<option value=\"" + WebUtility.HtmlEncode(a.Value) + "\"" + (a.Selected ? " selected" : "") + ">" + WebUtility.HtmlEncode(a.Text) + "</option>"));
        }

        /// <summary>Inserts the input as an entity; <paramref name="saveNow"/> writes it to the database at once.</summary>
        protected virtual async Task<TEntityDto> CreateEntity(TCreateInput input, bool saveNow = false)
        {
            CheckCreatePermission();
            var entity = MapToEntity(input);
            if (!KeyIsAuto && await Repository.FirstOrDefaultAsync(entity.Id) != null)
                CheckErrors(KeyExistMessage);
            await Repository.InsertAsync(entity);
            if (saveNow)
                await CurrentUnitOfWork.SaveChangesAsync();
            return MapToEntityDto(entity);
        }

        protected virtual async Task<TEntityDto> UpdateEntity(TUpdateInput input)
        {
            CheckUpdatePermission();
            var entity = await GetEntityById(input.Id);
            if (entity == null)
                CheckErrors(KeyNotExistMessage);
            MapToEntity(input, entity);
            await Repository.UpdateAsync(entity);
            return MapToEntityDto(entity);
        }

        /// <summary>Deletes the entity of the input's key; <paramref name="saveNow"/> writes it to the database at once.</summary>
        protected virtual async Task DeleteEntity(TDeleteInput input, bool saveNow = false)
        {
            CheckDeletePermission();
            var entity = await GetEntityById(input.Id);
            if (entity == null)
                CheckErrors(KeyNotExistMessage);
            await Repository.DeleteAsync(entity);
            if (saveNow)
                await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>Refuses an issued number that is not positive (none could be issued).</summary>
        protected void CheckGuid(int guid)
        {
            if (guid <= 0)
                ThrowError("GuidIsNull");
        }

        protected void ThrowError(string key, bool log = false) => IwbErrors.Throw(L(key), log, Logger);

        protected virtual void CheckErrors(string error)
        {
            if (!string.IsNullOrEmpty(error))
                throw new UserFriendlyException(error);
        }

        protected void CheckErrors(IdentityResult result) => IwbErrors.Check(result);

        protected IQueryable<T> ApplyFilter<T>(IQueryable<T> query, IIwbPagedRequest input) =>
            LambdaHelper.ApplyFilter(query, input);
    }
}
