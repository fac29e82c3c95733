/*
 * Builds review-report data for one play session of a training camp. GetScene looks up the play by
 * id and loads its camp's package detail through the cache helper. It then copies the package
 * scene whose path matches, merges in this session's run-time variables from the posted run node,
 * and attaches behaviors taken from that scene's run children. GetReport reads the play and its
 * camp in one query.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using IwbZero.AppServiceBase;
using IwbZero.ToolCommon.LogHelpers;
using IwbZero.ToolCommon.StringModel;
using WeEngine.CommonDto.ReportDto;
using WeEngine.Packages;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCampPlay.Dto;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 演练营信息应用层服务的接口实现方法  
    ///</summary>
    public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto,
            CampPlayCreateDto, CampPlayUpdateDto>,
        ICampPlayAppService
    {
        /// <summary>
        /// 根据编号获取口令路径
        /// </summary>
        /// <param name="no"></param>
        /// <param name="scenePath"></param>
        /// <param name="fullRunNode"></param>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.HttpPost] // the run node (variables are Hashtables) comes in the body
        public async Task<ReportSceneDto> GetScene(string no, string scenePath, PackageDataNode fullRunNode)
        {
            // The play id is the only key; every later lookup depends on the play's camp number.
            var play = await Repository.FirstOrDefaultAsync(a => a.Id == no);
            if (play == null)
            {
                // If CheckErrors returns instead of throwing, the caller gets null.
                CheckErrors($"未查询编号为【{no}】到培训营！");
                return null;
            }
            try
            {
                // A missing package detail or a path with no matching scene both end in null, not
                // an error.
                var packageDetail = await CacheMangerEx.GetCampPackageDetail(CacheManager, play.CampNo, DataCenterUrl, CampRepository);
                var scene = packageDetail?.Scenes.FirstOrDefault(a => a.Path == scenePath);
                if (scene == null)
                    return null;
                // Run data is matched to the package scene by the same path string; with no match,
                // the package scene is returned without run variables or behaviors.
                var sceneRunNode = fullRunNode.RunSceneInfos.FirstOrDefault(a => a.Path == scenePath);
                List<BehaviorDto> behaviorDtos = new List<BehaviorDto>();
                if (sceneRunNode != null)
                {
                    // Run-time variables of this session are merged into a copy of the package
                    // scene; the scene object in the package cache stays as it is.
                    scene = new ReportSceneDto(scene) { Variables = scene.Variables.MergeHashtable(sceneRunNode.GetVariables(true), true) };
                    // Each child run node becomes one behavior, in run order. Name and description
                    // are taken from the package behavior with the same path; without one, they
                    // stay as built from the run node.
                    if (sceneRunNode.Children != null && sceneRunNode.Children.Count > 0)
                    {
                        foreach (var behavior in sceneRunNode.Children)
                        {
                            var behaviorDto = new BehaviorDto(behavior);
                            var packageBehavior = packageDetail.Behaviors?.FirstOrDefault(a => a.Path == behavior.Path);
                            if (packageBehavior != null)
                            {
                                behaviorDto.Name = packageBehavior.Name;
                                behaviorDto.Description = packageBehavior.Description;
                            }
                            behaviorDtos.Add(behaviorDto);
                        }
                    }
                }
                // Wrapping the scene again attaches the behavior list, which is empty when the
                // scene has no run node or children.
                return new ReportSceneDto(scene)
                {
                    Behaviors = behaviorDtos
                };
            }
            catch (Exception ex)
            {
                // Any exception here, including one from a null run node, is logged, and the
                // method returns null.
                LogHelper.LogError(this, ex);
            }
            return null;
        }

        /// <summary>
        /// 获取回查报告信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public async Task<PlayReportDto> GetReport(string no)
        {
            // The query is projected in the database; it yields null when no play has this id.
            return await Repository.GetAllIncluding(a => a.CampInfo).Where(a => a.Id == no).Select(a => new PlayReportDto
            {
                Id = a.Id,
                Name = a.Name,
                CampNo = a.CampNo,
                CampName = a.CampInfo.Name,
                PackageName = a.CampInfo.PackageName,
                PlayModel = a.PlayModel,
                PlayRoleNames = a.PlayRoleNames,
                Purposes = a.CampInfo.Purposes,
                Organizer = a.CampInfo.Organizer,
                StartDate = a.StartDate,
                EndDate = a.EndDate,
                TrainingMinute = a.TrainingMinute
            }).FirstOrDefaultAsync();
        }
    }
}
