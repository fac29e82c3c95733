/*
 * Serves create, read, update, delete and paged listing of help entries through the generic
 * IwbAsyncCrudAppService base, giving it a permission name for each operation. AbpAuthorize
 * requires a signed-in user for every call. GetAll runs a fixed pipeline: check the permission,
 * filter, count, sort, page, then map each entity to SysHelpDto.
 */
using Abp.Authorization;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using System.Linq;
using Abp.Application.Services.Dto;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.BaseSystem.Help.Dto;
using Abp.Auditing;

namespace WeOnlineApp.BaseSystem.Help
{

    [AbpAuthorize]
    [AuditLog("系统帮助", "帮助")]
    public class HelpsAppService : IwbAsyncCrudAppService<SysHelp, SysHelpDto, int, IwbPagedRequestDto, SysHelpCreateDto, SysHelpUpdateDto>, IHelpsAppService
    {
        /// <summary>
        /// Reading one entry and listing all entries use the same permission, while create, update
        /// and delete each need their own child permission.
        /// </summary>
        protected override string GetPermissionName { get; set; } = "Pages.SystemMg.HelpMg";
        protected override string GetAllPermissionName { get; set; } = "Pages.SystemMg.HelpMg";
        protected override string CreatePermissionName { get; set; } = "Pages.SystemMg.HelpMg.Create";
        protected override string UpdatePermissionName { get; set; } = "Pages.SystemMg.HelpMg.Update";
        protected override string DeletePermissionName { get; set; } = "Pages.SystemMg.HelpMg.Delete";

        public HelpsAppService(IRepository<SysHelp, int> repository) : base(repository, "")
        {
            
        }

        /// <summary>
        /// Listing is left out of audit logging even though the class has an audit-log attribute.
        /// </summary>
        [DisableAuditing]
        public override async Task<Abp.Application.Services.Dto.PagedResultDto<SysHelpDto>> GetAll(IwbPagedRequestDto input)
        {
            CheckGetAllPermission();
            var query = CreateFilteredQuery(input);
            query = ApplyFilter(query, input);
            // The count runs before sorting and paging, so it covers every filtered row and not
            // just the current page. For example, 37 matches with a page size of 10 still report a
            // total of 37.
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);
            var entities = await AsyncQueryableExecuter.ToListAsync(query);

            return new PagedResultDto<SysHelpDto>(
                totalCount,
                entities.Select(MapToEntityDto).ToList()
                );
        }

        protected override IQueryable<SysHelp> ApplySorting(IQueryable<SysHelp> query, IwbPagedRequestDto input)
        {
            // Any sort asked for in input is ignored. Entries with equal Sequence values have no
            // set order among themselves.
            return query.OrderBy(r => r.Sequence);
        }


    }
}
