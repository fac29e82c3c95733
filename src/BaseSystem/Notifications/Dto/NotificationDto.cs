/*
 * Notification shape that carries only the Guid Id it inherits from EntityDto.
 */
using Abp.Application.Services.Dto;
using System;

namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    public class NotificationDto : EntityDto<Guid>
    {
    }
}
