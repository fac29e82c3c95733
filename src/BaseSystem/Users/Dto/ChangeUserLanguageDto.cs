/*
 * Carries the language to switch to. It is required, with no length limit.
 */
using System.ComponentModel.DataAnnotations;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    public class ChangeUserLanguageDto
    {
        [Required]
        public string LanguageName { get; set; }
    }
}
