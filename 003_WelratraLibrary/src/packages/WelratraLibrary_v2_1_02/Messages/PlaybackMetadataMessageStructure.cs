namespace CallaTo
{
    public class PlaybackMetadataMessageStructure
    {
        public PlaybackMetadataMessageStructure() { }
        public class Service
        {
            public string name { get; set; }
        }

        public class Container
        {
            public string name { get; set; }
            public Service service { get; set; }
        }

        public class Artist
        {
            public string name { get; set; }
        }

        public class Album
        {
            public string name { get; set; }
        }

        public class Track
        {
            public string name { get; set; }
            public Artist artist { get; set; }
            public Album album { get; set; }
            public string imageUrl { get; set; }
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
