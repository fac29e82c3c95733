/*
 * Holds the requested theme name, which is required and at most 32 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Configuration.Dto
{
    public class ChangeUiThemeInput
    {
        [Required]
        [MaxLength(32)]
        public string Theme { get; set; }
    }
}
