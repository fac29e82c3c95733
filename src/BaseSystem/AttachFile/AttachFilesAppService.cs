/*
 * Serves attachment records to authorized callers. Basic create, read, update and delete come from
 * the base class. On top of that it builds dropdown data, either for all attachments or for those
 * tied to one table and column, and looks up attachments by table, column and source key. It also
 * uploads files, first taking a new record number from AppGuidManager and then handing the DTO to
 * AttachFileManager. Each dropdown helper starts with a blank, preselected "请选择..." entry and adds
 * one entry per record, either as SelectListItem objects or as one HTML option string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using IwbZero.AppServiceBase;
using IwbZero.Authorization.Base.SystemInfo;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.CommonManager.AttachFiles;
using Abp.Application.Services.Dto;
using WeOnlineApp.BaseSystem.AttachFile.Dto;

namespace WeOnlineApp.BaseSystem.AttachFile
{
    /// <summary>
    /// 附件信息管理
    /// </summary>
    [AbpAuthorize]
    public class AttachFilesAppService : IwbAsyncCrudAppService<SysAttachFile, AttachFileDto, int, IwbPagedRequestDto>, IAttachFilesAppService
    {
        /// <summary>
        /// Stores the injected cache manager on the inherited CacheManager property; nothing in
        /// this class reads it directly.
        /// </summary>
        public AttachFilesAppService(ICacheManager cacheManager, IRepository<SysAttachFile, int> repository)
            : base(repository, "AttachNo")
        {
            CacheManager = cacheManager;
        }

        protected override bool KeyIsAuto { get; set; } = true;

        [DisableAuditing]
        public override async Task<List<SelectListItem>> GetSelectList()
        {
            // Loads every attachment row with no filter, so the list grows with the table.
            List<SysAttachFile> lst = await Repository.GetAllListAsync();

            // The leading entry has an empty value and is preselected, so a form posted unchanged
            // sends an empty string.
            var lstInfo = new List<SelectListItem>
            {
                new SelectListItem() { Text = "请选择...", Value = "", Selected = true }
            };
            foreach (var info in lst)
            {
                // The value is the attachment number rather than the integer Id, and the text is
                // the file title.
                lstInfo.Add(new SelectListItem() { Text = info.FileTitle, Value = info.AttachNo });
            }
            return lstInfo;
        }

        [DisableAuditing]
        public override async Task<string> GetSelectStr()
        {
            List<SysAttachFile> lst = await Repository.GetAllListAsync();

            // The fixed placeholder needs no encoding, but record fields below are HTML-encoded
            // because they are concatenated straight into markup.
            string str = "<option value=\"\" selected>请选择...</option>";
            foreach (var info in lst)
            {
                str += "<option value=\"" + WebUtility.HtmlEncode(info.AttachNo) + "\">" + WebUtility.HtmlEncode(info.FileTitle) + "</option>";
            }
            return str;
        }

        [DisableAuditing]
        public async Task<List<SelectListItem>> GetTableSelectList(string tableName, string colName)
        {
            // Keeps only attachments whose table name and column name both equal the arguments;
            // output has the same shape as GetSelectList.
            List<SysAttachFile> lst = await Repository.GetAllListAsync(a => a.TableName == tableName && a.ColumnName == colName);

            var lstInfo = new List<SelectListItem>
            {
                new SelectListItem() { Text = "请选择...", Value = "", Selected = true }
            };
            foreach (var info in lst)
            {
                lstInfo.Add(new SelectListItem() { Text = info.FileTitle, Value = info.AttachNo });
            }
            return lstInfo;
        }

        [DisableAuditing]
        public async Task<string> GetTableSelectStr(string tableName, string colName)
        {
            // Same filter as GetTableSelectList, rendered as an option string like GetSelectStr.
            List<SysAttachFile> lst = await Repository.GetAllListAsync(a => a.TableName == tableName && a.ColumnName == colName);

            string str = "<option value=\"\" selected>请选择...</option>";
            foreach (var info in lst)
            {
                str += "<option value=\"" + WebUtility.HtmlEncode(info.AttachNo) + "\">" + WebUtility.HtmlEncode(info.FileTitle) + "</option>";
            }
            return str;
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="input"></param>
        [DisableAuditing]
        public async Task FileUpload(AttachFileCreateDto input)
        {
            // 获取附件编号
            // The number is issued here and overwrites any AttachNo sent by the caller before the
            // manager stores the file.
            input.AttachNo = await AppGuidManager.GetNextRecordIdAsync(DataLibType.Bas);

            // The caller's DTO now carries the issued number, because the assignment above mutates
            // the input object.
            await AttachFileManager.FileUpload(input);
        }

        /// <summary>
        /// 查询附件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<List<AttachFileDto>> QueryAttaches(QueryAttachDto input)
        {
            // All three fields must match exactly, so several attachments on the same column of
            // one source record come back together.
            List<SysAttachFile> lst = await Repository.GetAllListAsync(a => a.TableName == input.TableName
                && a.ColumnName == input.ColName && a.SourceKey == input.Key);

            return lst.Select(MapToEntityDto).ToList();
        }

        /// <summary>
        /// 查询附件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<AttachFileDto> QueryAttach(QueryAttachDto input)
        {
            // With several matches and no ordering, which row comes first is not fixed.
            SysAttachFile attachFile = await Repository.FirstOrDefaultAsync(a => a.TableName == input.TableName
                && a.ColumnName == input.ColName && a.SourceKey == input.Key);

            // When no row matches, attachFile is null and is passed to MapToEntityDto as is.
            return MapToEntityDto(attachFile);
        }

        /// <summary>
        /// 获取附件列表信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<PagedResultDto<AttachFileDto>> GetAll(IwbPagedRequestDto input)
        {
            // Runs before any query is built.
            CheckGetAllPermission();

            IQueryable<SysAttachFile> query = CreateFilteredQuery(input);
            query = ApplyFilter(query, input);

            // Counted after filtering but before sorting and paging: 45 matching rows with a page
            // size of 10 give totalCount 45 and at most 10 items.
            int totalCount = await AsyncQueryableExecuter.CountAsync(query);

            // Sorting precedes paging so each page is a slice of one consistent order.
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);

            List<SysAttachFile> lstInfo = await AsyncQueryableExecuter.ToListAsync(query);
            return new PagedResultDto<AttachFileDto>(totalCount, lstInfo.Select(MapToEntityDto).ToList());
        }
    }
}
