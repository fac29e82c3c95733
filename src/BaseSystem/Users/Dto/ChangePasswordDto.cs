/*
 * ABP validation rejects the request before the service method runs when either password is
 * missing.
 */
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    public class ChangePasswordDto
    {
        [Required]
        public string CurrentPassword { get; set; }

        [Required]
        public string NewPassword { get; set; }
    }
}
