/*
 * Handles a user leaving a drill and lists drills page by page. PlayExit finds the caller's
 * participant row and the drill, changes or removes data depending on the caller's role and the
 * drill's state, then notifies the drill's SignalR group, keyed by its invitation code. GetAll
 * filters, counts, sorts and pages the drill query.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Microsoft.AspNet.SignalR;
using WeOnlineApp.Configuration.Cache;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero.ToolCommon.StringModel;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCamp.Dto;
using WeOnlineApp.TrainingCampPlay.Dto;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 演练参数服务（权限认证）
    /// </summary>
    [AbpAuthorize()]
    [AuditLog("演练营信息", "")]
    public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>, ICampPlayAppService
    {
        public async Task PlayExit(string no)
        {
            // Only the current session user's row for this drill number is looked up, so a user
            // who never joined cannot exit.
            var player = await PuRepository.FirstOrDefaultAsync(a => a.PlayNo == no && a.PlayUserId == AbpSession.UserId);
            if (player == null)
            {
                CheckErrors("您还未参加演练！");
                return;
            }

            // The drill is read through the cache helper, which is also handed the repository.
            var playInfo = await CacheMangerEx.GetPlayInfoAsync(CacheManager, no, Repository);
            if (playInfo == null)
            {
                CheckErrors($"未查询编号为【{no}】到演练！");
                return;
            }

            // This branch returns early, so a creator's exit never sends getUserExit below.
            if (player.PlayerType == (int)PlayUserType.Creator)
            {
                if (playInfo.PlayState == (int) PlayStateType.Ready)
                {
                    // While the drill is still Ready, a leaving creator dissolves it. Every
                    // participant row with this play id is deleted, then the drill itself, and the
                    // group receives getCreatorExit.
                    await PuRepository.DeleteAsync(a => a.PlayNo == playInfo.Id);
                    await Repository.DeleteAsync(playInfo);
                    //创建者退出
                    IwbHubContext.Clients.Group(playInfo.InvitationCode).getCreatorExit(new
                    {
                        PlayId = playInfo.Id,
                        UserId = player.Id,
                        UserName = player.UserName,
                        PlayUserId = player.PlayUserId
                    }.Obj2String());
                }
                else
                {
                    // Once the drill is past Ready, it is passed to Stop with argument 2 instead
                    // of being deleted.
                    await Stop(playInfo, 2);
                }
                return;
            }
            else
            {
                // A participant who is Ready while the drill runs keeps the row, marked End; in
                // every other state the row is deleted.
                if (playInfo.PlayState == (int) PlayStateType.Run && player.PlayerState == (int) PlayUserStateType.Ready)
                {
                    player.PlayerState = (int) PlayUserStateType.End;
                    await PuRepository.UpdateAsync(player);
                }
                else
                {
                    await PuRepository.DeleteAsync(player);
                }
            }
            // The participant change is saved before getUserExit is broadcast. The message carries
            // the play id, the row id, the user name and the user id as one serialized string.
            await CurrentUnitOfWork.SaveChangesAsync();
            IwbHubContext.Clients.Group(playInfo.InvitationCode).getUserExit(new
            {
                PlayId = playInfo.Id,
                UserId = player.Id,
                UserName = player.UserName,
                PlayUserId = player.PlayUserId
            }.Obj2String());
        }

        /// <summary>
        /// 分页查询演练列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<PagedResultDto<CampPlayDto>> GetAll(IwbPagedRequestDto input)
        {
            var query = CreateFilteredQuery(input);
            query = ApplyFilter<CampPlayInfo>(query, input);
            // The count is taken after filtering but before sorting and paging. For example, with
            // 45 matches and a page size of 10, totalCount is 45 and at most 10 items return.
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);

            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);
            var entities = await AsyncQueryableExecuter.ToListAsync(query);

            return new PagedResultDto<CampPlayDto>(
                totalCount, entities.Select(MapToEntityDto).ToList());
        }
    }
}
