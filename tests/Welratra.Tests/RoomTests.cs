/*
 * Drives the room-level DEVICE module end to end against a shared household: each test sends a
 * command line through the fixture, then polls the module's output signals and the speaker-side
 * Group until both agree. Helpers find a group's list number, select a group and wait for its
 * echo, and carry JSON-RPC traffic over FROM_MEDIA_PLAYER and TO_MEDIA_PLAYER. Rpc and Panel drain
 * the fixture's output list, so each of them sees only lines produced since the last drain. The
 * last tests build JoinUI and DeviceDriver objects by hand to check rules without a connected
 * group.
 */
using System.Linq;
using System.Reflection;
using CallaTo;
using Newtonsoft.Json.Linq;
using Welratra.Speaker;
using Xunit;

namespace Welratra.Tests
{
    /// <summary>The Device Engine's jobs, JoinUI and the station lookup, and the rules they rest on.</summary>
    [Collection("System")]
    public class RoomTests
    {
        /// <summary>
        /// Speaker-side state string for a playing group; the paused and idle states are written
        /// out where they are used.
        /// </summary>
        private const string Playing = "PLAYBACK_STATE_PLAYING";
        /// <summary>
        /// One fixture instance is shared by every class in the System collection, so groups,
        /// favorites, volumes and queue positions carry over between tests.
        /// </summary>
        private readonly SystemFixture _system;

        public RoomTests(SystemFixture system) { _system = system; }

        /// <summary>
        /// Text signals come back wrapped in double quotes, which is why the comparisons below add
        /// them.
        /// </summary>
        private string Out(string signal) { return _system.Out("DEVICE", signal); }

        /// <summary>
        /// Fails the test if the condition has not held by the timeout, 10 s by default.
        /// </summary>
        private static void Wait(System.Func<bool> condition, int timeoutMs = 10000)
        {
            Assert.True(SystemFixture.WaitFor(condition, timeoutMs));
        }

        /// <summary>Waits for the room's feedback. The module copies the driver's state from more than one thread, so a
        /// late copy can leave a flag behind the speaker until its next event; selecting the group again reads it afresh.</summary>
        private void WaitForFeedback(string player, System.Func<bool> condition)
        {
            // A short 3 s poll comes first; on a miss the group is selected again and then the
            // normal 10 s wait applies, so a lagging flag costs one reselect.
            if (!SystemFixture.WaitFor(condition, 3000)) Select(player);
            Wait(condition);
        }

        /// <summary>The number of a group in the room's GROUPNAMES list, from 1.</summary>
        private int GroupNumber(string group)
        {
            // Only positions 1 to 4 are checked, and First throws if the name is not among them,
            // failing the test. Example: if GROUPNAMES[3] reads "Office" in quotes,
            // GroupNumber("Office") is 3.
            return Enumerable.Range(1, 4).First(i => Out("GROUPNAMES[" + i + "]") == "\"" + group + "\"");
        }

        /// <summary>Selects the room's group by a player's name; answers that group on the speaker side.</summary>
        private Group Select(string player)
        {
            _system.In("DEVICE GROUPNAMESELECT " + player);
            Group group = _system.Household.Group(player);
            // The command takes a player's name but the echo is the group's name, for example
            // Kitchen gives "Living Room + Kitchen", so the wait compares against the household
            // group's Name.
            Wait(() => Out("SELECTEDGROUPNAME") == "\"" + group.Name + "\"");
            return group;
        }

        /// <summary>Sends one JSON-RPC request on FROM_MEDIA_PLAYER; answers the reply that TO_MEDIA_PLAYER gives.</summary>
        private JObject Rpc(int id, string method, string parameters)
        {
            // Drains earlier outputs first so that a stale reply carrying the same id cannot be
            // matched.
            _system.TakeOutputs();
            _system.In("DEVICE FROM_MEDIA_PLAYER {\"jsonrpc\":\"2.0\",\"id\":" + id + ",\"method\":\"" + method + "\",\"params\":" + parameters + "}");
            // The reply is read at once with no wait, so it must already be in the outputs when In
            // returns, or First throws. The int? cast makes notifications, which carry no id,
            // compare as null instead of throwing.
            return Panel().First(m => (int?)m["id"] == id);
        }

        private JObject[] Panel()
        {
            const string prefix = "DEVICE.TO_MEDIA_PLAYER = \"";
            // Keeps only TO_MEDIA_PLAYER lines, strips the prefix, drops the last character as the
            // closing quote and parses the rest.
            return _system.TakeOutputs().Where(l => l.StartsWith(prefix)).Select(l => JObject.Parse(l.Substring(prefix.Length, l.Length - prefix.Length - 1))).ToArray();
        }

        [Fact]
        public void SelectGroup_ByNumberButtonOrPlayerName()
        {
            // The three ways to select a group are a 1-based list number, the SELECTGROUP[n]
            // button, and any member player's name. The numbers come from GroupNumber because the
            // list order is not fixed here.
            int office = GroupNumber("Office");
            _system.In("DEVICE GROUPSELECT " + office);
            Wait(() => Out("SELECTEDGROUPNAME") == "\"Office\"" && Out("SELECTEDGROUP_FB") == office.ToString());
            // A selection also has to refresh VOLUME_LEVEL_FB from the newly selected group's
            // volume.
            Wait(() => Out("VOLUME_LEVEL_FB") == _system.Household.Group("Office").Volume.ToString());

            int patio = GroupNumber("Patio");
            _system.In("DEVICE SELECTGROUP[" + patio + "]");
            Wait(() => Out("SELECTEDGROUPNAME") == "\"Patio\"" && Out("SELECTEDGROUP_FB") == patio.ToString() && Out("ISFIXED_FB") == "1");

            int livingRoom = GroupNumber("Living Room + Kitchen");
            _system.In("DEVICE GROUPNAMESELECT Kitchen");
            Wait(() => Out("SELECTEDGROUPNAME") == "\"Living Room + Kitchen\"" && Out("SELECTEDGROUP_FB") == livingRoom.ToString());

            // Number 9 is past the four groups and the name is empty, so all three commands are
            // ignored and Kitchen's group stays selected. The check runs once with no wait, since
            // nothing is expected to change.
            _system.In("DEVICE GROUPSELECT 9");
            _system.In("DEVICE SELECTGROUP[9]");
            _system.In("DEVICE GROUPNAMESELECT");
            Assert.Equal("\"Living Room + Kitchen\"", Out("SELECTEDGROUPNAME"));
        }

        [Fact]
        public void Transport_ReachesTheSpeakerAndComesBack()
        {
            Group office = Select("Office");
            _system.In("DEVICE FAVORITENAMESELECT Road Trip");
            Wait(() => office.FromQueue && office.State == Playing);
            WaitForFeedback("Office", () => Out("ISPLAYING_FB") == "1" && Out("NEXTTRACKAVAILABLE_FB") == "1");
            // The starting queue index is read back rather than assumed, so the later steps
            // compare against it.
            int first = office.QueueIndex;

            _system.In("DEVICE NEXTTRACK");
            Wait(() => office.QueueIndex == first + 1);
            WaitForFeedback("Office", () => Out("PREVIOUSTRACKAVAILABLE_FB") == "1");
            _system.In("DEVICE PAUSE");
            Wait(() => office.State == "PLAYBACK_STATE_PAUSED" && Out("ISPAUSED_FB") == "1" && Out("ISPLAYING_FB") == "0");
            _system.In("DEVICE PLAY");
            Wait(() => office.State == Playing && Out("ISPLAYING_FB") == "1" && Out("ISPAUSED_FB") == "0");
            _system.In("DEVICE PREVIOUSTRACK");
            Wait(() => office.QueueIndex == first);
            // Back at the starting index, previous is reported unavailable, so Road Trip started
            // at the queue's first track.
            WaitForFeedback("Office", () => Out("PREVIOUSTRACKAVAILABLE_FB") == "0");
        }

        [Fact]
        public void Volume_SetStepAndMute_ButNotOnAFixedGroup()
        {
            Group office = Select("Office");
            _system.In("DEVICE VOLUMELEVEL 35");
            Wait(() => office.Volume == 35 && Out("VOLUME_LEVEL_FB") == "35");
            _system.In("DEVICE VOLUMEUP");
            // On this group VOLUMEUP steps by 4, taking 35 to 39, and VOLUMEDOWN steps back to 35.
            Wait(() => office.Volume == 39 && Out("VOLUME_LEVEL_FB") == "39");
            _system.In("DEVICE VOLUMEDOWN");
            Wait(() => office.Volume == 35 && Out("VOLUME_LEVEL_FB") == "35");
            // A level of 150 is out of range and ignored; the assert after MUTE confirms the
            // volume is still 35 and that muting leaves the level alone.
            _system.In("DEVICE VOLUMELEVEL 150");
            _system.In("DEVICE MUTE");
            Wait(() => office.Muted && Out("ISMUTED_FB") == "1");
            Assert.Equal(35, office.Volume);
            _system.In("DEVICE UNMUTE");
            Wait(() => !office.Muted && Out("ISMUTED_FB") == "0");

            Group patio = Select("Patio");
            Wait(() => Out("ISFIXED_FB") == "1");
            _system.In("DEVICE VOLUMELEVEL 20");
            _system.In("DEVICE VOLUMEUP");
            _system.In("DEVICE MUTE");
            Wait(() => patio.Muted);
            // Patio is a fixed-volume group, so the level and step commands are dropped and its
            // volume stays 100, while MUTE still reaches the speaker.
            Assert.Equal(100, patio.Volume);
            // Leaves Patio unmuted for the tests that share the fixture afterwards.
            _system.In("DEVICE UNMUTE");
        }

        [Fact]
        public void Favorites_TrackStationAndPlaylist_ByNumberButtonOrName()
        {
            Group office = Select("Office");
            _system.In("DEVICE FAVORITESELECT 1");
            // Favorite 1 is a single track played directly, not from the queue. The
            // selected-favorite signals echo its title, description, relative art path and 1-based
            // number.
            Wait(() => office.Source != null && office.Source.title == "So What" && !office.FromQueue && office.State == Playing);
            Assert.Equal("\"So What\"", Out("SELECTEDFAVORITENAME"));
            Assert.Equal("\"Track\"", Out("SELECTEDFAVORITEDESCRIPTION"));
            Assert.Equal("\"/art/so-what.jpg\"", Out("SELECTEDFAVORITEIMAGEURL"));
            Assert.Equal("1", Out("SELECTEDFAVORITE_FB"));

            _system.In("DEVICE SELECTFAVORITE[2]");
            Wait(() => office.Source != null && office.Source.station == "s1001" && office.State == Playing);
            Assert.Equal("2", Out("SELECTEDFAVORITE_FB"));

            // A partial name is enough: "Road" selects Road Trip, a playlist played through the
            // queue that starts at Blue in Green.
            _system.In("DEVICE FAVORITENAMESELECT Road");
            Wait(() => office.FromQueue && office.State == Playing && office.CurrentTrack.title == "Blue in Green");
            Assert.Equal("\"Road Trip\"", Out("SELECTEDFAVORITENAME"));
        }

        [Fact]
        public void NowPlaying_MetadataArtAndProgress()
        {
            Select("Office");
            _system.In("DEVICE FAVORITESELECT 1");
            Wait(() => Out("NOWPLAYINGTRACKNAME") == "\"So What\"" && Out("NOWPLAYINGARTIST") == "\"Miles Davis\"" && Out("NOWPLAYINGALBUM") == "\"Kind of Blue\"");
            // The favorite's art is a relative path, and NOWPLAYINGIMAGEURL prefixes it with the
            // playing player's host and port; 545 is the length in seconds, also sent as text on
            // the next signal.
            Wait(() => Out("NOWPLAYINGIMAGEURL") == "\"http://127.0.0.4:1400/art/so-what.jpg\"" && Out("NOWPLAYINGLENGTHSECONDS") == "545");
            Assert.Equal("\"545\"", Out("NOWPLAYINGLENGTHSECONDS__DOLLAR__"));
            Assert.Equal("\"Kind of Blue\"", Out("NOWPLAYINGINFO[3]"));
            // Shows that progress is running: once the position reaches 2 s, the gauge has moved
            // above 0.
            Wait(() => int.Parse(Out("NOWPLAYINGPOSITIONSECONDS")) >= 2 && int.Parse(Out("NOWPLAYINGPOSITIONGAUGE")) > 0);

            _system.In("DEVICE FAVORITESELECT 2");
            Wait(() => Out("NOWPLAYINGSTATIONNAME") == "\"Jazz Radio 24/7\"" && Out("NOWPLAYINGINFO[5]") == "\"Welratra Radio\"");
            // For a station, the artist signal carries the station's description and the track
            // name carries the favorite's title.
            Wait(() => Out("NOWPLAYINGARTIST") == "\"Late night standards\"" && Out("NOWPLAYINGTRACKNAME") == "\"Jazz Radio\"");
        }

        [Fact]
        public void PlaybackError_ShownThenClearedAfterThreeSeconds()
        {
            Group den = Select("Den");
            Wait(() => Out("ISIDLE_FB") == "1");
            _system.In("DEVICE PLAY");
            Wait(() => Out("PLAYBACKERROR") == "\"No Content Loaded\"");
            Assert.Equal("PLAYBACK_STATE_IDLE", den.State);
            // Den has nothing loaded, so PLAY leaves it idle and raises the error text; the text
            // must then clear on its own, and the 5 s limit leaves margin over the 3 s clear.
            Wait(() => Out("PLAYBACKERROR") == "\"\"", 5000);
        }

        [Fact]
        public void TouchPanel_MenuPlayerAndEvents()
        {
            Group office = Select("Office");
            string menu = (string)Rpc(1, "MediaPlayer-00.GetMenu", "{\"uuid\":\"panel-1\"}")["result"]["instanceName"];
            // Calling GetMenu twice with the same panel uuid must return the same instance name,
            // and later menu calls are addressed as that name plus ".Method".
            Assert.Equal(menu, (string)Rpc(2, "MediaPlayer-00.GetMenu", "{\"uuid\":\"panel-1\"}")["result"]["instanceName"]);

            _system.TakeOutputs();
            // Sent without Rpc so that the whole batch is kept: GetData yields both its reply,
            // with the favorites as items, and a BusyChanged notification.
            _system.In("DEVICE FROM_MEDIA_PLAYER {\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"" + menu + ".GetData\",\"params\":{\"count\":5,\"item\":1}}");
            JObject[] panel = Panel();
            JToken items = panel.First(m => (int?)m["id"] == 3)["result"];
            Assert.Equal(new[] { "So What", "Jazz Radio", "Road Trip" }, items.Select(i => (string)i["L1"]).Take(3));
            Assert.Equal("http://127.0.0.4:1400/art/so-what.jpg", (string)items[0]["URL"]);
            Assert.Contains(panel, m => (string)m["method"] == menu + ".BusyChanged");

            Assert.True((bool)Rpc(4, menu + ".Select", "{\"item\":1}")["result"]);
            Wait(() => office.Source != null && office.Source.title == "So What" && office.State == Playing);
            // Find returns the 1-based position of the match: "Ro" finds Road Trip, item 3.
            Assert.Equal(3, (int)Rpc(5, menu + ".Find", "{\"query\":\"Ro\"}")["result"]["item"]);
            // At the top level Back has nowhere to go and returns false.
            Assert.False((bool)Rpc(6, menu + ".Back", "{}")["result"]);
            Assert.True((bool)Rpc(7, menu + ".QuickList", "{}")["result"]);
            Assert.True((bool)Rpc(8, menu + ".Reset", "{}")["result"]);

            Wait(() => Out("ISPLAYING_FB") == "1");
            Rpc(9, "MediaPlayer-00.Pause", "{}");
            Wait(() => office.State == "PLAYBACK_STATE_PAUSED" && Out("ISPAUSED_FB") == "1");
            Assert.True((bool)Rpc(10, "MediaPlayer-00.Play", "{}")["result"]);
            Wait(() => office.State == Playing);
            // The StateChanged notification can arrive after Play's reply has been drained, so
            // lines already waiting are joined with those WaitForPanel gathers.
            Assert.Contains(Panel().Concat(WaitForPanel()), m => (string)m["method"] == "MediaPlayer-00.StateChanged" && (string)m["params"]["PlayerState"] == "playing");

            Rpc(12, menu + ".Select", "{\"item\":3}");
            Wait(() => office.FromQueue && office.State == Playing);
            WaitForFeedback("Office", () => Out("NEXTTRACKAVAILABLE_FB") == "1");
            int first = office.QueueIndex;
            Assert.True((bool)Rpc(13, "MediaPlayer-00.NextTrack", "{}")["result"]);
            Wait(() => office.QueueIndex == first + 1);
            WaitForFeedback("Office", () => Out("PREVIOUSTRACKAVAILABLE_FB") == "1");
            Assert.True((bool)Rpc(14, "MediaPlayer-00.PreviousTrack", "{}")["result"]);
            Wait(() => office.QueueIndex == first);

            // -32601 is the JSON-RPC method-not-found code.
            Assert.Equal(-32601, (int)Rpc(11, "MediaPlayer-00.NoSuchThing", "{}")["error"]["code"]);
            _system.In("DEVICE FROM_MEDIA_PLAYER not json");
            // Text that is not JSON gets exactly one error reply, with the JSON-RPC parse-error
            // code; Rpc can't be used because that reply carries no request id.
            Assert.Equal(-32700, (int)Panel().Single(m => m["error"] != null)["error"]["code"]);
        }

        private JObject[] WaitForPanel()
        {
            JObject[] panel = new JObject[0];
            // Each Panel call drains the outputs, so the results are kept across polls until a
            // playing StateChanged shows up or 5 s pass. The ?. lets messages without params go
            // through without throwing, and whatever was gathered is returned either way.
            SystemFixture.WaitFor(() => (panel = panel.Concat(Panel()).ToArray()).Any(m => (string)m["params"]?["PlayerState"] == "playing"), 5000);
            return panel;
        }

        [Fact]
        public void Offline_StatusMessageThenReconnect()
        {
            Select("Office");
            _system.TakeOutputs();
            DeviceControl office = SystemManager.GetStaticGroupDeviceControl("Office");
            _system.Household.DropApiConnections(_system.Household.Player("Office"));
            Wait(() => office.deviceDriverInstance.OfflineState);
            // After the speaker side closes its connections the driver must go offline, then come
            // back and reconnect its WebSocket within 15 s.
            Wait(() => !office.deviceDriverInstance.OfflineState && office.deviceConnectionInstance.WebSocket.Connected, 15000);
            JObject[] messages = Panel().Where(m => (string)m["method"] == "MediaPlayer-00.StatusMsgChanged").ToArray();
            Assert.Equal("Offline. Trying to reconnect...", (string)messages[0]["params"]["text"]);
            // There must be exactly two status messages, in this order: one shown with the offline
            // text, then one hidden on reconnect.
            Assert.Equal(new[] { true, false }, messages.Select(m => (bool)m["params"]["show"]));
        }

        [Fact]
        public void JoinUI_DoesTheRoomJobsFromACaller()
        {
            JoinUI join = _system.JoinUI;
            Assert.Equal(4, join.NumberOfGroups);
            Assert.Equal(SystemManager.FavoritesList.Count, join.NumberOfFavorites);
            Assert.Equal("So What", join.ListOfFavorites[0]);
            // JoinUI was created before the system started and still sees all four groups and
            // every favorite. Group numbers are 1-based indexes into ListOfGroupNames.
            int livingRoom = System.Array.IndexOf(join.ListOfGroupNames, "Living Room + Kitchen") + 1;
            join.SetPlayer(livingRoom);
            Assert.Equal(livingRoom, join.SelectedGroup);
            Assert.Equal("Living Room + Kitchen", join.GroupName);

            Group group = _system.Household.Group("Living Room");
            join.SetVolumeLevel(27);
            Wait(() => group.Volume == 27 && join.VolumeLevel == 27);
            join.PlayFavorite(1);
            Wait(() => group.Source != null && group.Source.title == "So What" && group.State == Playing);
            // JoinUI reports play and pause state as the strings "True" and "False", not as bools.
            Wait(() => join.IsPlaying == "True" && join.NowPlayingArtist == "Miles Davis");
            Assert.Equal("So What", join.FavoriteName);
            join.Pause();
            Wait(() => group.State == "PLAYBACK_STATE_PAUSED" && join.IsPaused == "True");
            int favoriteShown = 0;
            // The counter would catch any replay: an unknown favorite name must not raise
            // FavoriteInfoUpdate.
            join.FavoriteInfoUpdate = () => favoriteShown++;
            join.PlayFavoriteByName("No such favorite"); // not found: the favorite played before is not played again
            Assert.Equal(0, favoriteShown);

            // Each selection is made twice; the handler counts below check that switching and
            // reselecting leave exactly one subscription on the current driver and none on the
            // previous one.
            join.SetGroupByName("Office");
            join.SetGroupByName("Office");
            join.SetPlayerByName("Den");
            join.SetPlayerByName("Den");
            Assert.Equal("Den", join.GroupName);
            int den = System.Array.IndexOf(join.ListOfGroupNames, "Den") + 1;
            Assert.Equal(den, join.SelectedGroup);
            // Record.Exception swallows whatever SetPlayer(9) throws; the selection has to stay on
            // Den.
            Record.Exception(() => join.SetPlayer(9)); // there is no group 9: nothing is selected
            Assert.Equal(den, join.SelectedGroup);
            Assert.Equal(0, Handlers(SystemManager.GetStaticGroupDeviceControl("Office").deviceDriverInstance, join));
            Assert.Equal(1, Handlers(SystemManager.GetStaticGroupDeviceControl("Den").deviceDriverInstance, join));
        }

        /// <summary>How many of the driver's volume event handlers belong to the caller.</summary>
        private static int Handlers(DeviceDriver driver, object caller)
        {
            // Reads the private backing field of the driver's volume event by reflection; it is
            // null when nothing has subscribed.
            var handlers = (System.Delegate)typeof(DeviceDriver).GetField("_groupVolumeChangeEvent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(driver);
            // Only delegates whose Target is the caller are counted, so other subscribers don't
            // affect the result.
            return handlers == null ? 0 : handlers.GetInvocationList().Count(h => h.Target == caller);
        }

        [Fact]
        public void StationMetadata_SetsTheTrackName()
        {
            DeviceDriver den = SystemManager.GetStaticGroupDeviceControl("Den").deviceDriverInstance;
            // Called by station id directly on Den's driver; the track name becomes the station's
            // name.
            den.GetNowPlayingMetadata("s1001");
            Wait(() => den.NowPlayingTrackName == "Jazz Radio 24/7");
        }

        [Fact]
        public void Rules_MenuSelectOutOfRange_AndFindFromTheStart()
        {
            Group den = Select("Den");
            Favorite source = den.Source;
            string state = den.State;
            string menu = (string)Rpc(20, "MediaPlayer-00.GetMenu", "{\"uuid\":\"panel-2\"}")["result"]["instanceName"];
            Assert.False((bool)Rpc(21, menu + ".Select", "{\"item\":0}")["result"]);
            // Item 0 and Count + 1 lie just outside the valid range of 1 to Count; both return
            // false and leave Den's source and state untouched.
            Assert.False((bool)Rpc(22, menu + ".Select", "{\"item\":" + (SystemManager.FavoritesList.Count + 1) + "}")["result"]);
            Assert.Equal(source, den.Source);
            Assert.Equal(state, den.State);
            Assert.Equal(2, (int)Rpc(23, menu + ".Find", "{\"query\":\"Jazz\"}")["result"]["item"]);
            // Find matches from the start of a name: "Jazz" finds item 2, but "Radio" gives -1
            // even though it appears inside "Jazz Radio".
            Assert.Equal(-1, (int)Rpc(24, menu + ".Find", "{\"query\":\"Radio\"}")["result"]["item"]);
        }

        [Fact]
        public void Rules_JoinUI_RefusesSkipsOnAnEmptyOrIHeartTrack()
        {
            var join = new JoinUI();
            // A bare JoinUI with an unconnected driver: an empty track name makes NextTrack refuse
            // and set PlaybackError.
            join.DeviceInstance = new DeviceDriver { NowPlayingTrackName = "", NowPlayingImageURL = "" };
            join.NextTrack();
            Assert.Equal("Command Not Allowed", join.DeviceInstance.PlaybackError);

            // An image URL on the host named in the test's title also makes a skip refuse, here
            // PreviousTrack.
            join.DeviceInstance = new DeviceDriver { NowPlayingTrackName = "Song", NowPlayingImageURL = "http://cdn.iheart.example/a.jpg" };
            join.PreviousTrack();
            Assert.Equal("Command Not Allowed", join.DeviceInstance.PlaybackError);

            join.DeviceInstance = new DeviceDriver { NowPlayingTrackName = "Song", NowPlayingImageURL = "http://art.example/a.jpg", NowPlayingProviderName = "Library" };
            join.NextTrack();
            join.PreviousTrack();
            // With an ordinary track both skips pass and PlaybackError stays empty.
            Assert.Equal("", join.DeviceInstance.PlaybackError);
        }

        [Fact]
        public void Rules_JoinUI_WithoutAGroupIgnoresFavorites_AndAPositionPastTheEndFillsTheGauge()
        {
            var join = new JoinUI();
            join.PlayFavorite(1);
            join.PlayFavoriteByName("So What");
            // With no DeviceInstance set, both favorite calls do nothing and FavoriteName stays
            // null.
            Assert.Null(join.FavoriteName);

            join.DeviceInstance = new DeviceDriver { NowPlayingTrackPositionMilliseconds = 20000 };
            join.NowPlayingTrackLengthSeconds = 10; // the track changed before its metadata came
            join.GetPlaybackStatus();
            // A position of 20000 ms is 20 s against a 10 s length, or 200 %; the gauge stops at
            // 65535, the 16-bit full scale.
            Assert.Equal(65535, join.NowPlayingTrackPositionGauge);
        }

        [Fact]
        public void Rules_FavoritePath_AlbumGoesThroughTheQueue_TrackDirectly()
        {
            Group den = _system.Household.Group("Den");
            DeviceDriver driver = SystemManager.GetStaticGroupDeviceControl("Den").deviceDriverInstance;
            // A favorite whose DIDL-Lite class is a music album goes through the queue, starting
            // at Blue in Green.
            driver.PlayFavorite(new WelratraItem { Track = new WelratraTrack { Uri = "x-welratra-playlist:road-trip", MetaData = "<DIDL-Lite><item><upnp:class>object.container.album.musicAlbum</upnp:class></item></DIDL-Lite>" } });
            Wait(() => den.FromQueue && den.State == Playing && den.CurrentTrack.title == "Blue in Green");

            // A music-track class plays directly, so FromQueue is false.
            driver.PlayFavorite(new WelratraItem { Track = new WelratraTrack { Uri = "x-welratra-track:so-what", MetaData = "<DIDL-Lite><item><upnp:class>object.item.audioItem.musicTrack</upnp:class></item></DIDL-Lite>" } });
            Wait(() => !den.FromQueue && den.Source != null && den.Source.title == "So What" && den.State == Playing);
        }
    }
}
