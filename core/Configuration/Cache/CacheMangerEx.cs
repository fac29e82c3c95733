using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using Abp.Timing;
using IwbZero.ToolCommon.StringModel;
using Newtonsoft.Json.Linq;
using WeEngine.CommonDto.WeInfo;
using WeEngine.Packages;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.TrainingCamp;

namespace WeOnlineApp.Configuration.Cache
{
    /// <summary>
    /// Cached reads of the data center's packages (url = setting WEDATACENTERIP) and of play data.
    /// Every method takes the cache manager first, so it can be called as an extension too.
    /// </summary>
    public static class CacheMangerEx
    {
        private const string PackageCache = "PackageInfoCache";
        private const string PackageListKey = "Packages";
        private const string RunningInfoCache = "PlayRunningInfoCache";
        private const int RunningInfoSeconds = 2;
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>Once set, <see cref="LoadPackageInfos"/> also loads every package's detail and tree.</summary>
        public static bool HasLoadPackageCache { get; set; }

        public static Task LoadPackageInfos(this ICacheManager cacheManager, string url)
        {
            return Task.Run(() =>
            {
                var packages = GetPackageInfos(cacheManager, url);
                if (HasLoadPackageCache && packages != null)
                {
                    foreach (var package in packages)
                    {
                        GetPackageDetail(cacheManager, package.Id, url);
                        GetPackageDataNode(cacheManager, package.Id, url);
                    }
                }
            });
        }

        /// <summary>The cache of play reports (key: play no).</summary>
        public static ICache GetDataPackageCache(this ICacheManager cacheManager)
        {
            return cacheManager.GetCache("DataPackageCache");
        }

        public static List<WePackageDto> GetPackageInfos(this ICacheManager cacheManager, string url)
        {
            return cacheManager.GetCache(PackageCache).Get(PackageListKey, () => DataCenter<List<WePackageDto>>(url, "GetAll"));
        }

        public static WePackageDto GetPackageInfo(this ICacheManager cacheManager, string no, string url)
        {
            return GetPackageInfos(cacheManager, url)?.FirstOrDefault(p => p.Id == no);
        }

        public static WePackageDetailDto GetPackageDetail(this ICacheManager cacheManager, string no, string url)
        {
            return cacheManager.GetCache(PackageCache).Get("Detail-" + no,
                () => DataCenter<WePackageDetailDto>(url, "GetDetail?no=" + Uri.EscapeDataString(no ?? "")));
        }

        /// <summary>The package's full tree (rounds, blocks, flows, flow nodes, scenes).</summary>
        public static PackageDataNode GetPackageDataNode(this ICacheManager cacheManager, string no, string url)
        {
            return cacheManager.GetCache(PackageCache).Get("Tree-" + no,
                () => DataCenter<PackageDataNode>(url, "GetTree?no=" + Uri.EscapeDataString(no ?? "")));
        }

        public static async Task<WePackageDetailDto> GetCampPackageDetail(this ICacheManager cacheManager, string campNo, string url,
            IRepository<CampInfo, string> campRepository)
        {
            var camp = await campRepository.FirstOrDefaultAsync(campNo);
            return camp == null ? null : GetPackageDetail(cacheManager, camp.PackageNo, url);
        }

        /// <summary>
        /// The play row itself, read through the request's unit of work: callers change it and save
        /// it, so a cached copy would be stale and detached.
        /// </summary>
        public static Task<CampPlayInfo> GetPlayInfoAsync(this ICacheManager cacheManager, string no,
            IRepository<CampPlayInfo, string> playRepository)
        {
            return playRepository.FirstOrDefaultAsync(no);
        }

        /// <summary>
        /// The play's running info (CampPlayInfo.RunningInfo, JSON of a PackageDataNode that the engine
        /// keeps writing), cached for a short while; starting a play removes it.
        /// </summary>
        public static async Task<PackageDataNode> GetGroupRunningInfoAsync(this ICacheManager cacheManager, string no,
            IRepository<CampPlayInfo, string> playRepository)
        {
            var cache = cacheManager.GetCache(RunningInfoCache);
            var cached = await cache.TryGetValueAsync(no);
            if (cached.HasValue)
            {
                return (PackageDataNode)cached.Value;
            }
            var node = (await playRepository.FirstOrDefaultAsync(no))?.RunningInfo?.Str2Obj<PackageDataNode>();
            if (node != null)
            {
                await cache.SetAsync(no, node, null, Clock.Now.AddSeconds(RunningInfoSeconds));
            }
            return node;
        }

        /// <summary>The attachments mapped to a scene of a camp (CampSceneMapInfo.AttachNos).</summary>
        public static Task<List<SysAttachFile>> GetSceneAttaches(this ICacheManager cacheManager, string campNo, string sceneNo,
            IRepository<CampSceneMapInfo> sceneMapRepository, IRepository<SysAttachFile> attachRepository)
        {
            return cacheManager.GetCache("SceneInfoCache").GetAsync($"A-{campNo}-{sceneNo}", async () =>
            {
                var map = await sceneMapRepository.FirstOrDefaultAsync(m => m.CampNo == campNo && m.SceneNo == sceneNo);
                var nos = map?.AttachNos?.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();
                return await attachRepository.GetAllListAsync(a => nos.Contains(a.AttachNo));
            });
        }

        /// <summary>GETs {url}api/services/DataCenter/Package/{action}; the ABP envelope's result, or null.</summary>
        private static T DataCenter<T>(string url, string action) where T : class
        {
            using var response = Client.GetAsync($"{url}api/services/DataCenter/Package/{action}").GetAwaiter().GetResult();
            var envelope = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            return envelope.Value<bool>("success") ? envelope["result"]?.ToObject<T>() : null;
        }
    }
}
