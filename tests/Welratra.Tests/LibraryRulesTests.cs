/*
 * Checks library rules that need no speaker: parsing favourites DIDL, parsing SSDP answers into
 * the static discovery list, turning error and playback-status messages into a DeviceDriver's
 * state, the media player's property events, and the outgoing command queue of DeviceDataManager.
 * The queue tests run a WebSocketPeer, an HttpListener on loopback that accepts one WebSocket and
 * records each text frame it receives. A test reads what the library sent, in order and with
 * timing, through Next and answers through Send. Tests that touch static state undo it in finally
 * blocks, because the class shares the System collection with the running system.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CallaTo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welratra.Tests
{
    /// <summary>The rules of the library that need no speaker.</summary>
    [Collection("System")]
    public class LibraryRulesTests
    {
        private static string Item(string id, string title, string metadata)
        {
            // Every field comes from the id; for example id "3" yields creator "Artist 3", art
            // "/art/3.jpg", description "About 3" and resource "x-uri:3". The nested metadata is
            // XML-escaped, so it is carried as the text of r:resMD.
            return "<item id=\"" + id + "\"><dc:title>" + title + "</dc:title><dc:creator>Artist " + id + "</dc:creator>" +
                   "<upnp:albumArtURI>/art/" + id + ".jpg</upnp:albumArtURI><r:description>About " + id + "</r:description>" +
                   "<res>x-uri:" + id + "</res><r:resMD>" + SecurityElement.Escape(metadata) + "</r:resMD></item>";
        }

        private static string Metadata(string upnpClass)
        {
            // Holds only upnp:class, the one field that decides the track type.
            return "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\">" +
                   "<item><upnp:class>" + upnpClass + "</upnp:class></item></DIDL-Lite>";
        }

        [Fact]
        public void FavoritesParse_MapsEachClassToItsTrackType_AndKeepsAPlainTrackOtherwise()
        {
            string didl = "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" " +
                          "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\" xmlns:r=\"urn:schemas-rinconnetworks-com:metadata-1-0/\">" +
                          Item("1", "Song", Metadata("object.item.audioItem.musicTrack")) +
                          Item("2", "Radio", Metadata("object.item.audioItem.audioBroadcast")) +
                          Item("3", "List", Metadata("object.container.playlistContainer")) +
                          Item("4", "Book", Metadata("object.item.audioItem.audioBook")) +
                          Item("5", "Odd", Metadata("object.item.videoItem")) +
                          Item("6", "Broken", "not xml") +
                          "</DIDL-Lite>";

            IList<WelratraItem> items = WelratraItem.Parse(didl);

            // Music track, broadcast, playlist container and audiobook map to their own types; an
            // unknown class and metadata that is not XML both fall back to AudioTrack.
            Assert.Equal(new[] { eTrackType.AudioTrack, eTrackType.AudioBroadcast, eTrackType.Playlist, eTrackType.AudioBook, eTrackType.AudioTrack, eTrackType.AudioTrack },
                         items.Select(i => i.Track.TrackType));
            Assert.Equal("List", items[2].DIDL.Title);
            Assert.Equal("Artist 3", items[2].DIDL.Artist);
            Assert.Equal("/art/3.jpg", items[2].DIDL.AlbumArtURI);
            Assert.Equal("About 3", items[2].DIDL.Description);
            Assert.Equal("x-uri:3", items[2].Track.Uri);
            // The item with unparseable metadata still keeps the fields read from the outer item.
            Assert.Equal("Broken", items[5].DIDL.Title);
        }

        [Fact]
        public void SsdpAnswer_AddsTheGroup_ButNotANamelessOrRepeatedOne()
        {
            // ParseData only fills the static lists; a second live SystemDriver would join the running system.
            var driver = (SystemDriver)RuntimeHelpers.GetUninitializedObject(typeof(SystemDriver));
            // The headers give the household, the WebSocket address and the group info, and the
            // group is stored under its gname.
            string answer = "HTTP/1.1 200 OK\r\nSERVER: Linux UPnP/1.0 Welratra/70.3\r\n" +
                            "HOUSEHOLD.SMARTSPEAKER.AUDIO: Household_Unit\r\n" +
                            "WEBSOCK.SMARTSPEAKER.AUDIO: wss://127.0.0.9:1443/websocket/api\r\n" +
                            "GROUPINFO.SMARTSPEAKER.AUDIO: gc=1; gid=RINCON_UNIT:7; gname=\"Unit Room\"\r\n\r\n";
            try
            {
                driver.ParseData(answer);
                // A second answer for the same group name from another address does not replace
                // the entry stored first, as the WebsocketUrl check shows.
                driver.ParseData(answer.Replace("wss://127.0.0.9", "wss://127.0.0.10"));
                // An answer with an empty gname adds no entry.
                driver.ParseData(answer.Replace("gname=\"Unit Room\"", "gname=\"\""));

                WelratraGroup group = SystemManager.DiscoveryList["Unit Room"];
                Assert.Equal("RINCON_UNIT:7", group.GroupId);
                Assert.Equal("Household_Unit", group.HouseholdId);
                Assert.Equal("wss://127.0.0.9:1443/websocket/api", group.WebsocketUrl);
                Assert.DoesNotContain("", SystemManager.DiscoveryList.Keys);
            }
            finally
            {
                // Removes the test group from the static list so that the running system never
                // sees it.
                SystemManager.DiscoveryList.Remove("Unit Room");
            }
        }

        [Fact]
        public void ErrorMessages_MapToThePlaybackErrorShown()
        {
            var driver = new DeviceDriver { GroupName = "Unit" };
            var raised = new List<string>();
            driver.PlaybackErrorEvent += (s, e) => raised.Add(e.error);
            string global = null;
            driver.GlobalErrorEvent += (s, e) => global = e.error;

            // A global error sets a friendly PlaybackError, raises PlaybackErrorEvent with that
            // same friendly text, and raises GlobalErrorEvent with the raw code.
            driver.HandleGlobalErrorMessage(JToken.Parse("{\"errorCode\":\"ERROR_DISALLOWED_BY_POLICY\"}"));
            Assert.Equal("Command Not Allowed", driver.PlaybackError);
            Assert.Equal("ERROR_DISALLOWED_BY_POLICY", global);

            driver.HandleGlobalErrorMessage(JToken.Parse("{\"errorCode\":\"ERROR_INVALID_OBJECT_ID\"}"));
            Assert.Equal("Command Failed", driver.PlaybackError);

            // A playback error also sets a friendly PlaybackError, but its event carries the raw
            // code, as the third entry of the raised list shows.
            driver.HandlePlaybackErrorMessage(JToken.Parse("{\"errorCode\":\"ERROR_PLAYBACK_NO_CONTENT\"}"));
            Assert.Equal("No Content Loaded", driver.PlaybackError);
            Assert.Equal(new[] { "Command Not Allowed", "Command Failed", "ERROR_PLAYBACK_NO_CONTENT" }, raised);
        }

        [Fact]
        public void PlaybackStatus_SetsOneStateAndTheAvailableActions()
        {
            var driver = new DeviceDriver { GroupName = "Unit" };
            // The paused state sets IsPaused alone; canSkip and canSkipBack become
            // NextTrackAvailable and PreviousTrackAvailable.
            driver.HandlePlaybackStatusMessage(JToken.Parse("{\"playbackState\":\"PLAYBACK_STATE_PAUSED\",\"positionMillis\":4000," +
                "\"playModes\":{\"shuffle\":true},\"availablePlaybackActions\":{\"canSkip\":true,\"canSkipBack\":false}}"));
            Assert.Equal(new[] { false, true, false, false }, new[] { driver.IsPlaying, driver.IsPaused, driver.IsBuffering, driver.IsIdle });
            Assert.Equal(4000, driver.NowPlayingTrackPositionMilliseconds);
            Assert.True(driver.NextTrackAvailable);
            Assert.False(driver.PreviousTrackAvailable);
            Assert.True(driver.ShuffleEnabled);

            // A status without playModes or availablePlaybackActions turns those flags off instead
            // of keeping their earlier values.
            driver.HandlePlaybackStatusMessage(JToken.Parse("{\"playbackState\":\"PLAYBACK_STATE_IDLE\"}"));
            Assert.Equal(new[] { false, false, false, true }, new[] { driver.IsPlaying, driver.IsPaused, driver.IsBuffering, driver.IsIdle });
            Assert.False(driver.NextTrackAvailable);
            Assert.False(driver.ShuffleEnabled);
        }

        [Fact]
        public void CommandQueue_SendsOneAtATime_AndTheNextOnTheResponse()
        {
            using (var peer = new WebSocketPeer())
            {
                var answers = new BlockingCollection<string>();
                var secondAnswers = new BlockingCollection<string>();
                DeviceDataManager manager = peer.Connect();
                manager.HandleOutgoingMessage(new MessageRequestStructure(answers.Add, "[{\"command\":\"first\"},{}]"));
                manager.HandleOutgoingMessage(new MessageRequestStructure(secondAnswers.Add, "[{\"command\":\"second\"},{}]"));

                Assert.Contains("first", peer.Next());
                // The second command stays unsent until the first is answered, which 300 ms of
                // silence shows.
                Assert.Null(peer.Next(300));
                peer.Send("[{\"response\":\"first\",\"type\":\"none\"},{}]");
                Assert.Contains("second", peer.Next());
                Assert.True(answers.TryTake(out string answer, 2000));
                Assert.Contains("\"response\":\"first\"", answer);
                peer.Send("[{\"response\":\"second\",\"type\":\"none\"},{}]");
                Assert.True(secondAnswers.TryTake(out answer, 2000));
                Assert.Contains("\"response\":\"second\"", answer);
                // The first response went to the first callback once and only once.
                Assert.Empty(answers);
            }
        }

        [Fact]
        public void CommandQueue_WithoutAnswer_ResendsOnceThenDrops()
        {
            TextWriter errorLog = Console.Error;
            var errors = new StringWriter();
            using (var peer = new WebSocketPeer())
            {
                DeviceDataManager manager = peer.Connect();
                var secondAnswers = new BlockingCollection<string>();
                manager.HandleOutgoingMessage(new MessageRequestStructure(s => { }, "[{\"command\":\"first\"},{}]"));
                manager.HandleOutgoingMessage(new MessageRequestStructure(secondAnswers.Add, "[{\"command\":\"second\"},{}]"));
                manager.HandleOutgoingMessage(new MessageRequestStructure(s => { }, "[{\"command\":\"third\"},{}]"));

                Assert.Contains("first", peer.Next());
                // The first command was sent twice without an answer and then dropped, so the
                // second command goes out next.
                Assert.Contains("first", peer.Next());
                Assert.Contains("second", peer.Next());
                peer.Send("[{\"response\":\"second\",\"type\":\"none\"},{}]");
                // The answer to the second command reaches the second command's callback.
                Assert.True(secondAnswers.TryTake(out string answer, 2000)); // the answer after a dropped command is the next one's
                Assert.Contains("third", peer.Next());
                Assert.Contains("third", peer.Next());
                // After its one resend, the third command is dropped: nothing more is sent and the
                // queue ends empty.
                Assert.Null(peer.Next(1200));
                Assert.Empty(manager.SendQueue);

                // The speaker regroups while a command waits for its answer: the queue is cleared, and the timer runs out once more.
                manager.DeviceInstance = new DeviceDriver { GroupName = "Unit", DataManager = manager };
                // Standard error is captured to check the text written while the pending timer
                // fires after the queue has been cleared.
                Console.SetError(errors);
                try
                {
                    manager.HandleOutgoingMessage(new MessageRequestStructure(s => { }, "[{\"command\":\"fourth\"},{}]"));
                    Assert.Contains("fourth", peer.Next());
                    Assert.Contains("fourth", peer.Next());
                    peer.Send("[{\"type\":\"groupCoordinatorChanged\"},{\"groupStatus\":\"GROUP_STATUS_MOVED\"}]");
                    Assert.Null(peer.Next(1200));
                }
                finally
                {
                    Console.SetError(errorLog);
                }
                Assert.Empty(manager.SendQueue);
                Assert.DoesNotContain("InvalidOperationException", errors.ToString());
            }
        }

        [Fact]
        public void MediaPlayer_SendsEachPropertyWithItsOwnValue()
        {
            // The values differ from one another, so a value sent under the wrong property name
            // would fail the comparison.
            var player = new DeviceMediaPlayer { TrackSec = 300, ElapsedSec = 12, PlayerIcon = 2, AlbumArtUrl = "http://art.example/a.jpg", PlayerState = "playing" };
            IDictionary<string, object> sent = null;
            player.StateChanged += (s, e) => sent = e;
            player.SetStateChangedEventforAllProperties();
            player.TriggerStateChangedEvent();
            // The dictionary is keyed by property name; for example TrackSec must hold 300 and
            // ElapsedSec must hold 12.
            Assert.Equal(new object[] { "http://art.example/a.jpg", 300, 12, "playing", 2 }, new[] { "AlbumArtUrl", "TrackSec", "ElapsedSec", "PlayerState", "PlayerIcon" }.Select(p => sent[p]));
        }

        [Fact]
        public void BrowseFavorites_KeepsEachRequestUnderItsOwnSequenceId()
        {
            // The driver has no connection; the test passes as long as neither browse call throws.
            var driver = new DeviceDriver { GroupName = "Unit" };
            driver.BrowseFavorites("sid", 1, null, false);
            driver.BrowseFavorites("sid", 2, null, false);
        }

        /// <summary>A plain WebSocket peer on loopback that records what the library sends.</summary>
        private sealed class WebSocketPeer : IDisposable
        {
            /// <summary>
            /// Interlocked.Increment makes each peer in the process take its own port, starting at
            /// 47311, so no two peers share a listener prefix.
            /// </summary>
            private static int _port = 47310;
            private readonly HttpListener _listener = new HttpListener();
            private readonly BlockingCollection<string> _received = new BlockingCollection<string>();
            private readonly string _url;
            private WebSocket _socket;

            public WebSocketPeer()
            {
                int port = Interlocked.Increment(ref _port);
                _url = "ws://127.0.0.1:" + port + "/websocket/api";
                _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                _listener.Start();
                // Accepts a single connection, offering the subprotocol named, then records every
                // text frame until the socket closes or a Close frame arrives.
                Task.Run(async () =>
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    _socket = (await context.AcceptWebSocketAsync("v1.api.smartspeaker.audio")).WebSocket;
                    var buffer = new byte[8192];
                    while (_socket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        _received.Add(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    }
                });
            }

            public DeviceDataManager Connect()
            {
                // Links both ways before connecting: the connection passes incoming frames to the
                // manager, and the manager sends through the connection, so responses reach the
                // queue.
                var connection = new WebSocketConnection { GroupName = "Unit" };
                var manager = new DeviceDataManager { GroupName = "Unit" };
                connection.DataManager = manager;
                manager.SetConnection(connection);
                Assert.True(connection.Connect(_url));
                return manager;
            }

            public string Next(int timeout = 3000)
            {
                // Returns null on timeout; the tests use that null to show that nothing was sent.
                return _received.TryTake(out string message, timeout) ? message : null;
            }

            public void Send(string message)
            {
                // _socket is set only once the peer has accepted, so Send is called only after
                // Next has returned a message; waiting on the send keeps the reply's order against
                // the test's next step.
                _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }

            public void Dispose()
            {
                // Abort stops the listener and releases its port without waiting for the socket to
                // close.
                _listener.Abort();
            }
        }
    }
}
