/*
 * Reports whether a user receives notifications at all, along with the user's subscriptions and
 * their display names.
 */
using System.Collections.Generic;

namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    public class GetNotificationSettingsOutput
    {
        public bool ReceiveNotifications { get; set; }

        public List<NotificationSubscriptionWithDisplayNameDto> Notifications { get; set; }
    }
}
