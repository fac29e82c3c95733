using System.Threading.Tasks;
using WeOnlineApp.BaseSystem.Functions.Dto;
using IwbZero.AppServiceBase;

namespace WeOnlineApp.BaseSystem.Functions
{
    /// <summary>
    /// 功能管理
    /// </summary>
    public interface IFunctionsAppService : IIwbZeroAsyncCrudAppService<
        FunctionDto,
        int,
        IwbPagedRequestDto,
        FunctionCreateDto,
        FunctionUpdateDto>
    {
        /// <summary>
        /// 上移
        /// </summary>
        /// <param name="input"></param>
        Task MoveUp(MoveUpFunctionDto input);

        /// <summary>
        /// 下移
        /// </summary>
        /// <param name="input"></param>
        Task MoveDown(MoveDownFunctionDto input);

        /// <summary>
        /// 刷新缓存
        /// </summary>
        Task Refresh();
    }
}
