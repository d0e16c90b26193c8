/*
 * Keeps fixed-size string arrays and fields that a control UI reads to show media groups, their
 * players, now-playing text and busy flags, and tells the UI through optional parameterless
 * callbacks after each set of values is written. The constructor hooks the static SystemDriver
 * progress events, either at once or when the driver's delayed initialization reports in, and
 * those handlers only set status strings and fire the busy callback. Refresh methods walk
 * SystemManager.GroupList and PlayerList in order, so a slot index in every array is the position
 * of that group or player in those lists. SetGroup picks a group by its 1-based UI index, binds
 * that group's device driver and takes a snapshot of the per-player selection flags.
 * UpdatePlayerSelectedFeedback toggles flags, and AddOrRemovePlayers turns any differences from
 * the snapshot into SOAP POSTs that add players to the group or take them out.
 */
using System;
using Crestron.SimplSharp;                   // For Basic SIMPL# Classes
using Crestron.SimplSharp.Net.Http;          // For Http
using System.Text;
namespace CallaTo
{
    public class GroupingUI
    {
        //Instance Variable
        private const UInt16 Maxitems = 32;
        /// <summary>
        /// Assigned either by the constructor's immediate lookup or later by the
        /// initialization-complete handler.
        /// </summary>
        public SystemDriver SystemDriverInstance;
        /// <summary>
        /// Driver of the group chosen in SetGroup. GetPlaybackMetadata, AddOrRemovePlayers,
        /// AddPlayerToGroup and the HTTP callback use it without a null check, so a successful
        /// SetGroup has to come before them.
        /// </summary>
        public DeviceDriver DeviceInstance;
        //Actions
        public DelegateFn PlayerBusyUpdate { get; set; }
        public DelegateFn GroupsListUpdate { get; set; }
        public DelegateFn GroupsNowPlayingUpdate { get; set; }
        public DelegateFn GroupsPlaybackStatusUpdate { get; set; }
        public DelegateFn PlayersListUpdate { get; set; }
        public DelegateFn PlayersSelectedUpdate { get; set; }
        public DelegateFn NowPlayingInfoUpdate { get; set; }
        //Driver Data Output
        public string[]  ListOfGroupNames;
        /// <summary>
        /// Track name and artwork URL per group slot, filled by GroupsNowPlayingInfoRefresh. A slot
        /// whose group has no device control keeps whatever it held before.
        /// </summary>
        public string[] ListOfNowPlayingInfo;
        public string[] ListOfNowPlayingImageURL;
        /// <summary>
        /// Per-group "True" or "False", produced by bool.ToString on the driver's IsPlaying.
        /// </summary>
        public string[] ListOfPlaybackStatus;
        /// <summary>
        /// Count of groups written by the last GroupsListRefresh; slots past this count may hold
        /// values from an earlier refresh.
        /// </summary>
        public UInt16 NumberOfGroups;
        public UInt16[] NumberOfPlayersInGroup;
        /// <summary>
        /// Four display lines per group slot built by GroupsListRefresh: the first player plainly,
        /// later players prefixed with "+ ", and groups over three players summarized.
        /// </summary>
        public string[] Player1Name;
        public string[] Player2Name;
        public string[] Player3Name;
        public string[] Player4Name;
        
        public string[] ListOfPlayerNames;
        /// <summary>
        /// Per-player "True"/"False" membership flags for the selected group, in PlayerList order.
        /// The UI toggles them, and AddOrRemovePlayers compares them with each player's actual
        /// coordinator.
        /// </summary>
        public string[] ListOfSelectedFeedback;
        /// <summary>
        /// Snapshot taken when a group is selected. IsPlayerListChanged compares against it to
        /// decide whether any grouping request is needed.
        /// </summary>
        public string[] PreviousListOfSelectedFeedback;
        public UInt16 NumberOfPlayers;

        /// <summary>
        /// Metadata of the selected group only, copied from DeviceInstance by GetPlaybackMetadata.
        /// </summary>
        public string NowPlayingContainerName;
        public string NowPlayingProviderName;
        public string NowPlayingTrackName;
        public string NowPlayingArtist;
        public string NowPlayingAlbum;
        public string NowPlayingImageURL;

        /// <summary>
        /// These hold lowercase "true"/"false" strings set by the SystemDriver event handlers, and
        /// stay null until the first such event.
        /// </summary>
        public string BusyStatus;
        public string DiscoveringGroups;
        public string GettingFavorites;
        public string SystemDriverComplete;
        //URI Value
        private HttpClient _httpClient;
        /// <summary>
        /// Both HTTP fields are replaced on every add or remove call. Each request is dispatched
        /// asynchronously before the next call overwrites the reference.
        /// </summary>
        private HttpClientRequest _httpRequest;
        /// <summary>
        /// Name of the group chosen in SetGroup, used by PlayersSelectedFeedbackRefresh to find
        /// that group again in GroupList.
        /// </summary>
        private String _dynamicGroupName;
        //Feedback
        bool _groupingChanged = false;

        //Constructor
        public GroupingUI()
        { 
            //Initialization
            ListOfGroupNames = new string[Maxitems];
            ListOfNowPlayingInfo = new string[Maxitems];
            ListOfNowPlayingImageURL = new string[Maxitems]; 
            ListOfPlaybackStatus = new string[Maxitems];
            ListOfPlayerNames = new string[Maxitems];
            ListOfSelectedFeedback = new string[Maxitems];
            PreviousListOfSelectedFeedback = new string[Maxitems];
            // Both selection lists start as empty strings rather than null, so Equals in
            // IsPlayerListChanged and the comparison in UpdatePlayerSelectedFeedback work before
            // any group is selected.
            for (UInt16 i = 0; i < Maxitems; i++)
            {
                ListOfSelectedFeedback[i] = "";
                PreviousListOfSelectedFeedback[i] = "";
            }
            NumberOfPlayersInGroup = new UInt16[Maxitems];
            Player1Name = new string[Maxitems];
            Player2Name = new string[Maxitems];
            Player3Name = new string[Maxitems];
            Player4Name = new string[Maxitems];
            //Instance Init
            SystemDriver systemDriver = SystemManager.GetSystemDriverInstance(SystemDriverInstance_InitializationCompleteEvent);
            if (systemDriver != null)
            {
                SystemDriverInstance = systemDriver;
                // The events are static members of SystemDriver, so the handlers attach to the
                // type rather than to the instance just obtained.
                SystemDriver.DiscoveryStartedEvent += new DiscoveryStartedEventHandler(SystemDriverInstance_DiscoveryStartedEvent);
                SystemDriver.DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriverInstance_DiscoveryCompleteEvent);
                SystemDriver.GettingFavoritesEvent += new GettingFavoritesEventHandler(SystemDriver_GettingFavoritesEvent);
                SystemDriver.FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);
                SystemDriver.GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);
                SystemDriver.GroupTopologyCompleteEvent += new GroupTopologyCompleteEventHandler(SystemDriver_GroupTopologyCompleteEvent);
                SystemDriver.SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);
            }    
        }
        /// <summary>
        /// Gets the information needed to populate the UI. 
        /// This method should be called only if the system is complete. (IMPORTANT)
        /// </summary>
        public void GetGroupingInfo()
        {
            //Get the Info
            GroupsListRefresh();
            GroupsNowPlayingInfoRefresh();
            GroupsPlaybackStatusRefresh();
            PlayersListRefresh();
        }
        /// <summary>
        /// Subscribes to Device Driver Events.
        /// </summary>
        public void SubscribeToEvents()
        {
            if (DeviceInstance != null)
            {
                // Paired with UnsubscribeToEvents, which SetGroup calls before switching drivers,
                // so only the selected group's driver feeds metadata into this object.
                DeviceInstance.PlaybackMetaDataChangeEvent += new PlaybackMetaDataChangeEventHandler(DeviceInstance_PlaybackMetaDataChangeEvent);     
            }
        }
        /// <summary>
        /// Unsubscribes to Device Driver Events.
        /// </summary>
        public void UnsubscribeToEvents()
        {
            if (DeviceInstance != null)
            {
                // Removing a freshly created delegate works because delegates compare equal when
                // target and method match, so this detaches the handler added in
                // SubscribeToEvents.
                DeviceInstance.PlaybackMetaDataChangeEvent -= new PlaybackMetaDataChangeEventHandler(DeviceInstance_PlaybackMetaDataChangeEvent);     
            }
        }
        /// <summary>
        /// This method gets the playback metadata for the selected group.
        /// </summary>
        public void GetPlaybackMetadata()
        {
            // Copies the selected group's metadata into the public fields and then fires
            // NowPlayingInfoUpdate. It runs on group selection and on every metadata change event
            // from the bound driver.
            NowPlayingContainerName = DeviceInstance.NowPlayingContainerName;
            NowPlayingProviderName = DeviceInstance.NowPlayingProviderName;
            NowPlayingTrackName = DeviceInstance.NowPlayingTrackName;
            NowPlayingArtist = DeviceInstance.NowPlayingArtist;
            NowPlayingAlbum = DeviceInstance.NowPlayingAlbum;
            NowPlayingImageURL = DeviceInstance.NowPlayingImageURL;

            nowPlayingInfoUpdate_Sendback();
        }
        /// <summary>
        /// This method refreshes the groups list.
        /// </summary>
        public void GroupsListRefresh()
        {
            Logger.PrintLine("GroupingUI - GroupsListRefresh().");
            //Check System Manager
            if (SystemManager.ContainsWelratraGroups())
            {
                                
                // i is the slot index and equals the group's position in GroupList. All per-group
                // arrays share it.
                Int32 i = 0;
                //Iterate through group list and populate the UI Array
                foreach (WelratraGroup group in SystemManager.GroupList)
                {
                    ListOfGroupNames[i] = group.GroupName; 
                    NumberOfPlayersInGroup[i] = Convert.ToUInt16(group.Players.Count); 
                    // The player count is tested case by case. A group of 5 gives Player1 the
                    // first name, Player2 "+ " and the second name, Player3 "+ 3 More" and Player4
                    // "...". A group with zero players matches no branch and keeps the slot's
                    // previous names.
                    if (group.Players.Count == 1)
                    {
                        Player1Name[i] = group.Players[0].PlayerName; 
                        Player2Name[i] = ""; 
                        Player3Name[i] = ""; 
                        Player4Name[i] = ""; 
                    }
                    if (group.Players.Count == 2)
                    {
                        Player1Name[i] = group.Players[0].PlayerName; 
                        Player2Name[i] = "+ " + group.Players[1].PlayerName; 
                        Player3Name[i] = ""; 
                        Player4Name[i] = ""; 
                    }
                    if (group.Players.Count == 3)
                    {
                        Player1Name[i] = group.Players[0].PlayerName; 
                        Player2Name[i] = "+ " + group.Players[1].PlayerName; 
                        Player3Name[i] = "+ " + group.Players[2].PlayerName;  
                        Player4Name[i] = "";
                    }
                    if (group.Players.Count > 3)
                    {
                        Player1Name[i] = group.Players[0].PlayerName; 
                        Player2Name[i] = "+ " + group.Players[1].PlayerName; 
                        Player3Name[i] = "+ " + (group.Players.Count-2) + " More"; 
                        Player4Name[i] = "...";
                    }
                    i++;
                }
                // Slots past the new count are not cleared, so only the first NumberOfGroups
                // entries reflect the current list.
                NumberOfGroups = Convert.ToUInt16(i);
                groupsListUpdate_Sendback();
                
            }
            else
            {
                // With no groups, the arrays are left untouched and no callback fires.
                Logger.PrintLine("GroupingUI - GroupsListRefresh(). No Groups.");
            }
        }
        /// <summary>
        /// This method refreshes the now playing info for each group.
        /// </summary>
        public void GroupsNowPlayingInfoRefresh()
        {
            Logger.PrintLine("GroupingUI - NowPlayingInfoRefresh().");
            //Check System Manager
            if (SystemManager.ContainsWelratraGroups())
            {
                Int32 i = 0;
                //Iterate through group list and populate the UI Array
                foreach (WelratraGroup group in SystemManager.GroupList)
                {
                    // Each group's device control is looked up by group name. i still advances
                    // when none is found, so slots stay aligned with GroupList and with
                    // ListOfGroupNames.
                    DeviceControl device = SystemManager.GetDynamicGroupDeviceControl(group.GroupName);
                    if (device != null)
                    {
                        ListOfNowPlayingInfo[i] = device.deviceDriverInstance.NowPlayingTrackName;
                        ListOfNowPlayingImageURL[i] = device.deviceDriverInstance.NowPlayingImageURL;
                    }
                    i++;
                }
                groupsNowPlayingUpdate_Sendback();  
            }
            else
            {
                Logger.PrintLine("GroupingUI - NowPlayingInfoRefresh(). No Groups.");
            }
        }
        /// <summary>
        /// This method refreshes the playback status for each group.
        /// </summary>
        public void GroupsPlaybackStatusRefresh()
        {
            Logger.PrintLine("GroupingUI - GroupsPlaybackStatusRefresh().");
            //Check System Manager
            if (SystemManager.ContainsWelratraGroups())
            {
                Int32 i = 0;
                //Iterate through group list and populate the UI Array
                foreach (WelratraGroup group in SystemManager.GroupList)
                {
                    DeviceControl device = SystemManager.GetDynamicGroupDeviceControl(group.GroupName);
                    if (device != null)
                    {
                        // A group without a device control keeps its previous status text in this
                        // slot.
                        ListOfPlaybackStatus[i] = device.deviceDriverInstance.IsPlaying.ToString();
                    }
                    i++;
                }
                groupsPlaybackStatusUpdate_Sendback();  
            }
            else
            {
                Logger.PrintLine("GroupingUI - GroupsPlaybackStatusRefresh(). No Groups.");
            }
        }
        /// <summary>
        /// This method refreshes the list of players.
        /// </summary>
        public void PlayersListRefresh()
        {        
            Logger.PrintLine("GroupingUI - PlayersListRefresh().");
            // Unlike the group refreshes, this checks only for a null list. An empty list sets
            // NumberOfPlayers to 0 and still fires the callback.
            if (SystemManager.PlayerList != null)
            {
                Int32 i = 0;
                //Iterate through player name list and populate the UI Array
                foreach (WelratraPlayer player in SystemManager.PlayerList)
                {
                    ListOfPlayerNames[i] = player.PlayerName; 
                    i++;
                }
                NumberOfPlayers = Convert.ToUInt16(i);
                playersListUpdate_Sendback();
            }
            else
            {
                Logger.PrintLine("GroupingUI - PlayersListRefresh(). No Players.");
            }
        }
        /// <summary>
        /// This method refreshes the Player Selected Feedback.
        /// </summary>
        public void PlayersSelectedFeedbackRefresh()
        {
            Logger.PrintLine("GroupingUI - PlayersSelectedFeedbackRefresh().");
            if (SystemManager.ContainsWelratraGroups())
            {
                WelratraGroup selectedGroup = null;
                // The loop does not stop at the first match, so with duplicate group names the
                // last matching group wins.
                foreach (WelratraGroup group in SystemManager.GroupList)
                {
                    if (_dynamicGroupName == group.GroupName)
                    {
                        selectedGroup = group;
                    }
                }
                if ((SystemManager.PlayerList != null) && (selectedGroup != null))
                {
                    Int32 i = 0;
                    foreach (WelratraPlayer player in SystemManager.PlayerList)
                    {
                        // A player is flagged "True" when its coordinator name equals the selected
                        // group's coordinator, meaning it already belongs to that group. Every
                        // player in PlayerList gets a flag, in list order.
                        if (player.CoordinatorName == selectedGroup.CoordinatorName)
                        {
                            ListOfSelectedFeedback[i] = "True"; 
                        }
                        else
                        {
                            ListOfSelectedFeedback[i] = "False"; 
                        }
                        i++;
                    }
                    Logger.PrintLine("GroupingUI - PlayersSelectedFeedbackRefresh() Complete.");
                    playersSelectedFeedbackUpdate_Sendback();
                }
                else
                {
                    // Both failure branches log the same message and fire no callback, so the
                    // selection flags keep their previous values.
                    Logger.PrintLine("GroupingUI - PlayersSelectedFeedbackRefresh(). No Players.");
                }
            }
            else
            {
                Logger.PrintLine("GroupingUI - PlayersSelectedFeedbackRefresh(). No Players.");
            }
        }
        #region Event Handlers
        /// <summary>
        /// Delayed Init Handler
        /// </summary>
        private void SystemDriverInstance_InitializationCompleteEvent(object sender, SystemDriverInitializationCompleteEventArgs e)
        {
            // Delayed path of the constructor's lookup. It stores the driver carried in the event
            // arguments and wires the same static events.
            if (e != null && e.status != null)
            {
                SystemDriverInstance = e.status;
                SystemDriver.DiscoveryStartedEvent += new DiscoveryStartedEventHandler(SystemDriverInstance_DiscoveryStartedEvent);
                SystemDriver.DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriverInstance_DiscoveryCompleteEvent);
                SystemDriver.GettingFavoritesEvent += new GettingFavoritesEventHandler(SystemDriver_GettingFavoritesEvent);
                SystemDriver.FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);
                SystemDriver.GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);
                SystemDriver.GroupTopologyCompleteEvent += new GroupTopologyCompleteEventHandler(SystemDriver_GroupTopologyCompleteEvent);
                SystemDriver.SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);
            }
        }
        /// <summary>
        /// Discovery and topology changes share DiscoveringGroups and both clear
        /// SystemDriverComplete, which only the SystemDriverComplete event sets back to "true".
        /// </summary>
        private void SystemDriverInstance_DiscoveryStartedEvent(object sender, DiscoveryStartedEventArgs e)
        {
            Logger.PrintLine("GroupingUI - Discovery Started Event.");  
            BusyStatus = "true";
            DiscoveringGroups = "true";
            SystemDriverComplete = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriverInstance_DiscoveryCompleteEvent(object sender, DiscoveryCompleteEventArgs e)
        {
            Logger.PrintLine("GroupingUI - Discovery Complete Event.");
            BusyStatus = "false";
            DiscoveringGroups = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriver_GroupTopologyStartedEvent(object sender, GroupTopologyStartedEventArgs e)
        {
            Logger.PrintLine("GroupingUI - Group Topolgy Started Event.");  
            BusyStatus = "true";
            DiscoveringGroups = "true";
            SystemDriverComplete = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriver_GroupTopologyCompleteEvent(object sender, GroupTopologyCompleteEventArgs e)
        {
            Logger.PrintLine("GroupingUI - Group Topology Complete Event.");
            BusyStatus = "false";
            DiscoveringGroups = "false";
            playerBusyUpdate_Sendback();
        }
        /// <summary>
        /// BusyStatus is one shared flag, so the most recent start or complete event sets its
        /// value, whichever activity that event came from.
        /// </summary>
        private void SystemDriver_GettingFavoritesEvent(object sender, GettingFavoritesEventArgs e)
        {
            Logger.PrintLine("GroupingUI - Getting Favorites Event.");   
            BusyStatus = "true";
            GettingFavorites = "true";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriver_FavoritesCompleteEvent(object sender, FavoritesCompleteEventArgs e)
        {
            Logger.PrintLine("GroupingUI - Favorites Complete Event.");
            BusyStatus = "false";
            GettingFavorites = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriver_SystemDriverCompleteEvent(object sender, SystemDriverCompleteEventArgs e)
        {
            // Leaves BusyStatus as it is and only marks the driver complete.
            Logger.PrintLine("GroupingUI - SystemDriver Complete Event.");
            SystemDriverComplete = "true";
            playerBusyUpdate_Sendback();
        }
        //DeviceEventMethods
        private void DeviceInstance_PlaybackMetaDataChangeEvent(object sender, PlaybackMetaDataChangeEventArgs e)
        {
            // The event arguments are not read; all metadata is re-read from DeviceInstance.
            Logger.PrintLine("GroupingUI - PlaybackMetaDataChangeEvent");
            GetPlaybackMetadata();
        }
        /// <summary>
        /// This method updates the playerBusyUpdate_Sendback.
        /// </summary>
        private void playerBusyUpdate_Sendback()
        {
            // Each sendback helper null-checks its callback, so an unassigned delegate is skipped.
            if ((PlayerBusyUpdate != null))
            {
                PlayerBusyUpdate();
            }
        }
        /// <summary>
        /// This method updates the groupsListUpdate_Sendback.
        /// </summary>
        private void groupsListUpdate_Sendback()
        {
            if ((GroupsListUpdate != null))
            {
                GroupsListUpdate();
            }
        }
        /// <summary>
        /// This method updates the groupsNowPlayingUpdate_Sendback.
        /// </summary>
        private void groupsNowPlayingUpdate_Sendback()
        {
            if ((GroupsNowPlayingUpdate != null))
            {
                GroupsNowPlayingUpdate();
            }
        }
        /// <summary>
        /// This method updates the groupsPlaybackStatusUpdate_Sendback.
        /// </summary>
        private void groupsPlaybackStatusUpdate_Sendback()
        {
            if ((GroupsPlaybackStatusUpdate != null))
            {
                GroupsPlaybackStatusUpdate();
            }
        }
        /// <summary>
        /// This method updates the playersListUpdate_Sendback.
        /// </summary>
        private void playersListUpdate_Sendback()
        {
            if ((PlayersListUpdate != null))
            {
                PlayersListUpdate();
            }
        }
        /// <summary>
        /// This method updates the playersSelectedFeedbackUpdate_Sendback.
        /// </summary>
        private void playersSelectedFeedbackUpdate_Sendback()
        {
            if ((PlayersSelectedUpdate != null))
            {
                PlayersSelectedUpdate();
            }
        }
        /// <summary>
        /// This method updates the nowPlayingInfoUpdate_Sendback.
        /// </summary>
        private void nowPlayingInfoUpdate_Sendback()
        {
            if ((NowPlayingInfoUpdate != null))
            {
                NowPlayingInfoUpdate();
            }
        }
        #endregion
        #region UI Specific
        /// <summary>
        /// This method updates previous list of feedback.
        /// </summary>
        public void UpdatePreviousListOfSelectedFeedback()
        {
            // Copies all 32 slots, including those past NumberOfPlayers.
            for (UInt16 i = 0;i<Maxitems;i++)
            {
                PreviousListOfSelectedFeedback[i] = ListOfSelectedFeedback[i];
            }
        }
        /// <summary>
        /// This method determines if the player list has changed.
        /// </summary>
        public bool IsPlayerListChanged()
        {
            bool playerListIsChanged = false;
            Int32 i = 0;
            // Stops at the first slot that differs. Every slot up to Maxitems is checked, so a
            // difference past NumberOfPlayers also counts as a change.
            while (!playerListIsChanged && i < Maxitems)
            {
                if (!PreviousListOfSelectedFeedback[i].Equals(ListOfSelectedFeedback[i]))
                    playerListIsChanged = true;
                i++;
            }
            return playerListIsChanged;
        }
        /// <summary>
        /// This method sets the group to select.
        /// </summary>
        public void SetGroup(Int32 grouptoselect)
        {
            // Detaches from the old group's driver while DeviceInstance still refers to it, so the
            // old driver no longer drives the now-playing fields.
            UnsubscribeToEvents();
            // grouptoselect is 1-based from the UI: selecting 3 reads ListOfGroupNames[2]. If no
            // device control exists, DeviceInstance keeps the old driver, which stays
            // unsubscribed.
            DeviceControl device = SystemManager.GetDynamicGroupDeviceControl(ListOfGroupNames[grouptoselect-1]);
            if (device != null)
            {   
                DeviceInstance = device.deviceDriverInstance;
                _dynamicGroupName = ListOfGroupNames[grouptoselect-1];
                GetPlaybackMetadata();
                SubscribeToEvents();
                // The flags are rebuilt from actual membership and then copied into the snapshot,
                // so IsPlayerListChanged returns false right after selection.
                PlayersSelectedFeedbackRefresh();
                UpdatePreviousListOfSelectedFeedback();
                _groupingChanged = false;
            }
        }
        /// <summary>
        /// This method updates the player selected feedback.
        /// </summary>
        public void UpdatePlayerSelectedFeedback(int playertoupdate)
        {
            // playertoupdate is 1-based. Any value other than "True", including the initial empty
            // string, becomes "True".
            if (ListOfSelectedFeedback[playertoupdate-1] == "True")
            {
                ListOfSelectedFeedback[playertoupdate-1] = "False";
            }
            else //False
            {
                ListOfSelectedFeedback[playertoupdate-1] = "True";
            }
            _groupingChanged = true;
            playersSelectedFeedbackUpdate_Sendback();
        }
        /// <summary>
        /// This method determines what players are to be added or removed from a group.
        /// </summary>
        public void AddOrRemovePlayers()
        {
            Int32 i = 0;
            // Nothing is sent unless some flag differs from the snapshot taken at selection.
            if (IsPlayerListChanged())
            {
                BusyStatus = "true";
                DiscoveringGroups = "true";
                // The busy flags are raised here and are not cleared by this method.
                playerBusyUpdate_Sendback();
                // i pairs each player with its flag, which relies on PlayerList keeping the order
                // used by PlayersSelectedFeedbackRefresh. A "True" player under another
                // coordinator is added, a "False" player under the selected coordinator is
                // removed, and a player whose flag already matches gets no request.
                foreach (WelratraPlayer player in SystemManager.PlayerList)
                {
                    if (ListOfSelectedFeedback[i] == "True" && player.CoordinatorName != DeviceInstance.GroupCoordinatorName)
                    {
                        Logger.PrintLine("Adding " + player.PlayerName + " To " + DeviceInstance.GroupName);
                        AddPlayerToGroup(player.Location);
                    }
                    else if (ListOfSelectedFeedback[i] == "False" && player.CoordinatorName == DeviceInstance.GroupCoordinatorName)
                    {
                        Logger.PrintLine("Removing " + player.PlayerName + " From " + DeviceInstance.GroupName);
                        RemovePlayerFromGroup(player.Location);
                    }

                    i++;
                    // The 500 ms pause runs after every player, even when nothing was sent, and
                    // blocks the calling thread: 6 players take about 3 seconds.
                    CrestronEnvironment.Sleep(500); //give it a little time between add/removes
                }
                
            }
        }
        /// <summary>
        /// This method POSTS to the Add Player To Group URI.
        /// </summary>
        public void AddPlayerToGroup(String playerlocation)
        {
            if (!string.IsNullOrEmpty(playerlocation))
            {
                //Parse Address
                String stringLocation = playerlocation;
                // The location is the player's UPnP device description URL. Replacing that path
                // gives the AVTransport control endpoint on the same host and port; if the path
                // text is absent, the location is used unchanged.
                stringLocation = stringLocation.Replace(@"xml/device_description.xml", @"MediaRenderer/AVTransport/Control");
                _httpClient = new HttpClient();
                _httpClient.Url.Parse(stringLocation);
                //build http request
                _httpRequest = new HttpClientRequest();
                _httpRequest.Url.Parse(stringLocation);
                _httpRequest.RequestType = RequestType.Post;
                //Add Headers
                HttpHeader[] headerCollection = new HttpHeader[]
                {
                    new HttpHeader("ACCEPT-ENCODING", "gzip"), 
                    new HttpHeader("SOAPAction", "urn:schemas-upnp-org:service:AVTransport:1#SetAVTransportURI")
                };
                foreach (HttpHeader header in headerCollection)
                {
                    _httpRequest.Header.AddHeader(header);
                }
                _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
                _httpRequest.KeepAlive = false;
                //String Values
                String playerURI = "x-rincon:" + DeviceInstance.GroupCoordinatorUUID;
                //Build Body
                StringBuilder data = new StringBuilder(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                data.Append(@"<s:Envelope s:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">");
                data.Append(@"<s:Body>");
                data.Append(@"<u:SetAVTransportURI xmlns:u=""urn:schemas-upnp-org:service:AVTransport:1"">");
                data.Append(@"<InstanceID>0</InstanceID>");
                data.Append(@"<CurrentURI>" + playerURI + @"</CurrentURI>");
                data.Append(@"<CurrentURIMetaData></CurrentURIMetaData>");
                data.Append(@"</u:SetAVTransportURI>");
                data.Append(@"</s:Body>");
                data.Append(@"</s:Envelope>");
                _httpRequest.ContentString = data.ToString();
                //Post and Callback
                try
                {
                    // DispatchAsync returns before the reply arrives, and the reply is only logged
                    // by HttpResponseCallback. The catch covers exceptions thrown while
                    // dispatching.
                    _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
                }
                catch (Exception e)
                {
                    CrestronConsole.PrintLine(e.Message);
                }
            }
            else
            {
                // Printed straight to the console, so it appears whether or not logging is
                // enabled.
                CrestronConsole.PrintLine("Please Enter Favorite URI.");
            }
        }
        /// <summary>
        /// This method POSTS to the Remove Player From Group URI.
        /// </summary>
        public void RemovePlayerFromGroup(String playerlocation)
        {
            if (!string.IsNullOrEmpty(playerlocation))
            {
                //Parse Address
                String stringLocation = playerlocation;
                // Same endpoint rewrite as in AddPlayerToGroup.
                stringLocation = stringLocation.Replace(@"xml/device_description.xml", @"MediaRenderer/AVTransport/Control");
                _httpClient = new HttpClient();
                _httpClient.Url.Parse(stringLocation);
                //build http request
                _httpRequest = new HttpClientRequest();
                _httpRequest.Url.Parse(stringLocation);
                _httpRequest.RequestType = RequestType.Post;
                //Add Headers
                HttpHeader[] headerCollection = new HttpHeader[]
                {
                    new HttpHeader("ACCEPT-ENCODING", "gzip"), 
                    new HttpHeader("SOAPAction", "urn:schemas-upnp-org:service:AVTransport:1#BecomeCoordinatorOfStandaloneGroup")
                };
                foreach (HttpHeader header in headerCollection)
                {
                    _httpRequest.Header.AddHeader(header);
                }
                _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
                _httpRequest.KeepAlive = false;
                //Build Body
                StringBuilder data = new StringBuilder(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                data.Append(@"<s:Envelope s:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">");
                data.Append(@"<s:Body>");
                // Unlike the add request, this body carries no URI, only the instance ID, so the
                // request addresses the target player alone.
                data.Append(@"<u:BecomeCoordinatorOfStandaloneGroup xmlns:u=""urn:schemas-upnp-org:service:AVTransport:1"">");
                data.Append(@"<InstanceID>0</InstanceID>");
                data.Append(@"</u:BecomeCoordinatorOfStandaloneGroup>");
                data.Append(@"</s:Body>");
                data.Append(@"</s:Envelope>");
                _httpRequest.ContentString = data.ToString();
                //Post and Callback
                try
                {
                    // Shares HttpResponseCallback with AddPlayerToGroup, so both kinds of reply
                    // are logged the same way.
                    _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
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
        /// This method handles the http response callback.
        /// </summary>
        private void HttpResponseCallback(HttpClientResponse response, Crestron.SimplSharp.Net.Http.HTTP_CALLBACK_ERROR error)
        {
            // Everything here goes through Logger, so nothing appears unless logging is enabled.
            // The group name is read from DeviceInstance when the reply arrives, which may be a
            // group selected after the request was sent.
            Logger.PrintLine("");
            Logger.PrintLine(DeviceInstance.GroupName + "Grouping UI - HttpResponse Callback.");
            Logger.PrintLine(DeviceInstance.GroupName + "Grouping UI - Status: " + error.ToString());
            Logger.PrintLine(DeviceInstance.GroupName + "Grouping UI - Data Received: " + (response != null ? response.ContentString : ""));
        }
        #endregion
    }
    /// <summary>
    /// Console output gated by SystemManager.LoggingEnabled. The flag is checked on every call, so
    /// a change to it takes effect on the next line logged.
    /// </summary>
    public static class Logger
    {
        public static void PrintLine(String line)
        {
            if (SystemManager.LoggingEnabled)
                CrestronConsole.PrintLine(line);
        }
    }
}
