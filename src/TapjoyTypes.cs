/*
 * A listener for the results of sending an event, plus enums for banner ad sizes and ad view
 * kinds.
 */
using System.ComponentModel;

public interface ITapjoyEvent
{
    /// <summary>
    /// Also reports whether content is available once the event is sent.
    /// </summary>
    void SendEventSucceeded( TapjoyEvent tapjoyEvent, bool contentIsAvailable );
    void SendEventFailed( TapjoyEvent tapjoyEvent, string error );
}

public enum TapjoyDisplayAdSize
{
    /// <summary>
    /// Each size carries a text label in a Description attribute, readable through
    /// System.ComponentModel.
    /// </summary>
    [Description( "320x50" )]
    SIZE_320X50 = 0,
    [Description( "640x100" )]
    SIZE_640X100 = 1,
    [Description( "768x90" )]
    SIZE_768X90 = 2,
}

public enum TapjoyViewType
{
    OFFERWALL = 0,
    FULL_SCREEN_AD = 1,
    DAILY_REWARD_AD = 2,
    VIDEO_AD = 3,
}
