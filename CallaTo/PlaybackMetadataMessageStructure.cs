/*
 * Property-only classes that mirror a playback metadata message: a root object holds a container
 * with its service, plus the current and next items, each wrapping a track.
 */
namespace CallaTo
{
    public class PlaybackMetadataMessageStructure
    {
        public PlaybackMetadataMessageStructure() { }
        /// <summary>
        /// Reused for anything that carries only a name: service, artist and album.
        /// </summary>
        public class Named
        {
            public string name { get; set; }
        }

        public class Container
        {
            public string name { get; set; }
            public Named service { get; set; }
        }

        public class Track
        {
            public string name { get; set; }
            public Named artist { get; set; }
            public Named album { get; set; }
            public string imageUrl { get; set; }
            /// <summary>
            /// Length in milliseconds; 215000 is 3 min 35 s.
            /// </summary>
            public int durationMillis { get; set; }
        }

        public class Item
        {
            public Track track { get; set; }
        }

        public class MetadataRootObject
        {
            public Container container { get; set; }
            public Item currentItem { get; set; }
            public Item nextItem { get; set; }
        }
    }
}
