using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Mvc;
using IwbZero.AppServiceBase;
using WeOnlineApp.CommonManager.AttachFiles;
using WeOnlineApp.BaseSystem.AttachFile.Dto;

namespace WeOnlineApp.BaseSystem.AttachFile
{
    /// <summary>
    /// 附件信息管理
    /// </summary>
    public interface IAttachFilesAppService : IIwbZeroAsyncCrudAppService<AttachFileDto, int, IwbPagedRequestDto>
    {
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="input"></param>
        Task FileUpload(AttachFileCreateDto input);

        /// <summary>
        /// 查询附件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<List<AttachFileDto>> QueryAttaches(QueryAttachDto input);

        /// <summary>
        /// 查询附件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<AttachFileDto> QueryAttach(QueryAttachDto input);

        /// <summary>
        /// 获取指定表的查询列表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        Task<List<SelectListItem>> GetTableSelectList(string tableName, string colName);

        /// <summary>
        /// 获取指定表的查询列表（字符串形式）
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        Task<string> GetTableSelectStr(string tableName, string colName);
    }
}
