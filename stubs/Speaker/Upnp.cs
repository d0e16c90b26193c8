// Stand-in for the Welratra speakers (see README): SSDP on the household's ssdp address, UPnP on
// <address>:1400 (ContentDirectory favorites, AVTransport control, topology and LastChange events), and the
// small replacement for the station-metadata service that the library asks (getMediaMetadata).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Welratra.Speaker
{
    public partial class Household
    {
        private static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
        private static readonly XNamespace R = "urn:schemas-rinconnetworks-com:metadata-1-0/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Event = "urn:schemas-upnp-org:event-1-0";
        private const string AVTransport = "urn:schemas-upnp-org:service:AVTransport:1";

        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<string> _topologyCallbacks = new List<string>();
        private readonly Dictionary<Player, List<string>> _lastChangeCallbacks = new Dictionary<Player, List<string>>();
        private readonly BlockingCollection<Tuple<string, string>> _notifications = new BlockingCollection<Tuple<string, string>>();
        private UdpClient _ssdp;
        private int _subscriptionCount;

        /// <summary>Starts every speaker of the household, its SSDP responder and the station service.</summary>
        public void Start()
        {
            foreach (Player player in Players)
            {
                Listen(new IPEndPoint(IPAddress.Parse(player.Address), 1400), client => ServeHttp(client, request => ServeUpnp(player, request)));
                StartApi(player);
            }
            Listen(Parse(Config.stationService), client => ServeHttp(client, StationService));
            _ssdp = new UdpClient(Parse(Config.ssdp));
            Task.Run(Ssdp);
            new Thread(SendNotifications) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            foreach (TcpListener listener in _listeners) listener.Stop();
            _ssdp.Close();
            _notifications.CompleteAdding();
            foreach (Player player in Players) DropApiConnections(player);
        }

        private static IPEndPoint Parse(string address)
        {
            string[] parts = address.Split(':');
            return new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
        }

        private void Listen(IPEndPoint endPoint, Func<TcpClient, Task> serve)
        {
            var listener = new TcpListener(endPoint);
            listener.Start();
            _listeners.Add(listener);
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(async () =>
                    {
                        try { await serve(client); }
                        catch (Exception ex) { Console.Error.WriteLine("speaker: " + ex.Message); client.Close(); }
                    });
                }
            });
        }

        private async Task Ssdp()
        {
            while (true)
            {
                UdpReceiveResult datagram;
                try { datagram = await _ssdp.ReceiveAsync(); }
                catch (Exception) { return; }
                string search = Encoding.UTF8.GetString(datagram.Buffer);
                // Only an M-SEARCH whose text contains the SpeakerGroup type gets answers, and
                // they go out at once. A UPnP device also answers ssdp:all and upnp:rootdevice
                // searches, and spreads its answers over a random delay up to the MX value;
                // neither happens here.
                if (!search.StartsWith("M-SEARCH") || !search.Contains("urn:smartspeaker-audio:service:SpeakerGroup:1")) continue;
                List<string> answers;
                lock (Sync)
                    answers = Players.Select(p => "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age = 1800\r\nEXT:\r\nLOCATION: " + p.Location +
                        "\r\nSERVER: Linux UPnP/1.0 Welratra/1.0 (stand-in)\r\nST: urn:smartspeaker-audio:service:SpeakerGroup:1\r\nUSN: uuid:" + p.Uuid +
                        "::urn:smartspeaker-audio:service:SpeakerGroup:1\r\nHOUSEHOLD.SMARTSPEAKER.AUDIO: " + Config.householdId +
                        "\r\nWEBSOCK.SMARTSPEAKER.AUDIO: " + p.WebsocketUrl + "\r\nGROUPINFO.SMARTSPEAKER.AUDIO: gc=" + (p.Group.Coordinator == p ? 1 : 0) +
                        "; gid=" + p.Group.Id + "; gname=\"" + p.Group.Name + "\"\r\n\r\n").ToList();
                foreach (string answer in answers)
                {
                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    _ssdp.Send(data, data.Length, datagram.RemoteEndPoint);
                }
            }
        }

        public class HttpRequest
        {
            public string Method;
            public string Path;
            public Dictionary<string, string> Headers;
            public string Body;
        }

        private static Dictionary<string, string> ReadHead(Stream stream, out string requestLine)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new IOException("connection closed");
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            requestLine = lines[0];
            var headers = new Dictionary<string, string>();
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        private static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        /// <summary>Reads one HTTP request, answers it (status line, extra headers, body) and closes.</summary>
        private static async Task ServeHttp(TcpClient client, Func<HttpRequest, Tuple<string, string, string>> handle)
        {
            await Task.Yield();
            using (client)
            {
                NetworkStream stream = client.GetStream();
                Dictionary<string, string> headers = ReadHead(stream, out string requestLine);
                string[] parts = requestLine.Split(' ');
                // The body length comes from Content-Length alone. A chunked request body, which
                // HTTP/1.1 allows, is taken as empty, and its bytes are left unread on the
                // connection.
                int length = headers.TryGetValue("content-length", out string value) ? int.Parse(value) : 0;
                var body = new byte[length];
                for (int read = 0; read < length;) read += stream.Read(body, read, length - read);
                var request = new HttpRequest { Method = parts[0], Path = parts[1], Headers = headers, Body = Encoding.UTF8.GetString(body) };
                Tuple<string, string, string> answer = handle(request);
                byte[] content = Encoding.UTF8.GetBytes(answer.Item3);
                Write(stream, "HTTP/1.1 " + answer.Item1 + "\r\nSERVER: Linux UPnP/1.0 Welratra/1.0 (stand-in)\r\n" + answer.Item2 +
                              "Content-Type: text/xml; charset=\"utf-8\"\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(content, 0, content.Length);
            }
        }

        private static Tuple<string, string, string> Ok(string body) { return Tuple.Create("200 OK", "", body); }

        private static string Envelope(XElement body)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(Soap + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting);
        }

        private static Tuple<string, string, string> Fault(int code, string description)
        {
            return Tuple.Create("500 Internal Server Error", "", Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", "UPnPError"),
                new XElement("detail", new XElement("UPnPError", new XElement("errorCode", code), new XElement("errorDescription", description))))));
        }

        private Tuple<string, string, string> ServeUpnp(Player player, HttpRequest request)
        {
            lock (Sync)
            {
                // A GENA renewal carries a SID and no CALLBACK, so it fails this test and gets 405
                // from the method check below, where a UPnP publisher would renew it. The SID and
                // TIMEOUT given in the answer are never looked at again, so these subscriptions do
                // not expire.
                if (request.Method == "SUBSCRIBE" && request.Headers.TryGetValue("callback", out string callback))
                {
                    string url = callback.Trim('<', '>');
                    string sid = "uuid:sub-" + Interlocked.Increment(ref _subscriptionCount);
                    if (request.Path == "/ZoneGroupTopology/Event")
                    {
                        _topologyCallbacks.Add(url);
                        Notify(url, TopologyEvent(true));
                    }
                    else if (request.Path == "/MediaRenderer/AVTransport/Event")
                    {
                        if (!_lastChangeCallbacks.ContainsKey(player)) _lastChangeCallbacks[player] = new List<string>();
                        _lastChangeCallbacks[player].Add(url);
                        Notify(url, LastChangeEvent(player.Group));
                    }
                    else return Tuple.Create("404 Not Found", "", "");
                    return Tuple.Create("200 OK", "SID: " + sid + "\r\nTIMEOUT: Second-3600\r\n", "");
                }
                // UNSUBSCRIBE is answered 200 but removes no callback, so the URL keeps getting
                // NOTIFY requests. Under UPnP eventing a cancelled subscription receives no
                // further events.
                if (request.Method == "UNSUBSCRIBE") return Ok("");
                if (request.Method != "POST") return Tuple.Create("405 Method Not Allowed", "", "");
                XElement action;
                try { action = XElement.Parse(request.Body).Element(Soap + "Body").Elements().First(); }
                catch (Exception) { return Fault(402, "Invalid Args"); }
                string name = action.Name.LocalName;
                Func<string, string> arg = n => (string)action.Element(n) ?? "";
                if (request.Path == "/MediaServer/ContentDirectory/Control" && name == "Browse")
                    return Ok(Envelope(Browse(arg("ObjectID"))));
                if (request.Path != "/MediaRenderer/AVTransport/Control") return Tuple.Create("404 Not Found", "", "");
                return AVTransportAction(player, name, arg);
            }
        }

        private XElement Browse(string objectId)
        {
            List<Favorite> favorites = objectId == "FV:2" ? Config.favorites : new List<Favorite>();
            var didl = DidlRoot(favorites.Select((f, i) => new XElement(Didl + "item", new XAttribute("id", "FV:2/" + (i + 1)), new XAttribute("parentID", "FV:2"),
                new XElement(Dc + "title", f.title), new XElement(Upnp + "class", "object.itemobject.item.favorite"), new XElement(R + "description", f.description),
                new XElement(Upnp + "albumArtURI", f.art), new XElement(Dc + "creator", f.artist ?? ""), new XElement(Didl + "res", f.uri),
                new XElement(R + "resMD", Metadata(f)))));
            return new XElement(XName.Get("BrowseResponse", "urn:schemas-upnp-org:service:ContentDirectory:1"), new XAttribute(XNamespace.Xmlns + "u", "urn:schemas-upnp-org:service:ContentDirectory:1"),
                new XElement("Result", didl), new XElement("NumberReturned", favorites.Count), new XElement("TotalMatches", favorites.Count), new XElement("UpdateID", 1));
        }

        private static string DidlRoot(IEnumerable<XElement> items)
        {
            return new XElement(Didl + "DIDL-Lite", new XAttribute(XNamespace.Xmlns + "dc", Dc), new XAttribute(XNamespace.Xmlns + "upnp", Upnp),
                new XAttribute(XNamespace.Xmlns + "r", R), items).ToString(SaveOptions.DisableFormatting);
        }

        private static string Metadata(Favorite favorite)
        {
            return DidlRoot(new[] { new XElement(Didl + "item", new XAttribute("id", favorite.uri), new XElement(Dc + "title", favorite.title),
                new XElement(Upnp + "class", favorite.@class), new XElement(R + "description", favorite.description)) });
        }

        /// <summary>The metadata of what the group plays now: title, artist, album, art, and a station's stream content.</summary>
        private string TrackMetadata(Group group)
        {
            TrackInfo track = group.CurrentTrack;
            if (track != null)
                return DidlRoot(new[] { new XElement(Didl + "item", new XElement(Dc + "title", track.title), new XElement(Dc + "creator", track.artist ?? ""),
                    new XElement(Upnp + "album", track.album ?? ""), new XElement(Upnp + "albumArtURI", track.art)) });
            if (group.Source != null)
                return DidlRoot(new[] { new XElement(Didl + "item", new XElement(Dc + "title", group.Source.title), new XElement(Upnp + "albumArtURI", group.Source.art),
                    new XElement(R + "streamContent", Station(group.Source.station).streamContent)) });
            return "";
        }

        private Tuple<string, string, string> AVTransportAction(Player player, string name, Func<string, string> arg)
        {
            Group group = player.Group;
            var response = new XElement(XName.Get(name + "Response", AVTransport), new XAttribute(XNamespace.Xmlns + "u", AVTransport));
            switch (name)
            {
                case "SetAVTransportURI":
                    string uri = arg("CurrentURI");
                    if (uri.StartsWith("x-rincon:")) Join(player, uri.Substring("x-rincon:".Length));
                    else if (uri.StartsWith("x-rincon-queue:")) group.Load(null, true, group.QueueIndex);
                    else
                    {
                        Favorite favorite = FavoriteByUri(uri);
                        if (favorite == null || favorite.IsPlaylist) return Fault(714, "Illegal MIME-type");
                        group.Load(favorite, false, 0);
                    }
                    if (!uri.StartsWith("x-rincon:"))
                    {
                        group.SetState("PLAYBACK_STATE_IDLE");
                        PlaybackChanged(group, true);
                    }
                    break;
                case "AddURIToQueue":
                    Favorite playlist = FavoriteByUri(arg("EnqueuedURI"));
                    if (playlist == null || !playlist.IsPlaylist) return Fault(714, "Illegal MIME-type");
                    int first = group.Queue.Count + 1;
                    group.Queue.AddRange(playlist.tracks);
                    response.Add(new XElement("FirstTrackNumberEnqueued", first), new XElement("NumTracksAdded", playlist.tracks.Count), new XElement("NewQueueLength", group.Queue.Count));
                    break;
                case "Seek":
                    if (!int.TryParse(arg("Target"), out int number) || arg("Unit") != "TRACK_NR" || !group.FromQueue || number < 1 || number > group.Queue.Count)
                        return Fault(711, "Illegal seek target");
                    group.Load(null, true, number - 1);
                    group.SetState(group.State);
                    PlaybackChanged(group, true);
                    break;
                case "Play":
                    if (!group.HasContent) return Fault(701, "Transition not available");
                    Play(group);
                    break;
                case "BecomeCoordinatorOfStandaloneGroup":
                    BecomeStandalone(player);
                    break;
                case "GetMediaInfo":
                    string current = group.FromQueue ? "x-rincon-queue:" + group.Coordinator.Uuid + "#0" : group.Source != null ? group.Source.uri : "";
                    response.Add(new XElement("NrTracks", group.FromQueue ? group.Queue.Count : group.HasContent ? 1 : 0), new XElement("CurrentURI", current),
                        new XElement("CurrentURIMetaData", !group.FromQueue && group.Source != null ? Metadata(group.Source) : ""));
                    break;
                case "GetPositionInfo":
                    TrackInfo track = group.CurrentTrack;
                    response.Add(new XElement("Track", group.FromQueue ? group.QueueIndex + 1 : group.HasContent ? 1 : 0),
                        new XElement("TrackDuration", TimeSpan.FromSeconds(track != null ? track.durationSeconds : 0).ToString(@"h\:mm\:ss")),
                        new XElement("TrackMetaData", TrackMetadata(group)), new XElement("TrackURI", group.Source != null ? group.Source.uri : ""),
                        new XElement("RelTime", TimeSpan.FromMilliseconds(group.PositionMillis).ToString(@"h\:mm\:ss")));
                    break;
                default:
                    return Fault(401, "Invalid Action");
            }
            return Ok(Envelope(response));
        }

        private string TopologyEvent(bool initial)
        {
            var state = new XElement("ZoneGroupState", new XElement("ZoneGroups", Groups.Select(g => new XElement("ZoneGroup",
                new XAttribute("Coordinator", g.Coordinator.Uuid), new XAttribute("ID", g.Id),
                g.Members.Select(m => new XElement("ZoneGroupMember", new XAttribute("UUID", m.Uuid), new XAttribute("Location", m.Location), new XAttribute("ZoneName", m.Name))),
                g.Members.Where(m => m.Satellite != null).Select(m => new XElement("ZoneGroupMember", new XAttribute("UUID", m.Satellite), new XAttribute("Location", m.Location),
                    new XAttribute("ZoneName", m.Name), new XAttribute("Invisible", "1")))))));
            var properties = new XElement(Event + "propertyset", new XAttribute(XNamespace.Xmlns + "e", Event),
                new XElement(Event + "property", new XElement("ZoneGroupState", state.ToString(SaveOptions.DisableFormatting))));
            if (initial) properties.Add(new XElement(Event + "property", new XElement("ThirdPartyMediaServersX", "")));
            return properties.ToString(SaveOptions.DisableFormatting);
        }

        private string LastChangeEvent(Group group)
        {
            string lastChange = new XElement(XName.Get("Event", "urn:schemas-upnp-org:metadata-1-0/AVT/"), new XElement(XName.Get("InstanceID", "urn:schemas-upnp-org:metadata-1-0/AVT/"),
                new XAttribute("val", 0), new XElement(XName.Get("CurrentTrackMetaData", "urn:schemas-upnp-org:metadata-1-0/AVT/"), new XAttribute("val", TrackMetadata(group))))).ToString(SaveOptions.DisableFormatting);
            return new XElement(Event + "propertyset", new XAttribute(XNamespace.Xmlns + "e", Event),
                new XElement(Event + "property", new XElement("LastChange", lastChange))).ToString(SaveOptions.DisableFormatting);
        }

        private void NotifyLastChange(Group group)
        {
            if (_lastChangeCallbacks.TryGetValue(group.Coordinator, out List<string> callbacks))
                foreach (string url in callbacks) Notify(url, LastChangeEvent(group));
        }

        private void TopologyChanged(IEnumerable<Group> changed)
        {
            foreach (Group group in changed.Where(g => Groups.Contains(g)).Distinct()) GroupUpdated(group);
            foreach (string url in _topologyCallbacks) Notify(url, TopologyEvent(false));
        }

        private void Notify(string url, string body)
        {
            _notifications.Add(Tuple.Create(url, body));
        }

        /// <summary>Sends the NOTIFY requests in order, one at a time.</summary>
        private void SendNotifications()
        {
            using (var client = new HttpClient())
            {
                foreach (Tuple<string, string> notification in _notifications.GetConsumingEnumerable())
                {
                    // Each NOTIFY carries NT and NTS but no SID or SEQ header, while UPnP eventing
                    // puts both on every event message. A subscriber that matches events to its
                    // subscription by SID, or checks their sequence numbers, finds them missing.
                    var request = new HttpRequestMessage(new HttpMethod("NOTIFY"), notification.Item1) { Content = new StringContent(notification.Item2, Encoding.UTF8, "text/xml") };
                    request.Headers.TryAddWithoutValidation("NT", "upnp:event");
                    request.Headers.TryAddWithoutValidation("NTS", "upnp:propchange");
                    try { client.Send(request).Dispose(); }
                    catch (Exception ex) { Console.Error.WriteLine("speaker: NOTIFY " + notification.Item1 + ": " + ex.Message); }
                }
            }
        }

        /// <summary>The station-metadata service: getMediaMetadata of a station id, from the household's stations.</summary>
        private Tuple<string, string, string> StationService(HttpRequest request)
        {
            XNamespace services = "http://www.welratra.com/Services/1.1";
            string id;
            try { id = (string)XElement.Parse(request.Body).Element(Soap + "Body").Element(services + "getMediaMetadata").Element(services + "id"); }
            catch (Exception) { return Fault(402, "Invalid Args"); }
            Station station = Station(id);
            if (station == null) return Fault(404, "Unknown id " + id);
            return Ok(Envelope(new XElement(services + "getMediaMetadataResponse", new XElement(services + "getMediaMetadataResult",
                new XElement(services + "id", station.id), new XElement(services + "itemType", "stream"), new XElement(services + "title", station.title),
                new XElement(services + "streamMetadata", new XElement(services + "logo", station.logo))))));
        }
    }
}
