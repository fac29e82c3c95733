/*
 * Carries only a camp's string Id and its CampState number.
 */
using Abp.Application.Services.Dto;

namespace WeOnlineApp.TrainingCamp.Dto
{
    public class CampStateDto:EntityDto<string>
    {
        public int CampState { get; set; }
    }
}
