/*
 * Plain property bags for a playback status: a root object with a state string, a position in
 * milliseconds, queue and item identifiers, and nested objects for the active play modes and the
 * allowed playback actions, holding values as assigned without checks.
 */
namespace CallaTo
{
    public class PlaybackStatusMessageStructure
    {
        public PlaybackStatusMessageStructure() { }
        public class PlayModes
        {
            public bool repeat { get; set; }
            public bool repeatOne { get; set; }
            public bool crossfade { get; set; }
            public bool shuffle { get; set; }
        }

        public class AvailablePlaybackActions
        {
            public bool canSkip { get; set; }
            public bool canSkipBack { get; set; }
            public bool canSeek { get; set; }
            public bool canPause { get; set; }
            public bool canStop { get; set; }
            public bool canRepeat { get; set; }
            public bool canRepeatOne { get; set; }
            public bool canCrossfade { get; set; }
            public bool canShuffle { get; set; }
        }

        public class PlaybackStatusRootObject
        {
            public string playbackState { get; set; }
            /// <summary>
            /// Stored as an int, so the largest position is 2,147,483,647 ms, about 24.8 days.
            /// </summary>
            public int positionMillis { get; set; }
            public string queueVersion { get; set; }
            public string itemId { get; set; }
            /// <summary>
            /// No constructor sets this or the next property, so both stay null until assigned.
            /// </summary>
            public PlayModes playModes { get; set; }
            public AvailablePlaybackActions availablePlaybackActions { get; set; }
        }
    }
}
