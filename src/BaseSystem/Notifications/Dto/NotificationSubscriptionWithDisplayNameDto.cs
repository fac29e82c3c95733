/*
 * Subscription entry that adds a display name and a description to the name and on/off flag.
 */
namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    public class NotificationSubscriptionWithDisplayNameDto : NotificationSubscriptionDto
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }
    }
}
