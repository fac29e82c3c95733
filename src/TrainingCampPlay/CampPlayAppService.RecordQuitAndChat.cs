/*
 * Handles creating a play, a user quitting it, and in-play chat. CreateRecord fills in the id, a
 * Ready state and a generated invitation code, and makes single-player plays private. It then
 * saves the play and adds the caller as its creator member. QuitPlay and SendChatMessage both
 * require the caller to have a membership row for the play. Both notify other users through the
 * play's invitation code, which also serves as the hub group name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.AutoMapper;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero.ToolCommon.StringModel;
using WeOnlineApp.Authorization;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCampPlay.Dto;

namespace WeOnlineApp.TrainingCampPlay
{
	/// <summary>
	/// 演练信息服务
	/// </summary>
	/// <seealso cref="IwbZero.AppServiceBase.IwbAsyncCrudAppService{WeOnlineApp.TrainingCamp.CampPlayInfo, WeOnlineApp.TrainingCampPlay.Dto.CampPlayDto, System.String, IwbZero.AppServiceBase.IwbPagedRequestDto, WeOnlineApp.TrainingCampPlay.Dto.CampPlayCreateDto, WeOnlineApp.TrainingCampPlay.Dto.CampPlayUpdateDto}" />
	/// <seealso cref="WeOnlineApp.TrainingCampPlay.ICampPlayAppService" />
	[AbpAuthorize()]
	[AuditLog("演练营信息", "")]
	public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo,
		CampPlayDto,
		string,
		IwbPagedRequestDto,
		CampPlayCreateDto,
		CampPlayUpdateDto>,
		ICampPlayAppService
	{
		/// <summary>
		/// 创建实体对象并增加到结果集中
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns>邀请码</returns>
		public async override Task<string> CreateRecord(CampPlayCreateDto input)
		{
			#region 业务逻辑，此处写入业务逻辑代码
			//获取数据唯一编码
			input.Id = await AppGuidManager.GetNextRecordIdAsync(DataLibType.CampPlayInfo);
			// New plays always start in the Ready state, whatever the input carried.
			input.PlayState = (int)PlayStateType.Ready;
			input.InvitationCode = await GenerateCode();
			// Single-player mode overrides any IsPublic value from the caller and forces it to
			// false.
			if (input.PlayModel == (int)PlayModel.单机演练)
			{
				input.IsPublic = false;
			}
			CampPlayDto result = await CreateEntity(input);

			// The creator's membership links to the new play through its id; without a logged-in
			// user, PlayUserId falls back to 0.
			var playUserInfo = new CampPlayUserInfo
			{
				CampNo = result.CampNo,
				PlayUserId = AbpSession.UserId.GetValueOrDefault(),
				PlayNo = result.Id,
				PlayerState = (int)PlayUserStateType.Play,
				PlayerType = (int)PlayUserType.Creator,
				Role = "房主",
			};
			await PuRepository.InsertAsync(playUserInfo);
			// The membership row is flushed here so it is stored before the invitation code goes
			// back to the caller.
			await UnitOfWorkManager.Current.SaveChangesAsync();
			#endregion

			return result.InvitationCode;
		}

		/// <summary>
		/// 用户退出演练
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns>Task.</returns>
		public async Task QuitPlay(EntityDto<string> input)
		{
			var play = await GetEntity(input);
			if (play == null)
			{
				CheckErrors("未查询到演练！");
				return;
			}
			// Membership is matched on both the play id and the current user; if there are several
			// rows, only the first is used.
			var user = await PuRepository.FirstOrDefaultAsync(a => a.PlayNo == play.Id && a.PlayUserId == AbpSession.UserId);
			if (user == null)
			{
				CheckErrors("您还未加入到演练！");
				return;
			}

			// The membership row is kept rather than deleted: its state becomes End and its role
			// is cleared.
			user.PlayerState = (int)PlayUserStateType.End;
			user.Role = "";

			await PuRepository.UpdateAsync(user);
			await UnitOfWorkManager.Current.SaveChangesAsync();

			NoteUserChange(play.InvitationCode, user);
		}

		/// <summary>
		/// 用户聊天
		/// </summary>
		/// <param name="input">The input.</param>
		/// <returns>Task.</returns>
		public async Task SendChatMessage(ChatDto input)
		{
			var play = await CacheMangerEx.GetPlayInfoAsync(this.CacheManager, input.Id, this.Repository);
			if (play == null)
			{
				CheckErrors($"未查询编号为【{input.Id}】到演练！");
				return;
			}
			// Any membership row passes this check, including one that QuitPlay has set to End.
			if (await PuRepository.CountAsync(a => a.PlayNo == play.Id && a.PlayUserId == AbpSession.UserId) == 0)
			{
				CheckErrors("您还未加入到演练！");
				return;
			}

			var logInfo = new CampPlayLogInfo()
			{
				CampNo = play.CampNo,
				PlayNo = input.Id,
				LogType = (int)CampPlayLogType.Chat,
				LogCommand = "聊天信息",
				LogState = (int)LogStateType.Draft,
				LogScore = 0,
				LogMessage = input.Msg,
				RoundIndex = play.RoundIndex,
				UserId = AbpSession.UserId.GetValueOrDefault(),
				UserName = AbpSession.UserName,
			};
			// Saving before the push lets the payload carry the stored log's Id and CreationTime.
			logInfo = await PlRepository.InsertAsync(logInfo);
			//推送至组成员
			await CurrentUnitOfWork.SaveChangesAsync();
			// Every client in the group named by the invitation code receives the message as one
			// JSON string.
			IwbHubContext.Clients.Group(play.InvitationCode).getChat(
				JsonObjectHelper.Obj2String(new
				{
					Id = logInfo.Id,
					PlayNo = play.Id,
					UserFace = AbpSession.AvatarImagePath,
					Msg = input.Msg,
					UserId = AbpSession.UserId.GetValueOrDefault(),
					UserName = AbpSession.UserName,
					RealName = AbpSession.RealName,
					CreationTime = logInfo.CreationTime,
				}));
		}
	}
}
