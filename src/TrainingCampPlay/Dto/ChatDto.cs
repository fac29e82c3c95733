/*
 * Carries the text of a single chat message, keyed by the string id inherited from EntityDto.
 */
using Abp.Application.Services.Dto;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Entities;
using Abp.AutoMapper;


namespace WeOnlineApp.TrainingCampPlay.Dto
{
    /// <summary>
    /// 聊天消息
    /// </summary>
    public class ChatDto : EntityDto<string>
    {        
        public string Msg { get; set; }
    }



}
