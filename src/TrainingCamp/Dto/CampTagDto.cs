/*
 * Pairs the full list of behavior tags with one camp's selected tag numbers, which are held as a
 * single string.
 */
using System.Collections.Generic;
using WeEngine.CommonDto.WeInfo;

namespace WeOnlineApp.TrainingCamp.Dto
{
    public class CampTagDto
    {
        public List<WeBehaviorTagDto> AllTags { get; set; }

        public string BehaviorTagNos { get; set; }

        public string CampNo { get; set; }
    }
}
