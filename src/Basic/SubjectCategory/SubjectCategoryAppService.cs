/*
 * Manages subject categories as a tree stored in flat rows: each row keeps a comma-separated
 * CategoryPath of ancestor ids ending with its own id, and Create and Delete keep these paths up
 * to date. Paging, creating, updating and deleting come from the generic base service. The
 * overrides here fetch by Id through the repository, sort by Sort descending and build dropdown
 * data from every row. Ids are generated here rather than by the database.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.AutoMapper;
using Abp.Domain.Repositories;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

using IwbZero.AppServiceBase;
using WeOnlineApp.Basic.SubjectCategory.Dto;
using System.Threading.Tasks;
using Abp.Runtime.Caching;
using Abp.Auditing;
using IwbZero.Auditing;
using System.Web.Mvc;

namespace WeOnlineApp.Basic.SubjectCategory
{
    /// <summary>
    /// 场景
    /// </summary>
    [AbpAuthorize]
    [AuditLog("场景类别")]
    public class SubjectCategoryAppService : IwbAsyncCrudAppService<SubjectCategoryInfo, SubjectCategoryDto, string, IwbPagedRequestDto, SubjectCategoryCreateDto, SubjectCategoryUpdateDto>, ISubjectCategoryAppService
    {
        /*  主键设置  */
        protected override bool KeyIsAuto { get; set; } = false;

        public SubjectCategoryAppService(ICacheManager cacheManager, IRepository<SubjectCategoryInfo, string> repository)
            : base(repository, "Id")
        {
            CacheManager = cacheManager;
        }
        
        [DisableAuditing]
        public override async Task<List<SelectListItem>> GetSelectList()
        {
            var list = await Repository.GetAllListAsync();

            // A blank-valued placeholder is placed first and selected, followed by every category
            // in repository order, since no sort is applied here.
            var selectList = new List<SelectListItem>() { new SelectListItem() { Text = "请选择...", Value = "", Selected = true } };

            foreach (var item in list)
            {
                selectList.Add(new SelectListItem()
                {
                    Value = item.Id,
                    Text = item.CategoryName
                });
            }

            return selectList;
        }

        [DisableAuditing]
        public override async Task<string> GetSelectStr()
        {
            var list = await Repository.GetAllListAsync();

            string menu = "<option value=\"\" selected>请选择...</option>";

            foreach (var item in list)
            {
                // Ids and names are HTML-encoded so that a name such as a<b cannot break the
                // option markup; the placeholder is a fixed literal.
                menu += "<option value=\"" + WebUtility.HtmlEncode(item.Id) + "\">" + WebUtility.HtmlEncode(item.CategoryName) + "</option>";
            }

            return menu;
        }

        /// <summary>
        /// 创建包含列表树的层级
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task Create(SubjectCategoryCreateDto input)
        {
            // The new id is generated before the path is built, because the path has to end with
            // it.
            input.Id = AppGuidManager.GetNextRecordId(DataLibType.CommonType);

            // Loads the parent by ParentNo. A missing parent yields null, and the category is then
            // a root whose path is its own Id.
            var parent = await GetEntityById(input.ParentNo);

            // Example: parent path "A,B" and new id "C" give the path "A,B,C".
            input.CategoryPath = (parent == null ? "" : parent.CategoryPath + ",") + input.Id;

            await base.CreateEntity(input, true);
        }

        public override async Task Update(SubjectCategoryUpdateDto input)
        {
            await base.UpdateEntity(input);
        }

        /// <summary>
        /// 删除时同步删除下级分类
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task Delete(EntityDto<string> input)
        {
            // The entity is read before it is deleted because its path is needed afterwards to
            // find the descendants.
            var entity = await GetEntityById(input.Id);
            // Example: deleting the row with path "A,B" also removes "A,B,C" and "A,B,C,D", but
            // not "A,BX", because the match includes the trailing comma.
            await base.DeleteEntity(input, true);
            // The child categories go too: their paths start with this one's path and a comma.
            await Repository.DeleteAsync(a => a.CategoryPath.StartsWith(entity.CategoryPath + ","));
        }

    

        [DisableAuditing]
        public override async Task<PagedResultDto<SubjectCategoryDto>> GetAll(IwbPagedRequestDto input)
        {
            var query = CreateFilteredQuery(input);

            query = ApplyFilter(query, input);

            // The total is counted after filtering but before sorting and paging, so it covers all
            // matching rows, not only the current page.
            var count = await AsyncQueryableExecuter.CountAsync(query);

            //查询排序
            query = ApplySorting(query, input);

            //查询分页
            query = ApplyPaging(query, input);

            //查询列表
            var entities = await AsyncQueryableExecuter.ToListAsync(query);

            return new PagedResultDto<SubjectCategoryDto>(count, entities.Select(MapToEntityDto).ToList());
        }

        /// <summary>
        /// 按编码查Dto信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<SubjectCategoryDto> GetDto(EntityDto<string> input)
        {
            var entity = await GetEntity(input);

            return MapToEntityDto(entity);
        }

        [DisableAuditing]
        public override async Task<SubjectCategoryDto> GetDtoById(string id)
        {
            var entity = await GetEntityById(id);

            return MapToEntityDto(entity);
        }

        [DisableAuditing]
        public override async Task<SubjectCategoryDto> GetDtoByNo(string no)
        {
            var entity = await GetEntityByNo(no);

            return MapToEntityDto(entity);
        }

        #region 私有方法

        [DisableAuditing]
        public override async Task<SubjectCategoryInfo> GetEntity(EntityDto<string> input)
        {
            return await GetEntityById(input.Id);
        }

        [DisableAuditing]
        public override async Task<SubjectCategoryInfo> GetEntityById(string id)
        {
            // Looks up by primary key with FirstOrDefault, so an id with no matching row yields
            // null instead of throwing.
            return await Repository.FirstOrDefaultAsync(a => a.Id == id);
        }

        [DisableAuditing]
        public override async Task<SubjectCategoryInfo> GetEntityByNo(string no)
        {
            // Guards the lookup by number: with no key field name set, it calls ThrowError with
            // NoKeyFieldName instead of running the base lookup.
            if(string.IsNullOrEmpty(KeyFiledName))
            {
                ThrowError("NoKeyFieldName");
            }            

            return await base.GetEntityByNo(no);
        }

        protected override IQueryable<SubjectCategoryInfo> ApplySorting(IQueryable<SubjectCategoryInfo> query, IwbPagedRequestDto input)
        {
            // Ignores any sort the request asks for: results always come highest Sort first, with
            // no tiebreak.
            return query.OrderByDescending(a => a.Sort);
        }

        #endregion
    }
}
