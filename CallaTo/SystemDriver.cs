/*
 * Finds speaker groups on the network, follows their topology and loads favorites, moving between
 * stages through static started/complete events. DiscoverGroups sends an SSDP M-SEARCH over UDP
 * multicast, and ReceiveCallback hands matching replies to ParseData for
 * SystemManager.DiscoveryList. After 10 s, the DiscoveryComplete handler sends a UPnP SUBSCRIBE
 * whose callback is this class's HTTP server. Topology XML arriving there goes through
 * GetGroupData and CreateGroupInstances, which build or reuse a DeviceControl per group. During
 * startup, the topology-complete handler then fetches favorites by SOAP Browse, whose completion
 * ends startup and rearms a 20 s refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.CrestronXmlLinq;
using Crestron.SimplSharp.CrestronXml;
using Crestron.SimplSharp.CrestronIO;

namespace CallaTo
{
    public class SystemDriver
    {    
	/// <summary>
	/// Parameterless callback invoked by playerBusyUpdate_Sendback whenever BusyStatus,
	/// DiscoveringGroups, GettingFavorites or SystemDriverComplete changes. When it is null, no one
	/// is told.
	/// </summary>
	public delegate void DelegateFn();
	public DelegateFn PlayerBusyUpdate { get; set;}

        #region Variable Declaration
        /// <summary>
        /// Static SSDP endpoint bound to the standard multicast group and port with a 65534-byte
        /// receive buffer, shared by all instances.
        /// </summary>
        private static UDPServer _udpClient = new UDPServer("239.255.255.250", 1900, 65534);

        /// <summary>
        /// The timers are created with Timeout.Infinite in the constructor and stay idle until
        /// Reset starts them.
        /// </summary>
        private CTimer discoverGroupsTimer;

        private HttpClient _httpClient;
        private HttpClientRequest _httpRequest;
        private HttpHeader _httpHeader;
        /// <summary>
        /// True until SystemDriverCompleteEvent fires. It decides whether a topology completion
        /// fetches favorites and whether ThirdPartyMediaServer requests are processed.
        /// </summary>
        public bool Startup = false;
        /// <summary>
        /// Status flags held as the strings "true" and "false"; they are set only in the event
        /// handlers below.
        /// </summary>
        public string BusyStatus;
        public string DiscoveringGroups;
        public string GettingFavorites;
        public string SystemDriverComplete;
        /// <summary>
        /// Static, so every constructed SystemDriver replaces it.
        /// </summary>
        private static HttpServer _httpServer;
        private TCPClient _tcpClient;

        private CTimer subscribeToGroupTopologyTimer;
        private CTimer groupTopologyTimer;
        /// <summary>
        /// Latest ZoneGroups NOTIFY body, stored by HttpRequestEventHandler and parsed when
        /// groupTopologyTimer fires.
        /// </summary>
        private string groupDataXML;
        private CTimer _refreshFavoritesTimer;

        /// <summary>
        /// Port of the local HTTP server. It is also written into the SUBSCRIBE CALLBACK header so
        /// players post events back to this server.
        /// </summary>
        private int _serverPort;
        #endregion

        #region EVENT DEFINITIONS
        #region Discovery Started
        /// <summary>
        /// Each static event has its own critical section around add and remove, so concurrent
        /// subscriptions cannot lose a handler.
        /// </summary>
        private static CCriticalSection _discoveryStartedEventLock = new CCriticalSection();
        private static event DiscoveryStartedEventHandler _discoveryStartedEvent;
        public static event DiscoveryStartedEventHandler DiscoveryStartedEvent
        {
            add
            {
                try
                {
                    _discoveryStartedEventLock.Enter();
                    _discoveryStartedEvent += value;
                }
                finally
                {
                    _discoveryStartedEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _discoveryStartedEventLock.Enter();
                    _discoveryStartedEvent -= value;
                }
                finally
                {
                    _discoveryStartedEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between check and call cannot cause a null invocation. Handlers receive a null
        /// sender and the status flag.
        /// </summary>
        public static void TriggerDiscoveryStartedEvent(bool result)
        {
            DiscoveryStartedEventHandler temp = _discoveryStartedEvent;
            if (temp != null)
            {
                DiscoveryStartedEventArgs args = new DiscoveryStartedEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion

        #region Discovery Complete
        private static CCriticalSection _discoveryCompleteEventLock = new CCriticalSection();
        private static event DiscoveryCompleteEventHandler _discoveryCompleteEvent;
        public static event DiscoveryCompleteEventHandler DiscoveryCompleteEvent
        {
            add
            {
                try
                {
                    _discoveryCompleteEventLock.Enter();
                    _discoveryCompleteEvent += value;
                }
                finally
                {
                    _discoveryCompleteEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _discoveryCompleteEventLock.Enter();
                    _discoveryCompleteEvent -= value;
                }
                finally
                {
                    _discoveryCompleteEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised by StopDiscovery; its handler starts the topology subscription.
        /// </summary>
        public static void TriggerDiscoveryCompleteEvent(bool result)
        {
            DiscoveryCompleteEventHandler temp = _discoveryCompleteEvent;
            if (temp != null)
            {
                DiscoveryCompleteEventArgs args = new DiscoveryCompleteEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion

        #region Getting Favorites Started
        private static CCriticalSection _gettingFavoritesEventLock = new CCriticalSection();
        private static event GettingFavoritesEventHandler _gettingFavoritesEvent;
        public static event GettingFavoritesEventHandler GettingFavoritesEvent
        {
            add
            {
                try
                {
                    _gettingFavoritesEventLock.Enter();
                    _gettingFavoritesEvent += value;
                }
                finally
                {
                    _gettingFavoritesEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _gettingFavoritesEventLock.Enter();
                    _gettingFavoritesEvent -= value;
                }
                finally
                {
                    _gettingFavoritesEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised by GetFavorites only when parmSendevent is true, so timer refreshes skip the busy
        /// flags.
        /// </summary>
        public static void TriggerGettingFavoritesEvent(bool result)
        {
            GettingFavoritesEventHandler temp = _gettingFavoritesEvent;
            if (temp != null)
            {
                GettingFavoritesEventArgs args = new GettingFavoritesEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion

        #region Favorites Complete
        private static CCriticalSection _favoritesCompleteEventLock = new CCriticalSection();
        private static event FavoritesCompleteEventHandler _favoritesCompleteEvent;
        public static event FavoritesCompleteEventHandler FavoritesCompleteEvent
        {
            add
            {
                try
                {
                    _favoritesCompleteEventLock.Enter();
                    _favoritesCompleteEvent += value;
                }
                finally
                {
                    _favoritesCompleteEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _favoritesCompleteEventLock.Enter();
                    _favoritesCompleteEvent -= value;
                }
                finally
                {
                    _favoritesCompleteEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised from each branch of HttpResponseCallback and at the end of ParseFavorites; its
        /// handler clears the busy flags and rearms the refresh timer.
        /// </summary>
        public static void TriggerFavoritesCompleteEvent(bool result)
        {
            FavoritesCompleteEventHandler temp = _favoritesCompleteEvent;
            if (temp != null)
            {
                FavoritesCompleteEventArgs args = new FavoritesCompleteEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion

        #region System Driver Complete
        private static CCriticalSection _systemDriverCompleteEventLock = new CCriticalSection();
        private static event SystemDriverCompleteEventHandler _systemDriverCompleteEvent;
        public static event SystemDriverCompleteEventHandler SystemDriverCompleteEvent
        {
            add
            {
                try
                {
                    _systemDriverCompleteEventLock.Enter();
                    _systemDriverCompleteEvent += value;
                }
                finally
                {
                    _systemDriverCompleteEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _systemDriverCompleteEventLock.Enter();
                    _systemDriverCompleteEvent -= value;
                }
                finally
                {
                    _systemDriverCompleteEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised once favorites finish during startup, or directly by a later topology completion;
        /// its handler clears Startup.
        /// </summary>
        public static void TriggerSystemDriverCompleteEvent(bool result)
        {
            SystemDriverCompleteEventHandler temp = _systemDriverCompleteEvent;
            if (temp != null)
            {
                SystemDriverCompleteEventArgs args = new SystemDriverCompleteEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion

        #region Group Topology Started
        private static CCriticalSection _groupTopologyStartedEventLock = new CCriticalSection();
        private static event GroupTopologyStartedEventHandler _groupTopologyStartedEvent;
        public static event GroupTopologyStartedEventHandler GroupTopologyStartedEvent
        {
            add
            {
                try
                {
                    _groupTopologyStartedEventLock.Enter();
                    _groupTopologyStartedEvent += value;
                }
                finally
                {
                    _groupTopologyStartedEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _groupTopologyStartedEventLock.Enter();
                    _groupTopologyStartedEvent -= value;
                }
                finally
                {
                    _groupTopologyStartedEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised when a topology NOTIFY or a ThirdPartyMediaServer request arrives, before the XML
        /// is parsed.
        /// </summary>
        public static void TriggerGroupTopologyStartedEvent(bool result)
        {
            GroupTopologyStartedEventHandler temp = _groupTopologyStartedEvent;
            if (temp != null)
            {
                GroupTopologyStartedEventArgs args = new GroupTopologyStartedEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion

        #region Group Topology Complete
        private static CCriticalSection _groupTopologyCompleteEventLock = new CCriticalSection();
        private static event GroupTopologyCompleteEventHandler _groupTopologyCompleteEvent;
        public static event GroupTopologyCompleteEventHandler GroupTopologyCompleteEvent
        {
            add
            {
                try
                {
                    _groupTopologyCompleteEventLock.Enter();
                    _groupTopologyCompleteEvent += value;
                }
                finally
                {
                    _groupTopologyCompleteEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _groupTopologyCompleteEventLock.Enter();
                    _groupTopologyCompleteEvent -= value;
                }
                finally
                {
                    _groupTopologyCompleteEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised at the end of CreateGroupInstances.
        /// </summary>
        public static void TriggerGroupTopologyCompleteEvent(bool result)
        {
            GroupTopologyCompleteEventHandler temp = _groupTopologyCompleteEvent;
            if (temp != null)
            {
                GroupTopologyCompleteEventArgs args = new GroupTopologyCompleteEventArgs();
                args.status = result;
                temp(null, args);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Constructor of SystemDriver class
        /// </summary>
        public SystemDriver()
        {
            // The infinite due time keeps the discovery timer idle until DiscoverGroups resets it
            // to 10 s.
            discoverGroupsTimer = new CTimer(DiscoverGroupsTimerCallback, Timeout.Infinite);

            // Handlers are added to static events, so each SystemDriver instance adds another set
            // and all of them run on every trigger.
            DiscoveryStartedEvent += new DiscoveryStartedEventHandler(SystemDriver_DiscoveryStartedEvent);
            DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriver_DiscoveryCompleteEvent);
            GettingFavoritesEvent += new GettingFavoritesEventHandler(SystemDriver_GettingFavoritesEvent);
            FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);
            SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);

            // The HTTP server must be listening before SUBSCRIBE is sent, because the CALLBACK
            // header directs NOTIFY messages to this port.
            _serverPort = SystemManager.GetServerPort();
            _httpServer = new HttpServer()
            {
                ServerName = "Crestron Welratra System Server",
                Port = _serverPort
            };

            _httpServer.OnHttpRequest += new OnHttpRequestHandler(HttpRequestEventHandler);
            
            _httpServer.CloseConnectionsOnShutdown = true;
            _httpServer.Open();
            _httpServer.Active = true;

            subscribeToGroupTopologyTimer = new CTimer(SubscribeToGroupTopologyTimerCallback, Timeout.Infinite);
            groupTopologyTimer = new CTimer(GroupTopologyTimerCallback, Timeout.Infinite);
            GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);
            GroupTopologyCompleteEvent += new GroupTopologyCompleteEventHandler(SystemDriver_GroupTopologyCompleteEvent);

            // The favorites refresh stays idle until the first FavoritesComplete resets it.
            _refreshFavoritesTimer = new CTimer(RefreshFavoritesTimerCallback, Timeout.Infinite);

            // Startup set to true makes the first topology completion fetch favorites.
            Startup = true;

            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Welratra SIMPL# Library Initialized.");
            CrestronConsole.PrintLine("");

            SystemManager.LoggingEnabled = false ;
        }

        /// <summary>
        /// Used to verify that compiled code is the latest.
        /// </summary>
        public void PrintTest()
        {
            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Test Statement.");
            CrestronConsole.PrintLine("");
        }
        
        public void Initialize()
        {
            // Registers this instance with SystemManager, then starts the discovery chain.
            SystemManager.SetSystemDriverInstance(this);
            DiscoverGroups();

        }

        /// <summary>
        /// Turns on debug messages.
        /// </summary>
        public void EnableLogger()
        {
            SystemManager.LoggingEnabled = true;
            CrestronConsole.PrintLine("Welratra Debug Mode Enabled");
        }

        /// <summary>
        /// Turns off debug messages.
        /// </summary>
        public void DisableLogger()
        {
            SystemManager.LoggingEnabled = false;
            CrestronConsole.PrintLine("Welratra Debug Mode Disabled");
        }

        /// <summary>
        /// Sends out a UDP broadcast looking for groups.
        /// </summary>
        public void DiscoverGroups()
        {
            try
            {
                // Cleared first so that entries from an earlier run cannot reject new replies
                // through the duplicate-name check in ParseData.
                SystemManager.DiscoveryList.Clear();

                Logger.PrintLine("");
                Logger.PrintLine("Enabling UDP Client...");                
                _udpClient.EnableUDPServer();
                Logger.PrintLine("UDP Client Enabled.");

                // Sets the busy and discovering flags before the search goes out.
                TriggerDiscoveryStartedEvent(true);

                // SSDP search request: MX:1 lets responders wait up to one second, and ST limits
                // replies to the named service type.
                byte[] buff = Encoding.UTF8.GetBytes("M-SEARCH * HTTP/1.1\r\n" +
                                                    "HOST:239.255.255.250:1900\r\n" +
                                                    "MAN:\"ssdp:discover\"\r\n" +
                                                    "MX:1\r\n" +
                                                    "ST:urn:smartspeaker-audio:service:SpeakerGroup:1\r\n");
                _udpClient.SendData(buff, buff.Length);  

                Logger.PrintLine("Search Request Sent.");               

                // The receive is armed after sending and rearmed by ReceiveCallback. The 10 s
                // timer then calls StopDiscovery, so replies within that window are read.
                _udpClient.ReceiveDataAsync(ReceiveCallback);
                discoverGroupsTimer.Reset(10000);
            }
            catch
            {
                // A failure only logs. If it happens before the timer is reset, StopDiscovery is
                // not scheduled and DiscoveryComplete does not follow.
                Logger.PrintLine("Could Not Send Search Request.");
            }
        }

        /// <summary>
        /// Aborts receive callback
        /// </summary>
        public void StopDiscovery()
        {
            // Stops the UDP endpoint, then raises DiscoveryComplete, whose handler subscribes to
            // the first discovered group's topology.
            _udpClient.DisableUDPServer();

            TriggerDiscoveryCompleteEvent(true);
        }

        /// <summary>
        /// Parses the resopnse of a UDP group search
        /// </summary>
        /// <param name="datastring"></param>
        public void ParseData(string datastring)
        {
            string websocketUrl = "";
            string householdId = "";
            string groupId = "";
            string groupName = "";
            bool coordinator = false;

            Logger.PrintLine("");
            Logger.PrintLine("Parsing Data...");

            // Replies are CRLF-separated header lines; fields that are absent stay empty strings.
            string[] data = Regex.Split(datastring, "\r\n"); 
            
            foreach (var line in data)
            {
            
                // The Substring offsets equal the prefix lengths, 28 and 30 characters, which
                // assumes the header name starts the line.
                if (line.Contains("WEBSOCK.SMARTSPEAKER.AUDIO: "))
                {
                    websocketUrl = line.Substring(28);
                }
                if (line.Contains("HOUSEHOLD.SMARTSPEAKER.AUDIO: "))
                {
                    householdId = line.Substring(30);
                                  
                }
                if (line.Contains("GROUPINFO.SMARTSPEAKER.AUDIO: "))
                {
                    coordinator = line.Contains("gc=1");

                    // The group info is split on ';', and each field after the first is expected
                    // to start with one space: " gid=" is 5 characters and " gname=" is 7.
                    // Example: 'gc=1; gid=G1; gname="Den"' gives groupId G1 and groupName Den once
                    // the quotes are removed.
                    string[] sub = line.Split(';');
                    foreach (var str in sub)
                    {
                        if (str.Contains("gid="))
                        {
                            groupId = str.Substring(5);
                        }
                        if (str.Contains("gname="))
                        {
                            groupName = str.Substring(7);
                            groupName = groupName.Replace("\"", "");
                        }
                    }
                }            
            }

            #region Validation
            // A reply without a group name is dropped. A name already in DiscoveryList is dropped
            // too, so the first reply for a name wins.
            if (string.IsNullOrEmpty(groupName))
            {
                Logger.PrintLine("");
                Logger.PrintLine("Group Name Not Valid");
                return;
            }

            if (SystemManager.DiscoveryList.ContainsKey(groupName))
            {
                Logger.PrintLine("");
                Logger.PrintLine("Group Already Exists.");
                return;
            }
            #endregion

            #region Add Group To DiscoveryList 
            WelratraGroup temp = new WelratraGroup();
            temp.IsNew = true;
            temp.GroupName = groupName;
            temp.GroupId = groupId;
            temp.WebsocketUrl = websocketUrl;
            temp.HouseholdId = householdId;
            // Overwritten by each accepted reply; CreateGroup later copies it into every group.
            SystemManager.HouseholdId = householdId;

            SystemManager.DiscoveryList.Add(temp.GroupName, temp);
            Logger.PrintLine("Group Added.");

            #endregion
        }

        /// <summary>
        /// Used to print all groups in the DisoveryList
        /// </summary>
        public void PrintDiscoveryInfo()
        {
            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Printing Discovered List...");

            foreach (var item in SystemManager.DiscoveryList)
            {
                CrestronConsole.PrintLine("");
                CrestronConsole.PrintLine("Group Name: " + item.Value.GroupName);
                CrestronConsole.PrintLine("Group ID: " + item.Value.GroupId);
                CrestronConsole.PrintLine("Household ID: " + item.Value.HouseholdId);
                CrestronConsole.PrintLine("Websocket URL: " + item.Value.WebsocketUrl);
            }

            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("List Complete.");
        }

        /// <summary>
        /// Finds the first group in the static group dictionary
        /// </summary>
        public void SubscribeToGroupTopology()
        {
            // Used by the hourly resubscribe timer. It takes the first group SystemManager holds
            // and does nothing when there are none.
            if (SystemManager.ContainsWelratraGroups())
            {
                WelratraGroup temp = SystemManager.GetFirstWelratraGroup();
                if (temp != null)
                {
                    Logger.PrintLine("Subscribing To Group Topolgy On: " + temp.CoordinatorName);
                    SubscribeToGroupTopology(temp.WebsocketUrl);
                }
            }
        }

        /// <summary>
        /// Sends a SUBSCRIBE request to the player behind the websocket given in the parameter
        /// </summary>
        /// <param name="websocketurl">Ex. wss://IP:1443/websocket/api</param>
        public void SubscribeToGroupTopology(string websocketurl)
        {
            if (!string.IsNullOrEmpty(websocketurl))
            {
                // Restarted on every call, so the subscription is renewed after 3600000 ms (one
                // hour), matching the Second-3600 TIMEOUT below.
                subscribeToGroupTopologyTimer.Reset(3600000);

                Logger.PrintLine("+++++++++++++++++++++++++++++WebsocketUrl++++++++++++++: " + websocketurl);
                #region Addresses
                string ip = websocketurl.Replace("wss://", "").Replace(":1443/websocket/api", "");
                // Current IP of the controller's first adapter (index 0), placed in the CALLBACK
                // URL so NOTIFY messages reach /notify on _serverPort.
                string crestronip = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
                #endregion
                _tcpClient = new TCPClient(ip, 1400, 1024);

                // The connect status is only logged; the request is sent regardless.
                SocketErrorCodes status = _tcpClient.ConnectToServer();
                Logger.PrintLine("Connection Status: " + status);

                #region Subscribe Request
                string request =
                        "SUBSCRIBE /ZoneGroupTopology/Event HTTP/1.1\r\n" +
                        "HOST: " + ip + ":1400\r\n" +
                        "USER-AGENT: Crestron UPnP/1.0\r\n" +
                        "CALLBACK: <http://"+crestronip+":" + _serverPort + "/notify>\r\n" +
                        "NT: upnp:event\r\n" +
                        "TIMEOUT: Second-3600\r\n" +
                        "\r\n";

                byte[] outbuffer = Encoding.UTF8.GetBytes(request); 
                #endregion

                try
                {
                    // The receive callback is registered before sending so the SUBSCRIBE reply is
                    // caught.
                    _tcpClient.ReceiveDataAsync(TCPCallback);
                    _tcpClient.SendData(outbuffer, outbuffer.Length);
                }
                catch (Exception e)
                {
                    CrestronConsole.PrintLine(e.Message);
                }
            }
            else
            {
                CrestronConsole.PrintLine("Please Enter Favorite URI.");
            }
        }

        /// <summary>
        /// Logs the response from the request
        /// </summary>
        /// <param name="client"></param>
        /// <param name="bytesreceived"></param>
        public void TCPCallback(TCPClient client, int bytesreceived)
        {
            // Only logs the reply; topology data arrives separately through
            // HttpRequestEventHandler.
            byte[] inbuffer = client.IncomingDataBuffer;
            string response = Encoding.UTF8.GetString(inbuffer, 0, inbuffer.Length);

            Logger.PrintLine("Data Received: " + response);
        }

        /// <summary>
        /// Gets the group data passed in and parses XML
        /// </summary>
        /// <param name="XML"></param>
        public void GetGroupData(string XML)
        {
            // Expects a UPnP event body: propertyset, then property, whose text is the escaped
            // zone group state XML. ReadString unescapes that text and XElement.Parse parses it a
            // second time.
            StringReader stringReader = new StringReader(XML);
            XmlTextReader txtReader = new XmlTextReader(stringReader);

            txtReader.Read();
            txtReader.MoveToContent();

            if (txtReader.LocalName == "propertyset")
            {
                txtReader.Read();
                txtReader.MoveToContent();

                // If the element after propertyset is not property, the reader stays where it is
                // and ReadString reads from there.
                if (txtReader.LocalName == "property")
                {
                    txtReader.Read();
                    txtReader.MoveToContent();
                }

                string txt = txtReader.ReadString();

                XElement zoneGroupState = XElement.Parse(txt);

                foreach (var zoneGroup in zoneGroupState.Descendants("ZoneGroup"))
                {
                    var temp = CreateGroup(zoneGroup);

                    // A group whose coordinator already has a static DeviceControl is marked not
                    // new, so CreateGroupInstances reuses that control instead of building one.
                    if (temp != null)
                        if (SystemManager.ContainsStaticGroupName(temp.CoordinatorName))
                        {
                            temp.IsNew = false;
                        }
                        else
                        {
                            temp.IsNew = true;
                        }

                    if (temp != null)
                    {
                        SystemManager.AddWelratraGroup(temp);
                    }
                }

                Logger.PrintLine("Done Getting Group Info.");
                // Runs after every ZoneGroup has been added, so it sees the whole topology.
                CreateGroupInstances();
            }
            else
            {
                CrestronConsole.PrintLine("Could Not Parse Group Information.");
            }
        }

        private WelratraGroup CreateGroup(XElement zoneXml)
        {
            // Members carrying an Invisible attribute are skipped; when none remain, the group is
            // dropped and null is returned.
            var zone = zoneXml.Descendants("ZoneGroupMember");
            IList<XElement> validZones = new List<XElement>();
            foreach (var z in zone)
            {
                if (z.Attribute("Invisible") == null)
                {
                    validZones.Add(z);
                }
            }
            if (validZones.Count > 0)
            {
                WelratraGroup groupResult = new WelratraGroup();
                // Coordinator and ID are read with .Value, so a ZoneGroup missing either attribute
                // throws.
                groupResult.CoordinatorUUID = zoneXml.Attribute("Coordinator").Value;
                groupResult.GroupId = zoneXml.Attribute("ID").Value;
                groupResult.HouseholdId = SystemManager.HouseholdId;

                foreach (var xElement in validZones)
                {

                    WelratraPlayer tempPlayer = new WelratraPlayer()
                    {
                        PlayerName = xElement.Attribute("ZoneName").Value,
                        UUID = xElement.Attribute("UUID").Value,
                        Location = xElement.Attribute("Location").Value,
                    };

                    groupResult.Players.Add(tempPlayer);

                    // The group name joins visible player names in document order: Kitchen, then
                    // Den, gives "Kitchen + Den".
                    if (groupResult.GroupName == null)
                    {
                        groupResult.GroupName = tempPlayer.PlayerName;
                    }
                    else
                    {
                        groupResult.GroupName = groupResult.GroupName + " + " + tempPlayer.PlayerName;
                    }

                    if (groupResult.CoordinatorUUID == tempPlayer.UUID)
                    {
                        groupResult.CoordinatorName = tempPlayer.PlayerName;
                        groupResult.WebsocketUrl = tempPlayer.Location.Replace("http", "wss").Replace("1400", "1443").Replace("xml/device_description.xml", "websocket/api");
                        Logger.PrintLine("-+-+-+-+-+-+-+-+-+-+-+WebsocketUrl+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-" + groupResult.WebsocketUrl);

                        groupResult.BaseUrl = tempPlayer.Location.Replace("/xml/device_description.xml", "");
                    }
                }

                // Players are appended to the global SystemManager.PlayerList, which is why
                // GroupTopologyTimerCallback clears it before re-parsing.
                foreach (var player in groupResult.Players)
                {
                    player.CoordinatorName = groupResult.CoordinatorName;
                    SystemManager.PlayerList.Add(player);
                }               
                return groupResult;
            }
            else
                return null;
        }

        /// <summary>
        /// Used to create group instances of device control class based on group topology.
        /// </summary>
        public void CreateGroupInstances()
        {
            Logger.PrintLine("Creating Group Instances...");

            if (SystemManager.LoggingEnabled) SystemManager.PrintGroupStuctures();
            // New groups get a fresh DeviceControl, keyed by coordinator name in the static groups
            // and by group name in the dynamic groups. Known coordinators keep their
            // DeviceControl; it is re-added under the current group name, given the new ID,
            // household and name, and resubscribed to volume, playback and metadata.
            foreach (var group in SystemManager.GroupList)
            {
                if (group.IsNew)
                {
                    DeviceControl tempControl = new DeviceControl();
                    DeviceDriver tempDriver = new DeviceDriver();
                    WebSocketConnection tempConnection = new WebSocketConnection();
                    DeviceDataManager tempData = new DeviceDataManager();

                    tempDriver.GroupName = group.GroupName;
                    tempDriver.GroupId = group.GroupId;
                    // Every driver created here is marked as its group's coordinator.
                    tempDriver.IsGroupCoordinator = true;
                    tempDriver.GroupCoordinatorName = group.CoordinatorName;
                    tempDriver.GroupCoordinatorUUID = group.CoordinatorUUID;

                    Logger.PrintLine("---------------------------WebsocketURL---------------------" + group.WebsocketUrl);
                    tempDriver.WebsocketUrl = group.WebsocketUrl;
                    tempDriver.Connection = tempConnection;
                    tempDriver.HouseholdId = group.HouseholdId;
                    tempDriver.BaseUrl = group.BaseUrl;
                    tempDriver.Players = group.Players;

                    tempConnection.GroupName = group.GroupName;
                    tempData.GroupName = group.GroupName;
                    tempControl.deviceDriverInstance = tempDriver;
                    tempControl.deviceConnectionInstance = tempConnection;
                    tempControl.deviceDataManagerInstance = tempData;

                    SystemManager.AddStaticGroup(tempDriver.GroupCoordinatorName, tempControl);
                    Logger.PrintLine(tempControl.deviceDriverInstance.GroupCoordinatorName + " Created.");
                    SystemManager.AddDynamicGroup(tempDriver.GroupName, tempControl);
                    Logger.PrintLine(tempControl.deviceDriverInstance.GroupName + " Added to group list.");
                }
                else
                {
                    // Errors are logged per group, so one failing group does not stop the rest.
                    try
                    {
                        DeviceControl tempControl = SystemManager.GetStaticGroupDeviceControl(group.CoordinatorName);
                        if (tempControl != null)
                        {
                            SystemManager.AddDynamicGroup(group.GroupName, tempControl);
                            tempControl.deviceDriverInstance.GroupId = group.GroupId;
                            tempControl.deviceDriverInstance.HouseholdId = group.HouseholdId;
                            tempControl.deviceDriverInstance.GroupName = group.GroupName;
                            tempControl.deviceDriverInstance.SubscribeToGroupVolume();
                            tempControl.deviceDriverInstance.SubscribeToPlayback();
                            tempControl.deviceDriverInstance.SubscribeToPlaybackMetadata();
                        }
                        else
                            Logger.PrintLine("Could not retrieve coordinator group: " + group.CoordinatorName);
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Exception("Exception occured when updating the dynamic group dictionary", e);
                        Logger.PrintLine("Exception occured when retrieving coordinator: " + group.CoordinatorName);

                    }

                }
            }

            Logger.PrintLine("Group Instances Created.");

            if (SystemManager.LoggingEnabled) SystemManager.PrintGroupStuctures();

            // Raised after the loop; its handler fetches favorites during startup or otherwise
            // completes the system driver.
            TriggerGroupTopologyCompleteEvent(true);
        }
          
        /// <summary>
        /// Prints all groups in the global dictionary 
        /// </summary>
        public void PrintGroupTopology()
        {
            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Printing Group Topology...");

            foreach (var item in SystemManager.GroupList)
            {
                CrestronConsole.PrintLine("");

                CrestronConsole.PrintLine("Group Name: " + item.GroupName);
                CrestronConsole.PrintLine("Group ID: " + item.GroupId);
                CrestronConsole.PrintLine("Group UUID: " + item.CoordinatorUUID);
                CrestronConsole.PrintLine("Household ID: " + item.HouseholdId);
                CrestronConsole.PrintLine("WebSocket URL: " + item.WebsocketUrl);
                CrestronConsole.PrintLine("Number Of Players: " + item.Players.Count);

                foreach (var player in item.Players)
                {
                    CrestronConsole.PrintLine("\tPlayer Name: " + player.PlayerName);
                    CrestronConsole.PrintLine("\tPlayer Location: " + player.Location);
                    CrestronConsole.PrintLine("\tPlayer UUID: " + player.UUID);
                    CrestronConsole.PrintLine("\tPlayer Coordinator: " + player.CoordinatorName);
                }
            }
        }

        /// <summary>
        /// Prints all players in the global list
        /// </summary>
        public void PrintPlayerList()
        {
            CrestronConsole.PrintLine("");
            CrestronConsole.PrintLine("Printing List Of Players...");
            foreach (var item in SystemManager.PlayerList)
            {
                CrestronConsole.PrintLine("");
                CrestronConsole.PrintLine("\tPlayer Name: {0}", item.PlayerName);
                CrestronConsole.PrintLine("\tPlayer Location: {0}", item.Location);
                CrestronConsole.PrintLine("\tPlayer UUID: {0}", item.UUID);
                CrestronConsole.PrintLine("\tPlayer Coordinator: {0}", item.CoordinatorName);
            }
        }

        public void GetFavorites()
        {
            // Fetches favorites from the first static group with the GettingFavorites event
            // raised.
            DeviceControl tempControl = SystemManager.GetFirstStaticGroupDeviceControl();
            if (tempControl != null) GetFavorites(tempControl.deviceDriverInstance.WebsocketUrl, true);
        }
        
        /// <summary>
        /// Revrieves the first groups websocket url
        /// </summary>
        private void RefreshFavoritesTimerCallback(object param)
        {
            // The timer refresh passes false, so GettingFavorites and its busy flags are skipped.
            // FavoritesComplete still fires and rearms the timer, giving a refresh about every 20
            // s.
            DeviceControl tempControl = SystemManager.GetFirstStaticGroupDeviceControl();
            if (tempControl != null) GetFavorites(tempControl.deviceDriverInstance.WebsocketUrl, false);
        }

        /// <summary>
        /// Sends SOAP request for favorites
        /// </summary>
        /// <param name="websocketurl">Ex. wss://IP:1443/websocket/api</param>
        public void GetFavorites(string websocketurl, bool parmSendevent)
        {
            Logger.PrintLine("GET FAVORITES");
            if (!string.IsNullOrEmpty(websocketurl))
            {
                Logger.PrintLine("GET FAVS - NOT EMPTY");
                if(parmSendevent)TriggerGettingFavoritesEvent(true);

                string baseUrl = websocketurl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaServer/ContentDirectory/Control");
  
                _httpClient = new HttpClient();
                _httpClient.Url.Parse(baseUrl);

                _httpRequest = new HttpClientRequest();
                // SOAPAction names the ContentDirectory Browse action, matching the body below.
                _httpHeader = new HttpHeader("SOAPAction", "urn:schemas-upnp-org:service:ContentDirectory:1#Browse");
                _httpRequest.Url.Parse(baseUrl);
                _httpRequest.RequestType = RequestType.Post;
                _httpRequest.Header.AddHeader(_httpHeader);
                _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
                _httpRequest.KeepAlive = false;

                StringBuilder requestContent = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                requestContent.Append("<s:Envelope s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                requestContent.Append("<s:Body>");
                requestContent.Append("<u:Browse xmlns:u=\"urn:schemas-upnp-org:service:ContentDirectory:1\">");
                // Browses the direct children of object FV:2, starting at index 0 and asking for
                // at most 100 entries.
                requestContent.Append("<ObjectID>FV:2</ObjectID>");
                requestContent.Append("<BrowseFlag>BrowseDirectChildren</BrowseFlag>");
                requestContent.Append("<Filter />");
                requestContent.Append("<StartingIndex>0</StartingIndex>");
                requestContent.Append("<RequestedCount>100</RequestedCount>");
                requestContent.Append("<SortCriteria />");
                requestContent.Append("</u:Browse>");
                requestContent.Append("</s:Body>");
                requestContent.Append("</s:Envelope>");

                _httpRequest.ContentString = requestContent.ToString();

                try
                {
                    // The reply is handled in HttpResponseCallback; a dispatch exception is only
                    // logged.
                    _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
                }
                catch (Exception e)
                {
                    Logger.PrintLine(e.Message);
                }
            }
            else
            {
                Logger.PrintLine("Please Enter URL.");
            }
        }

        /// <summary>
        /// Process http response from favorites request.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="error"></param>
        private void HttpResponseCallback(HttpClientResponse response, HTTP_CALLBACK_ERROR error)
        {
            Logger.PrintLine("");
            Logger.PrintLine("Favorites HttpResponse Callback.");
            Logger.PrintLine("Status: " + error.ToString());

            // Each failure branch still raises FavoritesComplete, so BusyStatus clears and the
            // refresh timer rearms. A body without "FV:2" is treated as having no favorites.
            if (response != null)
            {
                response.Encoding = Encoding.UTF8;
                if (response.ContentString != null)
                {
                    if (response.ContentString.Contains("FV:2"))
                    {
                        ParseFavorites(response.ContentString);
                    }
                    else
                    {
                        Logger.PrintLine("No Favorites Found.");
                        ErrorLog.Error("Welratra System - No Favorites Found.");
                        TriggerFavoritesCompleteEvent(true);
                    }
                }
                else
                {
                    Logger.PrintLine("Error Getting Favorites.");
                    ErrorLog.Error("Welratra System - Error Getting Favorites.");
                    TriggerFavoritesCompleteEvent(true);
                }
            }
            else
            {
                Logger.PrintLine("Error Getting Favorites.");
                ErrorLog.Error("Welratra System - Error Getting Favorites.");
                TriggerFavoritesCompleteEvent(true);
            }
        }

        /// <summary>
        /// Parses Http Response for Favorites
        /// </summary>
        /// <param name="response"></param>
        public void ParseFavorites(string response)
        {
            Logger.PrintLine("Parsing Favorites...");

            BrowseReponse browseResult = null;

            XDocument doc = XDocument.Parse(response);
            // Scans every element for a name containing BrowseResponse; if several match, the last
            // one is kept.
            foreach (var xelement in doc.Descendants())
            {
                if (xelement.Name.Contains("BrowseResponse"))
                {
                    browseResult = GetBrowseReponse(xelement);
                }
            }

            if (SystemManager.LoggingEnabled)
            {
                CrestronConsole.PrintLine("");
                CrestronConsole.PrintLine("Number Of Favorites: " + browseResult.NumberReturned);
            }

            // NumberReturned is text parsed as UInt16; a count of 0 leaves the previous
            // FavoritesList in place.
            if (UInt16.Parse(browseResult.NumberReturned) != 0)
            {
                // The Result text is handed to WelratraItem.Parse, whose list replaces
                // SystemManager.FavoritesList.
                SystemManager.FavoritesList = WelratraItem.Parse(browseResult.Result);
            }
            else
            {
                Logger.PrintLine("Welratra System - No Favorites Found");
            }

            TriggerFavoritesCompleteEvent(true);
        }

        /// <summary>
        /// Creates BrwoseResponse Object
        /// </summary>
        /// <param name="xcon"></param>
        /// <returns></returns>
        public BrowseReponse GetBrowseReponse(XContainer xcon)
        {
            // Children are looked up by name without a namespace; a missing one makes Element
            // return null and .Value throw.
            BrowseReponse reponse = new BrowseReponse()
            {
                Result = xcon.Element("Result").Value,
                NumberReturned = xcon.Element("NumberReturned").Value,
                TotalMatches = xcon.Element("TotalMatches").Value,
                UpdateID = xcon.Element("UpdateID").Value
            };
            return reponse;
        }
        
        #region Event Handlers
        private void SystemDriver_DiscoveryStartedEvent(object sender, DiscoveryStartedEventArgs e)
        {
            Logger.PrintLine("Discovery Started.");
            BusyStatus = "true";
            DiscoveringGroups = "true";
            SystemDriverComplete = "false";
            // Each handler that changes a status string calls playerBusyUpdate_Sendback so the
            // listener sees the new values.
            playerBusyUpdate_Sendback();
        }

        private void SystemDriver_DiscoveryCompleteEvent(object sender, DiscoveryCompleteEventArgs e)
        {
            Logger.PrintLine("Discovery Complete.");
            BusyStatus = "false";
            DiscoveringGroups = "false";
            playerBusyUpdate_Sendback();
            // The subscription uses the first enumerated entry of DiscoveryList; with no entries,
            // the chain stops here.
            if (SystemManager.DiscoveryList.Count > 0)
            {
                var temp = SystemManager.DiscoveryList.Values.First();
                Logger.PrintLine("Subscribing To Group Topolgy On: " + temp.GroupName);
                SubscribeToGroupTopology(temp.WebsocketUrl);
            }
            else
            {
                Logger.PrintLine("Discovery list is empty!");
            }
        }

        private void SystemDriver_GroupTopologyStartedEvent(object sender, GroupTopologyStartedEventArgs e)
        {
            Logger.PrintLine("Group Topolgy Started.");
            BusyStatus = "true";
            DiscoveringGroups = "true";
            playerBusyUpdate_Sendback();
        }

        private void SystemDriver_GroupTopologyCompleteEvent(object sender, GroupTopologyCompleteEventArgs e)
        {
            Logger.PrintLine("Group Topology Complete.");
            BusyStatus = "false";
            DiscoveringGroups = "false";
            playerBusyUpdate_Sendback();

            // During startup, a topology completion leads to the favorites fetch, whose completion
            // raises SystemDriverComplete. After startup, SystemDriverComplete is raised directly.
            // Without static groups, nothing further is raised.
            if (SystemManager.ContainsStaticGroups())
            {
                if (Startup)
                {
                    DeviceControl tempControl = SystemManager.GetFirstStaticGroupDeviceControl();
                    if (tempControl != null)
                        GetFavorites(tempControl.deviceDriverInstance.WebsocketUrl, true);
                }
                else
                {
                    TriggerSystemDriverCompleteEvent(true);
                }
            }
            else
            {
                Logger.PrintLine("Could Not Create Group Instances.");
                ErrorLog.Error("Welratra System - Could Not Create Group Instances.");
            }
        }
        #endregion

        #region NEW Event Handlers
        private void SystemDriver_GettingFavoritesEvent(object sender, GettingFavoritesEventArgs e)
        {
            Logger.PrintLine("Getting Favorites.");
            BusyStatus = "true";
            GettingFavorites = "true";
            playerBusyUpdate_Sendback();
        }

        private void SystemDriver_FavoritesCompleteEvent(object sender, FavoritesCompleteEventArgs e)
        {
            Logger.PrintLine("Favorites Complete.");
            BusyStatus = "false";
            GettingFavorites = "false";
            playerBusyUpdate_Sendback();
            // Startup is still true only for the first favorites load, so SystemDriverComplete
            // follows it just once per startup.
            if (Startup)
            {
                TriggerSystemDriverCompleteEvent(true);
            }

            // Rearmed after every favorites load, so each refresh schedules the next one 20000 ms
            // later.
            _refreshFavoritesTimer.Reset(20000);
        }

        private void SystemDriver_SystemDriverCompleteEvent(object sender, SystemDriverCompleteEventArgs e)
        {
            Logger.PrintLine("System Driver Complete.");
            SystemDriverComplete = "true";
            playerBusyUpdate_Sendback();
            // With Startup cleared, later topology completions skip the favorites fetch and
            // ThirdPartyMediaServer requests are ignored.
            Startup = false;
        }
        #endregion

        #region Callbacks
        private void DiscoverGroupsTimerCallback(object o)
        {
            Logger.PrintLine("Discovery Timer Callback.");
            // Fires 10 s after DiscoverGroups and ends discovery.
            StopDiscovery();
        }

        private void SubscribeToGroupTopologyTimerCallback(object o)
        {
            Logger.PrintLine("Subscribe To Group Topology Timer Callback.");
            // Hourly renewal of the topology subscription.
            SubscribeToGroupTopology();
        }

        private void GroupTopologyTimerCallback(object o) 
        {
            Logger.PrintLine("Group Topology Timer Callback.");
            // Groups, players and dynamic groups are emptied first because CreateGroup and
            // CreateGroupInstances append to them. Static groups stay, so existing DeviceControls
            // are reused.
            SystemManager.ClearWelratraGroups();
            SystemManager.PlayerList.Clear();
            SystemManager.ClearDynamicGroups();
            GetGroupData(groupDataXML);
        }
        #endregion

        #region Receive Handler
        /// <summary>
        /// Called When The UDPServer Receives Data
        /// </summary>
        /// <param name="udpReceive"></param>
        /// <param name="bytesReceived"></param>
        public void ReceiveCallback(UDPServer udpReceive, int bytesReceived)
        {
            Logger.PrintLine("");
            Logger.PrintLine("Receive Callback.");
          


            // create copy of received data
            byte[] data = new byte[bytesReceived];
            // Only bytesReceived bytes are copied, because IncomingDataBuffer is sized for the
            // largest datagram.
            Buffer.BlockCopy(udpReceive.IncomingDataBuffer, 0, data, 0, bytesReceived);

            string dataString = Encoding.UTF8.GetString(data, 0, data.Length);

            // Keeps replies that contain Welratra and GROUPINFO, and skips any containing "alive",
            // such as SSDP alive announcements.
            if (dataString.Contains("Welratra") && 
                dataString.Contains("GROUPINFO") && 
                !dataString.Contains("alive"))
            {
                Logger.PrintLine("Welratra Group Found. Parse Data.");
                ParseData(dataString);
            }

            // Rearmed after each datagram so further replies are read until StopDiscovery disables
            // the endpoint.
            _udpClient.ReceiveDataAsync(ReceiveCallback);
        }
        public void HttpRequestEventHandler(object sender, OnHttpRequestArgs requestArgs)
        {
            Logger.PrintLine("HTTP Server Request Received.");

            requestArgs.Request.Encoding = Encoding.UTF8;
            // A ThirdPartyMediaServer body is parsed at once, but only during startup; after
            // startup the handler returns before the response fields below are set.
            if(requestArgs.Request.ContentString.Contains("ThirdPartyMediaServer"))
            {
                if (Startup)
                {
                    TriggerGroupTopologyStartedEvent(true);
                    GetGroupData(requestArgs.Request.ContentString);
                }
                else
                {
                    return;
                }             
            }
            else if(requestArgs.Request.Header.RequestType == "NOTIFY" && requestArgs.Request.ContentString.Contains("ZoneGroups"))
            {
                // ZoneGroups NOTIFY messages are debounced: each one stores its body and restarts
                // a 3000 ms timer, so a burst of notifications leads to one rebuild from the last
                // body.
                TriggerGroupTopologyStartedEvent(true);
                groupTopologyTimer.Reset(3000);
                requestArgs.Request.Encoding = Encoding.UTF8;
                groupDataXML = requestArgs.Request.ContentString;
            }
            
            // Acknowledged with 200 OK and no keep-alive.
            requestArgs.Response.KeepAlive = false;
            requestArgs.Response.Code = 200;
            requestArgs.Response.ResponseText = "OK";
        }
        #endregion
	    /// <summary>
	    /// Invokes PlayerBusyUpdate when a listener is set.
	    /// </summary>
	    private void playerBusyUpdate_Sendback()
        {
            if (PlayerBusyUpdate != null)
            {
                PlayerBusyUpdate();
            }
        }
    }
}
