/*
 * Lets the current user join a training-camp session and pick a role in it, and turns per-round
 * score records into chart data. JoinPlay and SelRole both load the session from the input id,
 * then create or update the user's CampPlayUserInfo row, save it at once and pass it to
 * NoteUserChange with the session's invitation code. JoinPlay must run first for a user, because
 * SelRole looks up the row that JoinPlay inserts. GetPortraitData reads no repository; it uses the
 * SIGONGWULITAG setting to sort each round's tag scores into two named groups.
 */
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.UI;
using AutoMapper;
using WeEngine.CommonDto;
using WeOnlineApp.TrainingCamp;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Abp.Authorization;
using Microsoft.AspNet.SignalR;
using WeOnlineApp.Authorization.Roles;
using WeOnlineApp.TrainingCampPlay.Dto;
using IwbZero.ToolCommon.StringModel;
using System.Threading.Tasks;
using WeEngine.CommonDto.PortraitDto;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 演练信息应用层服务的接口实现方法 
    /// </summary>
    [AbpAuthorize]
    [AuditLog("演练营信息", "")]
    public partial class CampPlayAppService : IwbAsyncCrudAppService<
        //实体类型对象
        CampPlayInfo,

        //实体Dto（传输层、服务层）用于展现的Dto
        CampPlayDto,

        //字串型主键Id
        string,

        //查询参数,继承IwbPagedRequestDto可实现查询分页
        IwbPagedRequestDto,

        //添加数据传入对象
        CampPlayCreateDto,

        //修改数据传入对象
        CampPlayUpdateDto>,
        ICampPlayAppService
    {

        /// <summary>
        /// 加入演练
        /// </summary>
        /// <returns></returns>
        public async Task JoinPlay(EntityDto<string> input)
        {
            // GetEntity resolves the session from input.Id; a null result ends the method here.
            var play = await GetEntity(input);
            if (play == null)
            {
                CheckErrors(("未查询到演练！"));
                return;
            }
            // Any record of this user whose state is neither End nor OverTime counts as an
            // unfinished session, in any session.
            var unfinishedPlayUser = await PuRepository.FirstOrDefaultAsync(a => a.PlayerState != (int)PlayUserStateType.End && a.PlayerState != (int)PlayUserStateType.OverTime && a.PlayUserId == AbpSession.UserId);
            if (unfinishedPlayUser != null)
            {
                CheckErrors(("您还有未退出的演练，不能加入新演练！"));
            }
            // The new row ties the user to the session by PlayNo (the session's Id) and copies its
            // CampNo; a missing session user id is stored as 0.
            CampPlayUserInfo playUser = new CampPlayUserInfo();
            playUser.CampNo = play.CampNo;
            playUser.PlayUserId = AbpSession.UserId ?? 0;
            playUser.PlayNo = play.Id;
            // New participants start in state Play as members; choosing a role moves them to
            // Ready.
            playUser.PlayerState = (int)PlayUserStateType.Play;
            playUser.PlayerType = (int)PlayUserType.Member;
            await PuRepository.InsertAsync(playUser);
            // Saving before NoteUserChange writes the row within the current unit of work before
            // the change is reported.
            await this.UnitOfWorkManager.Current.SaveChangesAsync();
            NoteUserChange(play.InvitationCode, playUser);
        }

        /// <summary>
        /// 选角色
        /// </summary>
        /// <returns></returns>
        public async Task SelRole(PlayRoleDto input)
        {
            var play = await GetEntity(input);
            if (play == null)
            {
                CheckErrors(("未查询到演练！"));
                return;
            }
            // Looks only at this user's row in this session, unlike the any-session check in
            // JoinPlay; if several rows match, the first is taken.
            var playUser = await PuRepository.FirstOrDefaultAsync(a => a.PlayNo == play.Id && a.PlayUserId == AbpSession.UserId);
            if (playUser == null)
            {
                CheckErrors(("您还未加入到演练！"));
                return;
            }
            // Choosing a role moves the user to Ready; calling again overwrites the earlier role.
            playUser.PlayerState = (int)PlayUserStateType.Ready;
            playUser.Role = input.Role;
            await PuRepository.UpdateAsync(playUser);
            await this.UnitOfWorkManager.Current.SaveChangesAsync();
            NoteUserChange(play.InvitationCode, playUser);
        }

        /// <summary>
        /// 获取演练成绩图谱数据
        /// </summary>
        /// <returns></returns>
        public async Task<RoundScoreDto> GetPortraitData(List<CampPlayScoreInfo> scoreInfos)
        {
            // Sorting by RoundIndex puts every list built below in round order.
            scoreInfos = scoreInfos.OrderBy(a => a.RoundIndex).ToList();
            RoundScoreDto roundScore = new RoundScoreDto();
            roundScore.ScoreInfos = new List<decimal>();
            roundScore.SiGongInfos = new List<TagScoreDto>();
            roundScore.WuLiInfos = new List<TagScoreDto>();
            // The setting holds two groups split by '|', each a comma-separated list of tag names.
            // For example "A,B|C" gives SiGong tags A and B and WuLi tag C. With no '|' there is
            // no second group and null is returned, and any third group is ignored.
            var sigongwulitag = (await SettingManager.GetSettingValueAsync("SIGONGWULITAG")).Split('|');
            if (sigongwulitag.Length < 2)
            {
                return null;
            }
            var sigongTags = sigongwulitag[0].Split(',');
            var wulitags = sigongwulitag[1].Split(',');
            foreach (string sigongTag in sigongTags)
            {
                roundScore.SiGongInfos.Add(new TagScoreDto()
                {
                    Name = sigongTag,
                    TagScoreInfos = new List<decimal>()
                });
            }
            foreach (string wuliTag in wulitags)
            {
                roundScore.WuLiInfos.Add(new TagScoreDto()
                {
                    Name = wuliTag,
                    TagScoreInfos = new List<decimal>()
                });
            }

            foreach (var scoreInfo in scoreInfos)
            {
                // Each record adds its SystemScore, rounded to two decimals, so ScoreInfos has one
                // entry per round.
                decimal totalScore = Convert.ToDecimal(scoreInfo.SystemScore.ToString("0.00"));
                roundScore.ScoreInfos.Add(totalScore);
                // A null tag-score string is treated as an empty list, so that round adds only its
                // total score.
                var tagScoreInfos = scoreInfo.BehaviorTagScoreInfo?.Str2Obj<List<TagScoreInfo>>();
                if (tagScoreInfos == null)
                {
                    tagScoreInfos = new List<TagScoreInfo>();
                }
                foreach (TagScoreInfo tagScoreInfo in tagScoreInfos)
                {
                    // Each tag entry is matched by TagNo against both groups, so a tag named in
                    // both gets a score in both. A round without a given tag adds nothing to that
                    // tag's list, so tag lists can be shorter than ScoreInfos.
                    var sigongTag = roundScore.SiGongInfos.FirstOrDefault(a => a.Name == tagScoreInfo.TagNo);
                    if (sigongTag != null)
                    {
                        // Percentage of TotalScore, using CorrectionScore when it is nonzero and
                        // SystemScore otherwise; a zero TotalScore gives 0. For example,
                        // TotalScore 20, CorrectionScore 0 and SystemScore 15 give 75.
                        // CorrectionScore 25 gives 125, which the next line caps to 100.
                        decimal score = tagScoreInfo.TotalScore == decimal.Zero ? decimal.Zero : (tagScoreInfo.CorrectionScore == decimal.Zero ? tagScoreInfo.SystemScore : tagScoreInfo.CorrectionScore) * 100 / tagScoreInfo.TotalScore;
                        score = score > 100 ? 100 : score;
                        score = Convert.ToDecimal(score.ToString("0.00"));
                        sigongTag.TagScoreInfos.Add(score);
                    }
                    var wuliTag = roundScore.WuLiInfos.FirstOrDefault(a => a.Name == tagScoreInfo.TagNo);
                    if (wuliTag != null)
                    {

                        // Same percentage, cap at 100 and two-decimal rounding as for the SiGong
                        // group.
                        decimal score = tagScoreInfo.TotalScore == decimal.Zero ? decimal.Zero : (tagScoreInfo.CorrectionScore == decimal.Zero ? tagScoreInfo.SystemScore : tagScoreInfo.CorrectionScore) * 100 / tagScoreInfo.TotalScore;
                        score = score > 100 ? 100 : score;
                        score = Convert.ToDecimal(score.ToString("0.00"));
                        wuliTag.TagScoreInfos.Add(score);
                    }
                }
            }
            return roundScore;
        }
    }
}
