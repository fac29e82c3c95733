/*
 * Input for self-registration. ABP validates these annotations before the service method runs,
 * rejecting a missing field or a string longer than its limit.
 */
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.Authorization.Accounts.Dto
{
    public class RegisterInput
    {
        [Required]
        [StringLength(64)]
        public string Name { get; set; }

        [Required]
        [StringLength(64)]
        public string Surname { get; set; }

        [Required]
        [StringLength(256)]
        public string UserName { get; set; }

        [Required]
        [EmailAddress]
        [StringLength(256)]
        public string EmailAddress { get; set; }

        /// <summary>
        /// The 32-character limit applies to the plain-text password as sent.
        /// </summary>
        [Required]
        [StringLength(32)]
        public string Password { get; set; }
    }
}
