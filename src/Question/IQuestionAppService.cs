using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.Question.Dto;

namespace WeOnlineApp.Question
{
    /// <summary>
    /// 问题应用服务接口
    /// </summary>
    public interface IQuestionAppService :
        IIwbZeroAsyncCrudAppService<QuestionDto, string, IwbPagedRequestDto, QuestionCreateDto, QuestionUpdateDto>
    {
        /// <summary>
        /// 获取问题详情
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<QuestionDto> GeQuestionDetail(string no);

        /// <summary>
        /// 收藏问题
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Favorite(FavoriteDto input);
        
        /// <summary>
        /// 添加回答
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<AnswerDto> AddAnswer(AnswerDto input);

        /// <summary>
        /// 选择答案
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task SelectAnswer(SelectAnswerDto input);
        
        /// <summary>
        /// 获取更多答案
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<List<AnswerDto>> GetChildAnswer(QueryChildAnswerDto input);
        
        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<QuestionInfo> GetEntity(EntityDto<string> input);
        /// <summary>
        /// 根据Id主键获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<QuestionInfo> GetEntityById(string id);
        /// <summary>
        /// 根据编号获取实体
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<QuestionInfo> GetEntityByNo(string no);
    }
}
