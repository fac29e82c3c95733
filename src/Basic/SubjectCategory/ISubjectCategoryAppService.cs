using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.Basic.SubjectCategory.Dto;

namespace WeOnlineApp.Basic.SubjectCategory
{
    /// <summary>
    /// 科目类实体应用服务
    /// </summary>
    public interface ISubjectCategoryAppService :
        IIwbZeroAsyncCrudAppService<SubjectCategoryDto, string, IwbPagedRequestDto, SubjectCategoryCreateDto, SubjectCategoryUpdateDto>
    {
        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<SubjectCategoryInfo> GetEntity(EntityDto<string> input);
        /// <summary>
        /// 根据Id主键获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<SubjectCategoryInfo> GetEntityById(string id);
        /// <summary>
        /// 根据编号获取实体
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<SubjectCategoryInfo> GetEntityByNo(string no);
    }
}
