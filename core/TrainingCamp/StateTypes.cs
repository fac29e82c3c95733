/*
 * Declares the enums whose int values fill the state, type, model and log columns of the
 * training-camp entities. Each enum's summary names the column it fills. Because those columns are
 * plain ints, the numbers persist, not the names. An existing member must keep its number, or
 * stored rows will read as a different state.
 */
namespace WeOnlineApp.TrainingCamp
{
    /// <summary>CampPlayInfo.PlayState</summary>
    public enum PlayStateType
    {
        Ready = 1,
        Run = 2,
        OverTime = 8,
        Interrupt = 9
    }

    /// <summary>CampPlayUserInfo.PlayerState</summary>
    public enum PlayUserStateType
    {
        Play = 1,
        Ready = 2,
        Playing = 4,
        End = 8,
        OverTime = 9
    }

    /// <summary>CampPlayUserInfo.PlayerType</summary>
    public enum PlayUserType
    {
        Creator = 1,
        Member = 2
    }

    /// <summary>CampPlayInfo.PlayModel (multi-player plays are 2)</summary>
    public enum PlayModel
    {
        /// <summary>
        /// Only the value 1 is declared here. A stored 2 cast to this enum gives an unnamed value
        /// rather than an error, so comparisons against members never match it.
        /// </summary>
        单机演练 = 1
    }

    /// <summary>CampPlayLogInfo.LogType</summary>
    public enum CampPlayLogType
    {
        RecordSuccess = 1,
        RoleCmd = 2,
        Chat = 4
    }

    /// <summary>CampPlayLogInfo.LogState</summary>
    public enum LogStateType
    {
        Draft = 1,
        Submit = 2,
        WriteOutTimer = 4,
        SubmitTimer = 5
    }
}
