// Stand-in for the Welratra speakers of one household (see README): the household's state, read from a JSON
// file, and every change to it. All state is kept under one lock; what it answers is computed from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Welratra.Speaker
{
    public class TrackInfo
    {
        public string title;
        public string artist;
        public string album;
        public string art;
        public int durationSeconds;
    }

    public class Favorite : TrackInfo
    {
        public string description;
        public string @class;
        public string uri;
        public string station;
        public List<TrackInfo> tracks = new List<TrackInfo>();
        public bool IsPlaylist { get { return @class.StartsWith("object.container"); } }
    }

    public class Station
    {
        public string id;
        public string title;
        public string logo;
        public string streamContent;
    }

    public class SpeakerConfig
    {
        public string name;
        public string address;
        public string uuid;
        public string groupWith;
        public bool fixedVolume;
        public int volume;
        public string satellite; // the UUID of a bonded satellite: an invisible member of the speaker's group
    }

    public class HouseholdConfig
    {
        public string householdId;
        public string ssdp = "127.0.0.1:1900";
        public string stationService = "127.0.0.1:1480";
        public List<SpeakerConfig> speakers = new List<SpeakerConfig>();
        public List<Favorite> favorites = new List<Favorite>();
        public List<Station> stations = new List<Station>();
    }

    public class Player
    {
        public string Name;
        public string Address;
        public string Uuid;
        public bool FixedVolume;
        public int Volume;
        public string Satellite;
        public Group Group;
        public string Location { get { return "http://" + Address + ":1400/xml/device_description.xml"; } }
        public string BaseUrl { get { return "http://" + Address + ":1400"; } }
        public string WebsocketUrl { get { return "wss://" + Address + ":1443/websocket/api"; } }
    }

    /// <summary>A group of players and what it plays: its coordinator holds the state.</summary>
    public class Group
    {
        public List<Player> Members = new List<Player>();
        public Player Coordinator { get { return Members[0]; } }
        public string Id { get { return Coordinator.Uuid + ":1"; } }
        public string Name { get { return string.Join(" + ", Members.Select(m => m.Name)); } }
        public bool Muted;
        public string State = "PLAYBACK_STATE_IDLE";
        public Favorite Source;          // a track or station favorite, or null
        public bool FromQueue;           // playing the queue
        public List<TrackInfo> Queue = new List<TrackInfo>();
        public int QueueIndex;
        public long OffsetMillis;
        public DateTime StartedAt;

        public int Volume { get { return (int)Math.Round(Members.Average(m => m.Volume)); } }
        public bool FixedVolume { get { return Members.All(m => m.FixedVolume); } }
        public bool HasContent { get { return Source != null || (FromQueue && Queue.Count > 0); } }

        public TrackInfo CurrentTrack
        {
            get
            {
                if (FromQueue) return QueueIndex < Queue.Count ? Queue[QueueIndex] : null;
                return Source != null && Source.station == null ? Source : null;
            }
        }

        public long PositionMillis
        {
            get
            {
                long position = OffsetMillis + (State == "PLAYBACK_STATE_PLAYING" ? (long)(DateTime.UtcNow - StartedAt).TotalMilliseconds : 0);
                TrackInfo track = CurrentTrack;
                return track != null ? Math.Min(position, track.durationSeconds * 1000L) : position;
            }
        }

        public void SetState(string state)
        {
            OffsetMillis = PositionMillis;
            StartedAt = DateTime.UtcNow;
            State = state;
        }

        public void Load(Favorite source, bool fromQueue, int queueIndex)
        {
            Source = source;
            FromQueue = fromQueue;
            QueueIndex = queueIndex;
            OffsetMillis = 0;
            StartedAt = DateTime.UtcNow;
        }
    }

    public partial class Household
    {
        public readonly object Sync = new object();
        public readonly HouseholdConfig Config;
        public readonly List<Player> Players = new List<Player>();
        public readonly List<Group> Groups = new List<Group>();

        public Household(string path)
        {
            Config = JsonConvert.DeserializeObject<HouseholdConfig>(File.ReadAllText(path));
            foreach (SpeakerConfig s in Config.speakers)
                Players.Add(new Player { Name = s.name, Address = s.address, Uuid = s.uuid, FixedVolume = s.fixedVolume, Volume = s.volume, Satellite = s.satellite });
            foreach (SpeakerConfig s in Config.speakers)
            {
                Player player = Player(s.name);
                Group group = s.groupWith == null ? new Group() : Player(s.groupWith).Group;
                if (s.groupWith == null) Groups.Add(group);
                group.Members.Add(player);
                player.Group = group;
            }
        }

        public Player Player(string name) { return Players.First(p => p.Name == name); }
        public Group Group(string name) { lock (Sync) return Groups.FirstOrDefault(g => g.Members.Any(m => m.Name == name)); }
        public Favorite FavoriteByUri(string uri) { return Config.favorites.FirstOrDefault(f => f.uri == uri); }
        public Station Station(string id) { return Config.stations.FirstOrDefault(s => s.id == id); }

        /// <summary>The player joins the group of the coordinator with that UUID.</summary>
        public void Join(Player player, string coordinatorUuid)
        {
            lock (Sync)
            {
                Group target = Groups.FirstOrDefault(g => g.Coordinator.Uuid == coordinatorUuid);
                if (target == null || target == player.Group) return;
                Group before = Leave(player);
                target.Members.Add(player);
                player.Group = target;
                TopologyChanged(new[] { before, target });
            }
        }

        /// <summary>The player leaves its group and stands alone.</summary>
        public void BecomeStandalone(Player player)
        {
            lock (Sync)
            {
                if (player.Group.Members.Count == 1) return;
                Group before = Leave(player);
                var alone = new Group { Members = { player } };
                player.Group = alone;
                Groups.Add(alone);
                TopologyChanged(new[] { before, alone });
            }
        }

        private Group Leave(Player player)
        {
            Group group = player.Group;
            string oldId = group.Id;
            group.Members.Remove(player);
            if (group.Members.Count == 0)
            {
                Groups.Remove(group);
                GroupGone(oldId);
            }
            else if (group.Id != oldId)
                GroupGone(oldId);
            return group;
        }

        /// <summary>Adds a favorite to the household, as the speakers' own app would.</summary>
        public void AddFavorite(Favorite favorite)
        {
            lock (Sync) Config.favorites.Add(favorite);
        }
    }
}
