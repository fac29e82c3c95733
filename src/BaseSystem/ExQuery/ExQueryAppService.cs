/*
 * Serves platform statistics that anyone can call without logging in and that are not audited.
 * Statistic runs its counts one after another against four repositories, each as its own awaited
 * query. It raises the online count so it is never below the playing count. It then lists running
 * sessions, and each one passes through MapPlayingCampDto to get a display link built from the
 * configured web root.
 */
using Abp.Auditing;
using Abp.Domain.Repositories;
using IwbZero.ToolCommon.StringModel;
using IwbZero.Authorization.Base.Users;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using WeOnlineApp.TrainingCamp;
using System.Web.Mvc;
using WeEngine.Statistic;

namespace WeOnlineApp.BaseSystem.ExQuery
{
    /// <summary>
    /// 平台拓展应用服务方法。
    /// </summary>
    [AllowAnonymous]
    [DisableAuditing]
    public class ExQueryAppService : IwbAppServiceBase, IExQueryAppService
    {
        protected IRepository<UserLoginAttempt, long> _userLoginRepository { get; }

        protected IRepository<CampInfo, string> _campRepository { get; }

        protected IRepository<CampPlayInfo, string> _campPlayRepository { get; }

        protected IRepository<CampPlayUserInfo> _cpuRepository { get; }

        /// <summary>
        /// Read from app settings once per instance and passed through Ew("/") when present.
        /// Otherwise a fixed default ending in a slash is used, which lets MapPlayingCampDto append
        /// its path directly.
        /// </summary>
        private readonly string WebRootUrl = ConfigurationManager.AppSettings["WebRootUrl"]?.Ew("/") ?? "Http://webroot.example:5028/";


        /// <summary>
        /// The base constructor receives null, and the four repositories are the only dependencies
        /// this service holds.
        /// </summary>
        public ExQueryAppService(
            IRepository<UserLoginAttempt, long> userLoginRepository,
            IRepository<CampPlayUserInfo> cpuRepository,
            IRepository<CampInfo, string> campRepository,
            IRepository<CampPlayInfo, string> campPlayRepository) : base(null)
        {
            _userLoginRepository = userLoginRepository;
            _cpuRepository = cpuRepository;
            _campRepository = campRepository;
            _campPlayRepository = campPlayRepository;
        }


        /// <summary>
        /// DontWrapResult makes ABP return the StatisticDto as is, without its standard AJAX
        /// response wrapper.
        /// </summary>
        [Abp.Web.Models.DontWrapResult]
        public async Task<StatisticDto> Statistic()
        {
            // Both cutoffs use local server time against CreationTime. For example, at 14:00 a
            // successful login since 12:00 counts as online, and one since 00:00 counts as today.
            var onlineTime = DateTime.Now.AddHours(-2); //最近两个小时有操作为在线
            var today = DateTime.Today;

            var statisticUser = new StatisticUserDto
            {
                TotalLogin = await _userLoginRepository.CountAsync(a => a.Result == UserLoginResult.Success),             //累计登录
                TodayLogin = await _userLoginRepository.CountAsync(a => a.Result == UserLoginResult.Success && a.CreationTime >= today),        //今日登录
                Online = await _userLoginRepository.CountAsync(a => a.Result == UserLoginResult.Success && a.CreationTime >= onlineTime),        //目前在线
                Playing = await _cpuRepository.CountAsync(a => a.PlayerState == (int)PlayUserStateType.Playing)   //正在训练
            };
            // Keeps Online no smaller than Playing. With Online 3 and Playing 5 the result is 5;
            // with Online 8 and Playing 5 it stays 8.
            statisticUser.Online = statisticUser.Online < statisticUser.Playing ? statisticUser.Playing : statisticUser.Online;

            // Each "today" count uses the same state set as its total, plus CreationTime on or
            // after midnight, so it can never exceed the total.
            var statisticCamp = new StatisticCampDto
            {
                CampCount = await _campRepository.CountAsync(a => a.CampState == 2),   //训练营考场数量，已发布的
                PlayCount = await _campPlayRepository.CountAsync(a => a.PlayState == (int)PlayStateType.Run || a.PlayState == (int)PlayStateType.OverTime || a.PlayState == (int)PlayStateType.Interrupt),    //作答次数,进行中结束
                PlayerTotalCount = await _cpuRepository.CountAsync(a => a.PlayerState == (int)PlayUserStateType.Playing || a.PlayerState == (int)PlayUserStateType.OverTime || a.PlayerState == (int)PlayUserStateType.End),    //作答人数
                TodayPlayCount = await _campPlayRepository.CountAsync(a => (a.PlayState == (int)PlayStateType.Run || a.PlayState == (int)PlayStateType.OverTime || a.PlayState == (int)PlayStateType.Interrupt) && a.CreationTime >= today),    //今日作答次数
                TodayPlayerTotalCount = await _cpuRepository.CountAsync(a => (a.PlayerState == (int)PlayUserStateType.Playing || a.PlayerState == (int)PlayUserStateType.OverTime || a.PlayerState == (int)PlayUserStateType.End) && a.CreationTime >= today),    //今日作答人数
            };
            // Only sessions in Run state are listed. The projection loads just Id and Name in the
            // query, and Url is filled afterwards in memory because it depends on WebRootUrl.
            var playingInfo = await _campPlayRepository.GetAll()
                .Where(a => a.PlayState == (int)PlayStateType.Run)
                .Select(a => new PlayingCampDto { No = a.Id, Name = a.Name }).ToListAsync();
            return new StatisticDto
            {
                UserInfo = statisticUser,
                CampInfo = statisticCamp,
                PlayingInfo = playingInfo.Select(MapPlayingCampDto).ToList()
            };
        }
        /// <summary>
        /// Changes and returns the same instance. For No "abc", Url becomes WebRootUrl followed by
        /// "Play/display/abc".
        /// </summary>
        PlayingCampDto MapPlayingCampDto(PlayingCampDto dto)
        {
            //自动构建网络地址
            dto.Url = WebRootUrl + "Play/display/" + dto.No;
            return dto;
        }
    }

}
