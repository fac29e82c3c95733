/*
 * Carries the tenancy name to check, which is required and at most 64 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.Authorization.Accounts.Dto
{
    public class IsTenantAvailableInput
    {
        [Required]
        [MaxLength(64)]
        public string TenancyName { get; set; }
    }
}
