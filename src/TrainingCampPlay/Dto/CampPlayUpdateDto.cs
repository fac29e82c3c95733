using Abp.Application.Services.Dto;
using WeOnlineApp.TrainingCamp;
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;


namespace WeOnlineApp.TrainingCampPlay.Dto
{
    /// <summary>
    /// 演练基本数据传输
    /// </summary>
    [AutoMapTo(typeof(CampPlayInfo))]
    public class CampPlayUpdateDto : EntityDto<string>
    {
        /// <summary>
        /// 演练名称
        /// </summary>
        [StringLength(50)]
        public string Name { get; set; }
        /// <summary>
        /// 演练方案编号
        /// </summary>
        [StringLength(128)]
        public string CampNo { get; set; }
        /// <summary>
        /// 方案名称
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
        /// 邀请码
        /// </summary>
        public string InvitationCode { get; set; }
        /// <summary>
        /// 演练角色
        /// </summary>
        [StringLength(500)]
        public string PlayRoleNames { get; set; }
    }
}
