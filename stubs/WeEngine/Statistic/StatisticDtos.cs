// Stands in for the WeEngine shared library: the platform statistics shown on the big screen.
using System.Collections.Generic;

namespace WeEngine.Statistic
{
    public class StatisticDto
    {
        public StatisticUserDto UserInfo { get; set; }

        public StatisticCampDto CampInfo { get; set; }

        public List<PlayingCampDto> PlayingInfo { get; set; }
    }

    public class StatisticUserDto
    {
        public int TotalLogin { get; set; }

        public int TodayLogin { get; set; }

        public int Online { get; set; }

        public int Playing { get; set; }
    }

    public class StatisticCampDto
    {
        public int CampCount { get; set; }

        public int PlayCount { get; set; }

        public int PlayerTotalCount { get; set; }

        public int TodayPlayCount { get; set; }

        public int TodayPlayerTotalCount { get; set; }
    }

    /// <summary>A running play and the address of its display page.</summary>
    public class PlayingCampDto
    {
        public string No { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }
    }
}
