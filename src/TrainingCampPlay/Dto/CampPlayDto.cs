using Abp.Application.Services.Dto;
using WeOnlineApp.TrainingCamp;
using System;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Entities;
using Abp.AutoMapper;


namespace WeOnlineApp.TrainingCampPlay.Dto
{
    /// <summary>
    /// 演练基本数据传输
    /// </summary>
    [AutoMapFrom(typeof(CampPlayInfo))]
    [AutoMapTo(typeof(CampPlayInfo))]
    public class CampPlayDto : EntityDto<string>
    {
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
        /// 是否公开
        /// </summary>
        public bool IsPublic { get; set; }
        /// <summary>
        /// 演练邀请码
        /// </summary>
        public string InvitationCode { get; set; }
        /// <summary>
        /// 演练角色
        /// </summary>
        public string PlayRoleNames { get; set; }
        /// <summary>
        /// 演练状态，0未开始，1进行中，2已结束
        /// </summary>
        public int PlayState { get; set; }
        /// <summary>
        /// 所处阶段
        /// </summary>
        public int RoundIndex { get; set; }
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
}
