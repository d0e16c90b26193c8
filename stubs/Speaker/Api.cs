// Stand-in for the Welratra speakers (see README): the secure WebSocket control API on <address>:1443.
// A message is [header, body]; each command gets one response at once, and the group's subscribers get
// events as its state changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Welratra.Speaker
{
    public class ApiSession
    {
        public Player Player;
        public WebSocket Socket;
        public readonly HashSet<string> Subscriptions = new HashSet<string>(); // "namespace|groupId"
    }

    public partial class Household
    {
        private const string Protocol = "v1.api.smartspeaker.audio";
        private readonly List<ApiSession> _sessions = new List<ApiSession>();
        private X509Certificate2 _certificate;

        private void StartApi(Player player)
        {
            if (_certificate == null)
            {
                using (RSA key = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=welratra-speaker", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
                    _certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
            Listen(new IPEndPoint(IPAddress.Parse(player.Address), 1443), client => ServeApi(player, client));
        }

        private async Task ServeApi(Player player, TcpClient client)
        {
            var tls = new SslStream(client.GetStream());
            await tls.AuthenticateAsServerAsync(_certificate);
            Dictionary<string, string> headers = ReadHead(tls, out string requestLine);
            string key;
            // The upgrade is granted on the path and the Sec-WebSocket-Key alone. The Upgrade,
            // Connection and Sec-WebSocket-Version headers are not checked, whereas RFC 6455 has a
            // server that does not support the requested version answer 426 instead of switching.
            if (!requestLine.Contains("/websocket/api") || !headers.TryGetValue("sec-websocket-key", out key))
            {
                Write(tls, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                client.Close();
                return;
            }
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            // Sec-WebSocket-Protocol is sent back whether or not the client offered it. Under RFC
            // 6455 a server names only a subprotocol the client proposed, and leaves the header
            // out when it agrees to none.
            Write(tls, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept +
                       "\r\nSec-WebSocket-Protocol: " + Protocol + "\r\n\r\n");
            var session = new ApiSession
            {
                Player = player,
                Socket = WebSocket.CreateFromStream(tls, new WebSocketCreationOptions { IsServer = true, SubProtocol = Protocol, KeepAliveInterval = TimeSpan.Zero })
            };
            lock (Sync) _sessions.Add(session);
            var buffer = new byte[65536];
            try
            {
                while (session.Socket.State == WebSocketState.Open)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await session.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    // A Close frame from the client ends the loop, and the TCP connection is then
                    // closed with no Close frame sent in reply. RFC 6455 has an endpoint that
                    // receives Close answer with its own Close frame, so here the client's close
                    // handshake ends with the connection dropping.
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    lock (Sync) Command(session, Encoding.UTF8.GetString(message.ToArray()));
                }
            }
            catch (Exception) { }
            lock (Sync) _sessions.Remove(session);
            client.Close();
        }

        /// <summary>Closes every API connection to the player, as a speaker that restarts does.</summary>
        public void DropApiConnections(Player player)
        {
            List<ApiSession> dropped;
            lock (Sync) dropped = _sessions.Where(s => s.Player == player).ToList();
            foreach (ApiSession session in dropped)
            {
                try { session.Socket.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "restarting", CancellationToken.None).Wait(1000); }
                catch (Exception) { }
            }
        }

        private void Command(ApiSession session, string text)
        {
            JObject header, body;
            try
            {
                JArray message = JArray.Parse(text);
                header = (JObject)message[0];
                body = message.Count > 1 ? (message[1] as JObject ?? new JObject()) : new JObject();
            }
            catch (Exception)
            {
                Send(session, new JObject { ["response"] = "", ["type"] = "globalError" }, new JObject { ["errorCode"] = "ERROR_INVALID_SYNTAX" });
                return;
            }
            string ns = (string)header["namespace"];
            string command = (string)header["command"];
            var response = new JObject { ["namespace"] = ns, ["response"] = command, ["householdId"] = header["householdId"], ["groupId"] = header["groupId"], ["success"] = true, ["type"] = "none" };
            Group group = Groups.FirstOrDefault(g => g.Id == (string)header["groupId"]);
            string error = null;
            if (ns == null || command == null) error = "ERROR_MISSING_PARAMETERS";
            else if (ns != "playback:1" && ns != "groupVolume:1" && ns != "playbackMetadata:1") error = "ERROR_UNSUPPORTED_NAMESPACE";
            else if (group == null || (string)header["householdId"] != Config.householdId) error = "ERROR_INVALID_OBJECT_ID";
            else error = Execute(session, ns, command, group, body, response);
            if (error != null)
            {
                response["success"] = false;
                response["type"] = "globalError";
                Send(session, response, new JObject { ["errorCode"] = error });
                return;
            }
            Send(session, response, response["type"].ToString() == "playbackStatus" ? PlaybackStatus(group) : response["type"].ToString() == "groupVolume" ? GroupVolume(group) : new JObject());
            if (command == "subscribe")
            {
                if (ns == "playback:1") SendEvent(session, group, "playbackStatus", PlaybackStatus(group));
                if (ns == "groupVolume:1") SendEvent(session, group, "groupVolume", GroupVolume(group));
                if (ns == "playbackMetadata:1") SendEvent(session, group, "metadataStatus", Metadata(group));
            }
        }

        /// <summary>Carries out one command; answers an error code, or null.</summary>
        private string Execute(ApiSession session, string ns, string command, Group group, JObject body, JObject response)
        {
            switch (ns + " " + command)
            {
                case "playback:1 subscribe":
                case "groupVolume:1 subscribe":
                case "playbackMetadata:1 subscribe":
                    session.Subscriptions.Add(ns + "|" + group.Id);
                    return null;
                case "playback:1 unsubscribe":
                case "groupVolume:1 unsubscribe":
                case "playbackMetadata:1 unsubscribe":
                    session.Subscriptions.Remove(ns + "|" + group.Id);
                    return null;
                case "playback:1 getPlaybackStatus":
                    response["type"] = "playbackStatus";
                    return null;
                case "playback:1 play":
                    if (!group.HasContent)
                    {
                        Broadcast(group, "playback:1", "playbackError", new JObject { ["errorCode"] = "ERROR_PLAYBACK_NO_CONTENT" });
                        return null;
                    }
                    Play(group);
                    return null;
                case "playback:1 pause":
                    if (group.State == "PLAYBACK_STATE_PLAYING") { group.SetState("PLAYBACK_STATE_PAUSED"); PlaybackChanged(group, false); }
                    return null;
                case "playback:1 skipToNextTrack":
                case "playback:1 skipToPreviousTrack":
                    int step = command == "skipToNextTrack" ? 1 : -1;
                    if (!group.FromQueue || group.QueueIndex + step < 0 || group.QueueIndex + step >= group.Queue.Count) return "ERROR_DISALLOWED_BY_POLICY";
                    bool playing = group.State == "PLAYBACK_STATE_PLAYING";
                    group.Load(null, true, group.QueueIndex + step);
                    if (playing) group.SetState("PLAYBACK_STATE_PLAYING");
                    PlaybackChanged(group, true);
                    return null;
                case "groupVolume:1 getVolume":
                    response["type"] = "groupVolume";
                    return null;
                case "groupVolume:1 setVolume":
                case "groupVolume:1 setRelativeVolume":
                    JToken value = command == "setVolume" ? body["volume"] : body["volumeDelta"];
                    if (value == null) return "ERROR_MISSING_PARAMETERS";
                    if (group.FixedVolume) return "ERROR_DISALLOWED_BY_POLICY";
                    int volume = Math.Max(0, Math.Min(100, command == "setVolume" ? (int)value : group.Volume + (int)value));
                    foreach (Player member in group.Members) member.Volume = volume;
                    Broadcast(group, "groupVolume:1", "groupVolume", GroupVolume(group));
                    return null;
                case "groupVolume:1 setMute":
                    if (body["muted"] == null) return "ERROR_MISSING_PARAMETERS";
                    group.Muted = (bool)body["muted"];
                    Broadcast(group, "groupVolume:1", "groupVolume", GroupVolume(group));
                    return null;
            }
            return "ERROR_UNSUPPORTED_COMMAND";
        }

        public void Play(Group group)
        {
            group.SetState("PLAYBACK_STATE_PLAYING");
            PlaybackChanged(group, false);
        }

        /// <summary>Tells the group's subscribers what changed: status, and with a new item its metadata.</summary>
        private void PlaybackChanged(Group group, bool newItem)
        {
            Broadcast(group, "playback:1", "playbackStatus", PlaybackStatus(group));
            if (newItem)
            {
                Broadcast(group, "playbackMetadata:1", "metadataStatus", Metadata(group));
                NotifyLastChange(group);
            }
        }

        private JObject PlaybackStatus(Group group)
        {
            bool canSkip = group.FromQueue && group.QueueIndex + 1 < group.Queue.Count;
            bool canSkipBack = group.FromQueue && group.QueueIndex > 0;
            return new JObject
            {
                ["playbackState"] = group.State,
                ["positionMillis"] = group.PositionMillis,
                ["playModes"] = new JObject { ["repeat"] = false, ["repeatOne"] = false, ["crossfade"] = false, ["shuffle"] = false },
                ["availablePlaybackActions"] = new JObject
                {
                    ["canSkip"] = canSkip, ["canSkipBack"] = canSkipBack, ["canSeek"] = group.CurrentTrack != null, ["canPause"] = group.HasContent,
                    ["canStop"] = group.HasContent, ["canRepeat"] = group.FromQueue, ["canRepeatOne"] = group.FromQueue, ["canCrossfade"] = group.FromQueue, ["canShuffle"] = group.FromQueue
                }
            };
        }

        private static JObject GroupVolume(Group group)
        {
            return new JObject { ["volume"] = group.Volume, ["muted"] = group.Muted, ["fixed"] = group.FixedVolume };
        }

        private JObject Item(Group group, TrackInfo track)
        {
            var item = new JObject { ["name"] = track.title, ["imageUrl"] = group.Coordinator.BaseUrl + track.art, ["durationMillis"] = track.durationSeconds * 1000 };
            if (track.artist != null) item["artist"] = new JObject { ["name"] = track.artist };
            if (track.album != null) item["album"] = new JObject { ["name"] = track.album };
            return new JObject { ["track"] = item };
        }

        private JObject Metadata(Group group)
        {
            var metadata = new JObject();
            if (group.FromQueue && group.CurrentTrack != null)
            {
                metadata["container"] = new JObject { ["name"] = "Queue", ["type"] = "queue", ["service"] = new JObject { ["name"] = "Welratra Library" } };
                metadata["currentItem"] = Item(group, group.CurrentTrack);
                if (group.QueueIndex + 1 < group.Queue.Count) metadata["nextItem"] = Item(group, group.Queue[group.QueueIndex + 1]);
            }
            else if (group.Source != null && group.Source.station != null)
            {
                Station station = Station(group.Source.station);
                metadata["container"] = new JObject { ["name"] = station.title, ["type"] = "station", ["service"] = new JObject { ["name"] = "Welratra Radio" } };
                metadata["currentItem"] = new JObject { ["track"] = new JObject { ["name"] = station.streamContent, ["imageUrl"] = group.Coordinator.BaseUrl + group.Source.art } };
            }
            else if (group.Source != null)
            {
                metadata["container"] = new JObject { ["name"] = group.Source.title, ["type"] = "trackList" };
                metadata["currentItem"] = Item(group, group.Source);
            }
            return metadata;
        }

        private void SendEvent(ApiSession session, Group group, string type, JObject body)
        {
            Send(session, new JObject { ["namespace"] = type == "groupVolume" ? "groupVolume:1" : type == "metadataStatus" ? "playbackMetadata:1" : "playback:1", ["householdId"] = Config.householdId, ["groupId"] = group.Id, ["type"] = type }, body);
        }

        private void Broadcast(Group group, string ns, string type, JObject body)
        {
            foreach (ApiSession session in _sessions.Where(s => s.Subscriptions.Contains(ns + "|" + group.Id)).ToList())
                SendEvent(session, group, type, body);
        }

        /// <summary>groupCoordinatorChanged to every session that follows the group, which then has to find it again.</summary>
        private void GroupGone(string groupId)
        {
            foreach (ApiSession session in _sessions.Where(s => s.Subscriptions.Any(x => x.EndsWith("|" + groupId))).ToList())
            {
                session.Subscriptions.RemoveWhere(x => x.EndsWith("|" + groupId));
                Send(session, new JObject { ["namespace"] = "groups:1", ["householdId"] = Config.householdId, ["groupId"] = groupId, ["type"] = "groupCoordinatorChanged" },
                     new JObject { ["groupStatus"] = "GROUP_STATUS_GONE" });
            }
        }

        private void GroupUpdated(Group group)
        {
            foreach (ApiSession session in _sessions.Where(s => s.Subscriptions.Any(x => x.EndsWith("|" + group.Id))).ToList())
                Send(session, new JObject { ["namespace"] = "groups:1", ["householdId"] = Config.householdId, ["groupId"] = group.Id, ["type"] = "groupCoordinatorChanged" },
                     new JObject { ["groupStatus"] = "GROUP_STATUS_UPDATED", ["groupName"] = group.Name, ["websocketUrl"] = group.Coordinator.WebsocketUrl, ["playerId"] = group.Coordinator.Uuid });
            Broadcast(group, "groupVolume:1", "groupVolume", GroupVolume(group));
        }

        private static void Send(ApiSession session, JObject header, JObject body)
        {
            byte[] data = Encoding.UTF8.GetBytes(new JArray(header, body).ToString(Newtonsoft.Json.Formatting.None));
            try { session.Socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait(1000); }
            catch (Exception) { }
        }
    }
}
