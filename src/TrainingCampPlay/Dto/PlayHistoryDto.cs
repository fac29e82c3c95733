using Abp.Application.Services.Dto;
using System;
using System.Collections.Generic;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Entities;
using Abp.AutoMapper;
using WeEngine.CommonDto.PortraitDto;
using WeEngine.CommonDto.ReportDto;

namespace WeOnlineApp.TrainingCampPlay.Dto
{
    /// <summary>
    /// 演练基本数据传输
    /// </summary>
    [AutoMapFrom(typeof(WeOnlineApp.TrainingCamp.CampPlayInfo))]
    public class PlayHistoryDto : EntityDto<string>
    {

        /// <summary>
        /// Id of the user who took part in this exercise, so one play can appear once per
        /// participant.
        /// </summary>
        public long UserId { get; set; }

        /// <summary>
        /// Login account name of that user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Display name of that user, shown beside the account name.
        /// </summary>
        public string RealName { get; set; }
        /// <summary>
        /// 演练方案包名称
        /// </summary>
        public string PackageName { get; set; }
        /// <summary>
        /// 演练名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 演练方案编号
        /// </summary>
        public string CampNo { get; set; }
        /// <summary>
        /// 演练方案名称
        /// </summary>
        public string CampName { get; set; }
        /// <summary>
        /// 演练模式
        /// </summary>
        public int PlayModel { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// 训练时长，单位 分钟
        /// </summary>
        public decimal TrainingMinute { get; set; }
    }

    /// <summary>
    /// Report for one finished exercise. It joins play and scheme details with per-round chart
    /// data, scene lists and the round score breakdown.
    /// </summary>
    public class PlayReportDto : EntityDto<string>
    {
        /// <summary>
        /// 演练方案包名称
        /// </summary>
        public string PackageName { get; set; }
        /// <summary>
        /// 演练名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 演练方案编号
        /// </summary>
        public string CampNo { get; set; }
        /// <summary>
        /// 演练方案名称
        /// </summary>
        public string CampName { get; set; }
        /// <summary>
        /// 演练模式
        /// </summary>
        public int PlayModel { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// 训练时长，单位 分钟
        /// </summary>
        public decimal TrainingMinute { get; set; }
        /// <summary>
        /// 演练角色
        /// </summary>
        public string PlayRoleNames { get; set; }
        /// <summary>
        /// 主办单位
        /// </summary>
        public string Organizer { get; set; }
        /// <summary>
        /// 训练目的
        /// </summary>
        public string Purposes { get; set; }
        /// <summary>
        /// 定性评估
        /// </summary>
        public string EvalQualitativeResult { get; set; }
        /// <summary>
        /// 折线图与雷索图数据列表
        /// </summary>
        public List<TrainingRoundInfoDto> ChartData { get; set; }

        /// <summary>
        /// Scenes shown in the report, grouped by round.
        /// </summary>
        public List<ReportRoundSceneDto> Scenes { get; set; }

        /// <summary>
        /// Score breakdown for the report, separate from the per-round ChartData series.
        /// </summary>
        public RoundScoreDto ScoreData { get; set; }
    }

    /// <summary>
    /// 演练角色基类
    /// </summary>
    public class PlayRoleDto : EntityDto<string>
    {
        /// <summary>
        /// 演练角色
        /// </summary>
        public string Role { get; set; }
    }

    /// <summary>
    /// 演练角色日志基本数据传输
    /// </summary>
    public class PlayRoleLogDto 
    {
         /// <summary>
        /// 主键ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 演练ID
        /// </summary>
        public string Play { get; set; }
        /// <summary>
        /// 演练角色
        /// </summary>
        public string Role { get; set; }
        /// <summary>
        /// 德胜角色
        /// </summary>
        public string Word { get; set; }
        /// <summary>
        /// 头像图片
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// 扮演人姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 扮演人姓账号名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 日志状态
        /// </summary>
        public int LogState { get; set; }
        /// <summary>
        /// 扮演人ID
        /// </summary>
        public long UserId { get; set; }
        /// <summary>
        /// 日志更新时间
        /// </summary>
        public DateTime LogDate { get; set; }


        /// <summary>
        /// 最新截图文件路径
        /// </summary>
        public string ScenePath { get; set; }
    }

    /// <summary>
    /// Carries new text for an existing log entry, identified by its integer Id.
    /// </summary>
    public class UpdateLogDto : EntityDto<int>
    {
        /// <summary>
        /// Replacement text for the log entry.
        /// </summary>
        public string Text { get; set; }
    }
}
