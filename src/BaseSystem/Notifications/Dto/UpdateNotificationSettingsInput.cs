/*
 * Settings a user submits: an overall switch for receiving notifications and the subscription
 * states to apply.
 */
using System.Collections.Generic;

namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    public class UpdateNotificationSettingsInput
    {
        public bool ReceiveNotifications { get; set; }
        public List<NotificationSubscriptionDto> Notifications { get; set; }
    }
}
