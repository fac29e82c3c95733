/*
 * Paging request for a user's notifications that adds an optional state filter and a date range,
 * any of which can be left null.
 */
using Abp.Notifications;
using IwbZero.AppServiceBase;
using System;
namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    
    public class GetUserNotificationsInput : IwbPagedRequestDto
    {
        public UserNotificationState? State { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
