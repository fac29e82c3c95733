/*
 * Records play logs and assembles the history list, the report and the big-screen data for a
 * training-camp play. A report request goes through two cache layers: GetReportPlay caches what
 * GetPlayData returns, and GetPlayData itself caches the assembled report under the play number
 * and the merged running tree under an RN_ key. From that merged tree, TrainingInfoFrom builds the
 * per-round chart trees and started-scene sequences, and ReportRoundSceneDtoFrom looks up each
 * recorded scene by path. RoundScoreDtoFrom turns the stored round scores into tag percentages
 * grouped by a setting. MapReport then fills in play and camp fields from the repository on every
 * call, and GenerateCode derives an invitation code from the current time.
 */
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using Abp.Runtime.Caching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCampPlay.Dto;
using System.Linq.Expressions;
using WeEngine.Packages;
using WeOnlineApp.Configuration;
using WeOnlineApp.Configuration.Cache;
using WeEngine.ModelInfo;
using WeEngine.CommonDto;
using WeOnlineApp.Authorization.Users;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero.ToolCommon.StringModel;
using WeEngine.CommonDto.PortraitDto;
using WeEngine.CommonDto.ReportDto;

namespace WeOnlineApp.TrainingCampPlay
{
    public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>, ICampPlayAppService
    {
        /// <summary>
        /// 记录演练营日志
        /// </summary>
        /// <param name="play"></param>
        /// <param name="cmd"></param>
        /// <param name="logMsg"></param>
        /// <param name="role"></param>
        /// <param name="score"></param>
        /// <param name="logType"></param>
        /// <returns></returns>
        private async Task WriteLog(CampPlayInfo play, string cmd, string logMsg = "", string role = "", decimal score = 0, int? logType = null)
        {
            // The log is stored as a draft at the play's current round; without a logType it is
            // recorded as a successful operation, and a session with no user gives user id 0.
            var plEntity = new CampPlayLogInfo
            {
                CampNo = play.CampNo, //演练营编号
                PlayNo = play.Id, //演练编号
                RoundIndex = play.RoundIndex, //当前演练回合
                LogCommand = cmd, //命令
                LogState = (int)LogStateType.Draft,
                LogMessage = logMsg, //信息
                RoleName = role, //角色
                LogType = logType ?? (int)CampPlayLogType.RecordSuccess, //日志类型：默认操作记录
                LogScore = score, //得分
                UserId = AbpSession.UserId ?? 0, //所属用户
                UserName = AbpSession.UserName, //用户名称
            };
            // Saving right away flushes the insert within the current unit of work instead of
            // leaving it until the unit of work ends.
            await PlRepository.InsertAsync(plEntity);
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// 获取演练营下所有历史演练次数
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public async Task<PagedResultDto<PlayHistoryDto>> GetHistoryPlay(IwbPagedRequestDto input)
        {
            // Only plays created by the current user are read, optionally narrowed by the
            // request's ExtWhere expression string; ToList loads every matching row, so sorting by
            // CreationTime and paging happen in memory.
            var list = Repository.GetAll()
                .Where(a => a.CreatorUserId == AbpSession.UserId)
                .WhereIf(!string.IsNullOrEmpty(input.ExtWhere), input.ExtWhere).ToList();
            var page = list.GetPageResult(a => a.CreationTime, false, input.MaxResultCount, input.SkipCount);
            // The work is synchronous; Task.FromResult only wraps the mapped page.
            return await Task.FromResult(page.MapTo<PlayHistoryDto>());
        }

        /// <summary>
        /// 演练营报告展示
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public async Task<PlayReportDto> GetReportPlay(string no)
        {
            // The data package cache holds the whole report per play number and calls GetPlayData
            // only on a miss; GetPlayData keeps its own cache, so a miss here can still be served
            // from PlayReportInfoCache.
            var report = await CacheManager
                .GetDataPackageCache()
                .GetAsync(no, async () => await GetPlayData(no));
            // MapReport runs on every call, cached or not, so play and camp fields are read from
            // the repository and not from the cache; a null report is passed through unchanged.
            return MapReport(report, no);
        }

        /// <summary>
        /// 报告，大屏数据
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public async Task<PlayReportDto> GetPlayData(string no)
        {
            // An unknown play number yields null, and nothing is put into PlayReportInfoCache for
            // it.
            var play = await CacheManager.GetPlayInfoAsync(no, Repository);
            if (play == null) return null;
            return await CacheManager.GetCache("PlayReportInfoCache").GetAsync(no, async () =>
            {
                PlayReportDto report = new PlayReportDto();
                #region 数据及评估结果
                // The stored running tree is merged with the package's data node, and the chart,
                // the qualitative result and the round scenes are all read from that merged tree;
                // a null running tree gives empty lists and a null result.
                var runningInfo = play.RunningInfo.Str2Obj<PackageDataNode>();
                var fullRunNode = GetFullRunningInfo(runningInfo);
                report.ChartData = TrainingInfoFrom(fullRunNode);
                report.EvalQualitativeResult = fullRunNode?.EvalQualitativeResult;
                #endregion

                #region 回合表现
                report.Scenes = await ReportRoundSceneDtoFrom(fullRunNode, no);
                #endregion

                #region 分值信息
                // RoundScoreDtoFrom returns null when the tag setting has no pipe, which leaves
                // ScoreData null.
                var scores = await PsRepository.GetAllListAsync(a => a.PlayNo == no);
                report.ScoreData = await RoundScoreDtoFrom(scores);
                #endregion
                return report;
            });
        }

        private PackageDataNode GetFullRunningInfo(PackageDataNode runNode)
        {
            if (runNode == null) return null;
            // The merged tree shares the cache with whole reports; the RN_ prefix plus the running
            // node's id keeps these entries apart from report entries keyed by play number.
            return CacheManager.GetCache("PlayReportInfoCache").Get($"RN_{runNode.Id}", () =>
            {
                var fullRunNode = CacheManager.GetPackageDataNode(runNode.PackageNo, DataCenterUrl);
                if (fullRunNode != null)
                {
                    // MergeNode is applied to the deserialized running node, and that node is the
                    // one returned and cached; when the package node cannot be fetched, the
                    // running node is cached as it stands.
                    runNode.MergeNode(fullRunNode);
                }
                return runNode;
            });
        }

        #region 大屏
        private List<TrainingRoundInfoDto> TrainingInfoFrom(WeEngine.Packages.PackageDataNode runningInfo)
        {
            var roundInfos = new List<TrainingRoundInfoDto>();
            // Tree shape used throughout: package children are rounds, round children are blocks,
            // block children are flows, and flow children are flow nodes that carry scene nodes
            // and nested flow nodes.
            var rounds = runningInfo?.Children;
            if (rounds != null)
            {
                foreach (var rd in rounds)
                {
                    var rInfo = new TrainingRoundInfoDto(rd.RoundIndex);
                    var roundItem = new TrainingInfoDto($"第{rd.RoundIndex}轮", rd.Id, rd.IsStart);
                    // The display tree skips the block level: every flow of every block, started
                    // or not, becomes a direct child of the round item.
                    foreach (var block in rd.Children)
                    {
                        foreach (var flow in block.Children)
                        {
                            var flowItem = new TrainingInfoDto($"情景流[{flow.Name}]", flow.Id, flow.IsStart);
                            //子节点
                            flowItem.Children.AddRange(TrainingInfoNodeFrom(flow.Children) ?? new List<TrainingInfoDto>());
                            roundItem.Children.Add(flowItem);
                        }
                    }
                    // Unlike the tree, the flow sequences follow only started blocks and started
                    // flows, and each one is added to the round as an FcFlowInfoDto named after
                    // its flow.
                    var startedBlocks = rd.Children.Where(a => a.IsStart).ToList();
                    foreach (var block in startedBlocks)
                    {
                        foreach (var flow in block.Children.Where(a => a.IsStart).ToList())
                        {
                            var fcFlow = FcFlowInfoFrom(flow.Children, new FcFlowInfoDto(flow.Name));
                            rInfo.AddFcFlowInfo(fcFlow);
                        }
                    }
                    rInfo.Infos.Add(roundItem);
                    roundInfos.Add(rInfo);
                }
            }
            return roundInfos;
        }
        /// <summary>
        /// 命令列表转化
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="depth">深度</param>
        /// <returns></returns>
        private List<TrainingInfoDto> TrainingInfoNodeFrom(List<FlowNodeDataNode> nodes, int depth = 0)
        {
            // depth is incremented once per call, so all siblings share one level: top-level flow
            // nodes get 情景1, their children 情景2, and so on.
            depth++;
            var children = new List<TrainingInfoDto>();
            if (nodes != null && nodes.Any())
            {
                foreach (var node in nodes)
                {
                    // A top-level node with scenes named A and B is labelled 情景1:A,B; the label
                    // lists all its scenes whether or not they started.
                    var sceneNames = string.Join(",", node.SceneNodes.Select(a => a.Name).ToArray());
                    var child = new TrainingInfoDto($"情景{depth}:{sceneNames}", node.Id, node.IsStart);

                    //子节点
                    if (node.Children != null && node.Children.Any())
                    {
                        child.Children.AddRange(TrainingInfoNodeFrom(node.Children, depth));
                    }
                    //添加到集合中
                    children.Add(child);
                }
            }
            return children;
        }
        private FcFlowInfoDto FcFlowInfoFrom(List<FlowNodeDataNode> infos, FcFlowInfoDto fcFlow)
        {
            // Only started flow nodes count, and the recursion below descends only into those, so
            // the children of a node that never started are never visited.
            infos = infos.Where(a => a.IsStart).ToList();
            foreach (var flowNode in infos)
            {
                foreach (var sceneNode in flowNode.SceneNodes.Where(a => a.IsStart).ToList())
                {
                    // Started scene names are appended before the node's children are walked,
                    // which gives depth-first order: a node's scenes come first, then each child
                    // subtree in turn.
                    fcFlow.FlowInfos.Add(new PointDto(sceneNode.Name));
                }
                if (flowNode.Children != null && flowNode.Children.Any())
                {
                    // The same accumulator is passed down and returned, so all points of one flow
                    // end up in a single FcFlowInfoDto.
                    fcFlow = FcFlowInfoFrom(flowNode.Children, fcFlow);
                }
            }
            return fcFlow;
        }

        #endregion

        #region 报告
        #region 回合数据
        private async Task<List<ReportRoundSceneDto>> ReportRoundSceneDtoFrom(PackageDataNode fullRunNode, string playNo)
        {
            var list = new List<ReportRoundSceneDto>();
            var rounds = fullRunNode?.Children;
            if (rounds != null)
            {
                foreach (var rd in rounds)
                {
                    var roundScene = new ReportRoundSceneDto
                    {
                        RoundIndex = rd.RoundIndex,
                        SceneInfos = new List<ReportSceneDto>()
                    };
                    // A round without run scene records still gets an entry, with an empty scene
                    // list.
                    if (rd.RunSceneInfos != null)
                    {
                        foreach (var sceneModel in rd.RunSceneInfos)
                        {
                            // Each recorded run scene is resolved by its path against the whole
                            // merged tree, in the order the scenes were recorded for the round.
                            var sceneInfo = await GetPlaySceneInfoWithBehavior(playNo, sceneModel.Path, fullRunNode);
                            roundScene.SceneInfos.Add(sceneInfo);
                        }
                    }
                    list.Add(roundScene);
                }
            }
            return list;
        }
        private async Task<ReportSceneDto> GetPlaySceneInfoWithBehavior(string no, string scenePath, PackageDataNode fullRunNode)
        {
            var info = new ReportSceneDto();
            // Flattens a flow-node list into the nodes themselves followed by every descendant,
            // recursing through Children at each level.
            IEnumerable<FlowNodeDataNode> FlowNodes(List<FlowNodeDataNode> nodes) => nodes.Concat(nodes.SelectMany(a => FlowNodes(a.Children)));
            // The search walks the blocks and flows of every round, not only the current one, and
            // the first scene node whose Path matches wins; with no match InstructorTS stays null.
            var scene = fullRunNode.Children.SelectMany(a => a.Children).SelectMany(a => a.Children).SelectMany(a => FlowNodes(a.Children)).SelectMany(b => b.SceneNodes).FirstOrDefault(a => a.Path == scenePath);
            info.InstructorTS = scene?.Name;//导调台词
            return await Task.FromResult(info);
        }
        #endregion

        #region 得分
        /// <summary>
        /// 得分信息
        /// 如果需要动态分值需要维护静止分值权重
        /// </summary>
        /// <param name="scoreInfos"></param>
        /// <returns></returns>
        private async Task<RoundScoreDto> RoundScoreDtoFrom(List<CampPlayScoreInfo> scoreInfos)
        {
            // Sorting by round puts the entries of ScoreInfos and of each tag list in round order.
            scoreInfos = scoreInfos.OrderBy(a => a.RoundIndex).ToList();
            var roundScore = new RoundScoreDto
            {
                ScoreInfos = new List<decimal>(),
                SiGongInfos = new List<TagScoreDto>(),
                WuLiInfos = new List<TagScoreDto>()
            };
            // The setting holds two comma-separated tag lists joined by a pipe: the first part
            // feeds SiGongInfos and the second feeds WuLiInfos, so A,B|C gives two SiGong tags and
            // one WuLi tag.
            var sigongWulis = (await SettingManager.GetSettingValueAsync("SIGONGWULITAG")).Split('|');
            // Without a pipe the whole score section is dropped and null is returned.
            if (sigongWulis.Length < 2) return null;
            var sigongs = sigongWulis[0].Split(',');
            var wulis = sigongWulis[1].Split(',');
            foreach (var sg in sigongs)
            {
                roundScore.SiGongInfos.Add(new TagScoreDto() { Name = sg, TagScoreInfos = new List<decimal>() });
            }
            foreach (var sw in wulis)
            {
                roundScore.WuLiInfos.Add(new TagScoreDto() { Name = sw, TagScoreInfos = new List<decimal>() });
            }
            foreach (var item in scoreInfos)
            {
                //回合总分数
                var score = Convert.ToDecimal((item.SystemScore).ToString("0.00"));
                // Each round's system score is rounded to two decimals by formatting it and
                // parsing it back, so 7.456 becomes 7.46.
                roundScore.ScoreInfos.Add(score);
                //进入四工分数
                var tagScoreInfos = item.BehaviorTagScoreInfo?.Str2Obj<List<TagScoreInfo>>() ?? new List<TagScoreInfo>();
                // Tag scores come from the round's JSON tag data. A round with no data, or with no
                // entry for a tag, adds nothing to that tag's list, so tag positions match rounds
                // only when every round carries the tag.
                foreach (var scoreInfo in tagScoreInfos)
                {
                    var sigongScore = roundScore.SiGongInfos.FirstOrDefault(a => a.Name == scoreInfo.TagNo);
                    if (sigongScore != null)
                    {
                        // A nonzero correction score replaces the system score. For example,
                        // system 7, correction 0 and total 8 give 7*100/8 = 87.5, while correction
                        // 9 gives 112.5, which is capped to 100 below; a total of 0 gives 0.
                        var tagPercent = scoreInfo.TotalScore == 0 ? 0 : (scoreInfo.CorrectionScore == 0 ? scoreInfo.SystemScore : scoreInfo.CorrectionScore) * 100 / scoreInfo.TotalScore;
                        tagPercent = tagPercent > 100 ? 100 : tagPercent;
                        tagPercent = Convert.ToDecimal((tagPercent).ToString("0.00"));
                        sigongScore.TagScoreInfos.Add(tagPercent);
                    }
                    // The WuLi lookup is independent, so a tag listed in both parts of the setting
                    // is added to both groups with the same percentage.
                    var wuliScore = roundScore.WuLiInfos.FirstOrDefault(a => a.Name == scoreInfo.TagNo);
                    if (wuliScore != null)
                    {
                        var tagPercent = scoreInfo.TotalScore == 0 ? 0 : (scoreInfo.CorrectionScore == 0 ? scoreInfo.SystemScore : scoreInfo.CorrectionScore) * 100 / scoreInfo.TotalScore;
                        tagPercent = tagPercent > 100 ? 100 : tagPercent;
                        tagPercent = Convert.ToDecimal((tagPercent).ToString("0.00"));
                        wuliScore.TagScoreInfos.Add(tagPercent);
                    }
                }
            }
            return roundScore;
        }
        #endregion
        #endregion

        #region 映射
        private CampPlayUserDto MapPlayUser(CampPlayUserInfo input)
        {
            if (input == null) return null;
            // Mapped fields are then overwritten with the linked user's name, user name and image
            // path; a null name or user name becomes an empty string, and when no user is found
            // the mapped values remain.
            var result = ObjectMapper.Map<CampPlayUserDto>(input);
            //头像兼容
            var user = QueryUserInfo(input.PlayUserId);
            if (user != null)
            {
                result.PlayerName = user.Name ?? "";
                result.UserName = user.UserName ?? "";
                result.ImagePath = user.ImagePath;
            }
            return result;
        }

        /// <summary>
        /// 报告：补充演练及培训营信息
        /// </summary>
        private PlayReportDto MapReport(PlayReportDto report, string no)
        {
            // The play is queried with its camp loaded, without the play cache used in
            // GetPlayData, so the added fields come from the current record.
            var play = Repository.GetAllIncluding(a => a.CampInfo).FirstOrDefault(a => a.Id == no);
            // A missing play leaves the report without play or camp details; camp fields become
            // null when the play has no camp.
            if (report == null || play == null) return report;
            report.Id = play.Id;
            report.Name = play.Name;
            report.CampNo = play.CampNo;
            report.CampName = play.CampInfo?.Name;
            report.PackageName = play.CampInfo?.PackageName;
            report.PlayModel = play.PlayModel;
            report.PlayRoleNames = play.PlayRoleNames;
            report.Purposes = play.CampInfo?.Purposes;
            report.Organizer = play.CampInfo?.Organizer;
            report.StartDate = play.StartDate;
            report.EndDate = play.EndDate;
            report.TrainingMinute = play.TrainingMinute;
            return report;
        }

        #endregion


        #region 生成方法
        /// <summary>
        /// 计算获得时间戳
        /// </summary>
        /// <returns></returns>
        private async Task<string> GenerateCode(int count = 0)
        {
            // The code starts from the whole seconds since the Unix epoch in UTC, written as
            // decimal digits.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            char[] chars = Convert.ToInt64(ts.TotalSeconds).ToString().ToCharArray();
            var first = chars[0];
            var second = chars[1];
            var third = chars[2];
            var fifth = chars[4];
            // Eight positions are shuffled. For a ten-digit count, the new digits at positions
            // 0,1,2,4,5,6,7,8 come from old positions 8,6,5,7,0,1,4,2, so 1234567890 becomes
            // 9764812530. Because this is a permutation, distinct seconds give distinct codes of
            // the same length.
            chars[0] = chars[chars.Length - 2];
            chars[1] = chars[chars.Length - 4];
            chars[2] = chars[chars.Length - 5];
            chars[4] = chars[chars.Length - 3];
            chars[chars.Length - 3] = fifth;
            chars[chars.Length - 2] = third;
            chars[chars.Length - 4] = second;
            chars[chars.Length - 5] = first;
            string code = new string(chars);
            // A code already stored as a play's InvitationCode triggers another attempt, and count
            // limits this to five retries.
            if (await Repository.CountAsync(a => a.InvitationCode == code) > 0 && count < 5) //控制在5次内
            {
                count++;
                await Task.Delay(1000); // the code comes from the clock's seconds: retry in the next second
                return await GenerateCode(count);
            }
            // The call that is reached with count 5 passes the failure message to CheckErrors
            // before the code is returned.
            if (count >= 5) CheckErrors("邀请码生成失败！");
            return code;
        }
        #endregion
    }
}
