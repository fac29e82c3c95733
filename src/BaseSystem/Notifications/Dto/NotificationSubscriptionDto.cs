/*
 * One notification subscription, given by name, and whether it is on. Name is required and is at
 * most 96 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Notifications.Dto
{
    public class NotificationSubscriptionDto
    {
        [Required]
        [MaxLength(96)]
        public string Name { get; set; }
        public bool IsSubscribed { get; set; }
    }
}
