// Stands in for the IwbZero framework: the contract of the CRUD application services.
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Application.Services;
using Abp.Application.Services.Dto;

namespace IwbZero.AppServiceBase
{
    public interface IIwbZeroAsyncCrudAppService<TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, TGetInput, TDeleteInput>
        : IApplicationService
        where TEntityDto : IEntityDto<TPrimaryKey>
        where TUpdateInput : IEntityDto<TPrimaryKey>
        where TGetInput : IEntityDto<TPrimaryKey>
        where TDeleteInput : IEntityDto<TPrimaryKey>
    {
        Task Create(TCreateInput input);

        Task Update(TUpdateInput input);

        Task Delete(TDeleteInput input);

        Task<PagedResultDto<TEntityDto>> GetAll(TGetAllInput input);

        Task<TEntityDto> GetDto(TGetInput input);

        Task<TEntityDto> GetDtoById(TPrimaryKey id);

        Task<TEntityDto> GetDtoByNo(string no);

        Task<List<SelectListItem>> GetSelectList();

        Task<string> GetSelectStr();
    }

    public interface IIwbZeroAsyncCrudAppService<TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput>
        : IIwbZeroAsyncCrudAppService<TEntityDto, TPrimaryKey, TGetAllInput, TCreateInput, TUpdateInput, EntityDto<TPrimaryKey>, EntityDto<TPrimaryKey>>
        where TEntityDto : IEntityDto<TPrimaryKey>
        where TUpdateInput : IEntityDto<TPrimaryKey>
    {
    }

    public interface IIwbZeroAsyncCrudAppService<TEntityDto, TPrimaryKey, TGetAllInput>
        : IIwbZeroAsyncCrudAppService<TEntityDto, TPrimaryKey, TGetAllInput, TEntityDto, TEntityDto>
        where TEntityDto : IEntityDto<TPrimaryKey>
    {
    }
}
