/*
 * Contract for the dictionary CRUD service, keyed by int, using paged requests and the state DTOs.
 */
using Abp.Application.Services.Dto;
using WeOnlineApp.BaseSystem.States.Dto;
using IwbZero.AppServiceBase;

namespace WeOnlineApp.BaseSystem.States
{
    public interface IStatesAppService : IIwbZeroAsyncCrudAppService<StateDto, int, IwbPagedRequestDto, StateCreateDto, StateUpdateDto>
    {
    }
}
