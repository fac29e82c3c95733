/*
 * Builds one log row for a camp play and stores it. NewPlayLog copies the play's camp number, id
 * and current round index onto a new CampPlayLogInfo. It adds the command, message, role, score
 * and the session user's name, then inserts the row and saves it at once.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.AutoMapper;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.UI;

using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero;
using System.Threading.Tasks;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCampPlay.Dto;
using Abp.Domain.Uow;
using WeEngine.CommonDto;
using Abp.Extensions;
using WeEngine.CommonDto.PortraitDto;
using WeEngine.CommonDto.ReportDto;
using System.Data.Entity;
using System;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 演练事件服务
    /// </summary>
    public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>, ICampPlayAppService
    {
        /// <summary>
        /// The log's round is whatever play.RoundIndex holds at the moment of this call.
        /// </summary>
        async Task NewPlayLog(int? logType, CampPlayInfo play, string cmd, string logMsg, string role, byte[] screenShot, decimal score)
        {
            // A null logType becomes RecordSuccess. With no session user, UserId is stored as 0.
            var log = new CampPlayLogInfo()
            {
                CampNo = play.CampNo,
                PlayNo = play.Id,
                RoundIndex = play.RoundIndex,
                LogCommand = cmd,
                LogMessage = logMsg,
                RoleName = role,
                LogType = logType ?? (int)CampPlayLogType.RecordSuccess,
                LogScore = score,
                UserId = AbpSession.UserId ?? 0,
                UserName = AbpSession.UserName
            };

            await PlRepository.InsertAsync(log);
            // Saving here flushes the new row inside the current unit of work instead of waiting
            // for that unit to complete.
            await CurrentUnitOfWork.SaveChangesAsync();
        }
    }
}
