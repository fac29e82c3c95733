/*
 * A page of ABP UserNotification records that also carries an unread count. The constructor passes
 * the total and the list to PagedResultDto and stores the unread count itself.
 */
using Abp.Application.Services.Dto;
using Abp.Notifications;
using System.Collections.Generic;

namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    
    public class GetNotificationsOutput : PagedResultDto<UserNotification>
    {
        public int UnreadCount { get; set; }

        public GetNotificationsOutput(int totalCount, int unreadCount, List<UserNotification> notifications)
            : base(totalCount, notifications)
        {
            UnreadCount = unreadCount;
        }
    }
}
