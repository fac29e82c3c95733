/*
 * Criteria for deleting a user's notifications in bulk, where any of the nullable fields can be
 * left out.
 */
using Abp.Notifications;
using System;

namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    
    public class DeleteAllUserNotificationsInput
    {
        public UserNotificationState? State { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
