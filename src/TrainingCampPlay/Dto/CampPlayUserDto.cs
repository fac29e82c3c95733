using Abp.Application.Services.Dto;
using WeOnlineApp.TrainingCamp;
using System.ComponentModel.DataAnnotations;
using Abp.Domain.Entities;
using Abp.AutoMapper;

namespace WeOnlineApp.TrainingCampPlay.Dto
{
    /// <summary>
    /// 演练用户数据传输
    /// </summary>
    [AutoMapFrom(typeof(CampPlayUserInfo))]
    [AutoMapTo(typeof(CampPlayUserInfo))]
    public class CampPlayUserDto : EntityDto<string>
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string CampNo { get; set; }
        /// <summary>
        /// 演练编号
        /// </summary>
        public string PlayNo { get; set; }
        /// <summary>
        /// 演练名称
        /// </summary>
        public string PlayName { get; set; }

        /// <summary>
        /// 演练人
        /// </summary>
        public long PlayUserId { get; set; }
        
        /// <summary>
        /// 登录账户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 演练人姓名
        /// </summary>
        public string PlayerName { get; set; }

        /// <summary>
        /// 头像图片路径
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// 类型，0 参与者，2指导员，4观摩员，8管理员
        /// </summary>
        public int PlayerType { get; set; }
               
        /// <summary>
        /// 状态 0 暂离，1在线
        /// </summary>
        public int PlayerState { get; set; }
        
        /// <summary>
        /// 演练人担任角色
        /// </summary>
        public string Role { get; set; }
    }
}
