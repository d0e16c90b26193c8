/*
 * Exposes one selected speaker group as a CRPC media-player object, and also publishes its state
 * through parameterless callback properties and public fields for the host program. Construction
 * gets the system driver and subscribes to its discovery, topology and favorites events. It then
 * names the player and opens the CRPC connection. Once the driver reports completion, the group
 * list is rebuilt and the default player is selected by name. Selecting a player swaps
 * DeviceInstance, re-subscribes to that device's playback, metadata, volume, error and offline
 * events, and pulls fresh values into fields. Changed CRPC properties are queued in a locked
 * dictionary and sent as one StateChanged batch, after which the queue is emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.AppHelperClassesv2_0;
using Crestron.AppHelperClassesv2_0.RequestClasses;
using Crestron.CRPC;
using Crestron.CRPC.Common;
using Crestron.SimplSharp;
using CRPCConnectionHelper;
using SimplSharpNewtonsoft;

namespace CallaTo
{
    /// <summary>
    /// Implements both the CRPC media-player contract and the touchscreen interface. Each
    /// CrpcMember below can be reached by remote clients through Connection. Public fields serve
    /// the host program and CRPC properties serve remote clients; the Get... refresh methods update
    /// both from DeviceInstance.
    /// </summary>
    [Crestron.CRPC.Common.CrpcObject("E4838A12-1198-49e6-BE07-0F3CE8BA4911")]
    public class DeviceMediaPlayer : IMediaPlayer, ITouchscreen
    {
        /// <summary>
        /// Each callback is invoked with no arguments by its matching _Sendback helper, and any
        /// callback left null is skipped. A consumer reads the public fields that the refresh has
        /// just changed.
        /// </summary>
        public DelegateFn PlayerConnectionUpdate { get; set; }
        public DelegateFn PlayerBusyUpdate { get; set; }
        public DelegateFn BrowseListBusyUpdate { get; set; }
        public DelegateFn DirectSourcesListUpdate { get; set; }
        public DelegateFn GroupsListUpdate { get; set; }
        public DelegateFn FavoritesListUpdate { get; set; }
        public DelegateFn PlayersAndGroupsListUpdate { get; set; }
        public DelegateFn PlayersListUpdate { get; set; }
        public DelegateFn MusicSourcesListUpdate { get; set; }
        public DelegateFn PlayerInfoUpdate { get; set; }
        public DelegateFn FavoriteInfoUpdate { get; set; }
        public DelegateFn PlayerStateUpdate { get; set; }
        public DelegateFn PlayerNowPlayingInfoUpdate { get; set; }
        public DelegateFn PlayerNowPlayingProgressUpdate { get; set; }
        public DelegateFn PlayerVolumeUpdate { get; set; }
        public DelegateFn PlayerPlaybackErrorUpdate { get; set; }
        public DelegateFn BrowseListUpdate { get; set; }
        /// <summary>
        /// Serialises SetPlayer and SetPlayerByName, so that unsubscribing, swapping and
        /// resubscribing DeviceInstance never interleave between threads.
        /// </summary>
        private CCriticalSection _updateDeviceInstanceLock = new CCriticalSection();
        internal bool MpIsInitialized = false;
        /// <summary>
        /// These separate locks guard only the adding and removing of handlers on the private busy
        /// and clear-busy events. Raising those events reads the delegate without taking the lock.
        /// </summary>
        private CCriticalSection _busyEventLock = new CCriticalSection();
        private CCriticalSection _clearBusyEventLock = new CCriticalSection();

#region instance
        public string DefaultPlayerName { get; set; }
        /// <summary>
        /// False from the start of discovery until the system driver completes.
        /// SetDefaultPlayerName selects a player at once only when this is true; otherwise the
        /// completion handler applies the stored name.
        /// </summary>
        public bool IsInitialized = false;
        /// <summary>
        /// Fixed capacity of the group and favorites arrays. The refresh methods index these arrays
        /// directly, so a list with more than 100 entries throws IndexOutOfRangeException from the
        /// refresh.
        /// </summary>
        private const UInt16 Maxitems = 100;
        public SystemDriver SystemDriverInstance;
        public DeviceDriver DeviceInstance;
        /// <summary>
        /// The favorite most recently chosen by PlayFavorite or PlayFavoriteByName; GetFavoriteInfo
        /// reads it.
        /// </summary>
        public WelratraItem FavoriteInstance;
        public string[] ListOfGroupNames;
        public UInt16 NumberOfGroups;
        public string[] ListOfFavorites;
        public string[] ListOfFavoritesDescriptions;
        public string[] ListOfFavoritesImageURLs;
        public UInt16 NumberOfFavorites;
        /// <summary>
        /// SelectedGroup and SelectedFavorite are 1-based. A SelectedGroup of 0 from
        /// SetPlayerByName means the group name was not found in ListOfGroupNames.
        /// </summary>
        public int SelectedGroup;
        public string GroupName;
        public string GroupId;
        public string HouseholdId;
        public string WebsocketUrl;
        public int SelectedFavorite;
        public string FavoriteName;
        public string FavoriteDescription;
        public string FavoriteImageURL;
        /// <summary>
        /// Status flags are kept as strings. The flags set here use "true"/"false", while the flags
        /// copied from the device use bool.ToString(), which gives "True"/"False". Any comparison
        /// must match the casing of the source.
        /// </summary>
        public string BusyStatus;
        public string DiscoveringGroups;
        public string GettingFavorites;
        public string SystemDriverComplete;
        public string IsPlaying;
        public string IsPaused;
        public string IsBuffering;
        public string IsIdle;
        public string NextTrackAvailable;
        public string PreviousTrackAvailable;
        public string ShowTrackProgress;
        public string SeekingAvailable;
        public string IsMuted;
        public string VolumeIsFixed;
        public string RepeatSupported;
        public string RepeatEnabled;
        public string RepeatOneSupported;
        public string RepeatOneEnabled;
        public string ShuffleSupported;
        public string ShuffleEnabled;
        public string CrossfadeSupported;
        public string CrossfadeEnabled;
        public UInt16 VolumeLevel;
        /// <summary>
        /// Length and position in milliseconds mirror the device. The seconds fields are whole
        /// seconds from integer division. The gauge maps the position onto the range 0..65535.
        /// </summary>
        public int NowPlayingTrackLengthMilliseconds;
        public int NowPlayingTrackPositionMilliseconds;
        public UInt16 NowPlayingTrackLengthSeconds;
        public UInt16 NowPlayingTrackPositionSeconds;
        public UInt16 NowPlayingTrackPositionGauge;
        public string PlaybackState;
        public string PlaybackError;
        public string NowPlayingContainerName;
        public string NowPlayingProviderName;
        public string NowPlayingTrackName;
        public string NowPlayingArtist;
        public string NowPlayingAlbum;
        public string NowPlayingTrackNumber;
        public string NowPlayingGenre;
        public string NowPlayingImageURL;
        public string NowPlayingTrackLengthString;
        public string NowPlayingTrackPositionString;
        /// <summary>
        /// PlaybackPositionTimer steps the seconds and the gauge once per second while playing.
        /// PlaybackErrorTimer clears an error 3 s after it arrives. BufferingMessageTimer clears
        /// the buffering busy state 10 s after a favorite starts.
        /// </summary>
        CTimer PlaybackPositionTimer;
        CTimer PlaybackErrorTimer;
        internal CTimer BufferingMessageTimer;
#endregion

        // Constructor
        public DeviceMediaPlayer()
        {
            // The arrays are allocated once at full capacity and reused. Each refresh overwrites
            // them from index 0, and the Number... fields say how many slots are current.
            ListOfGroupNames  = new string [Maxitems];
            ListOfFavorites = new string [Maxitems];
            ListOfFavoritesDescriptions = new string[Maxitems];
            ListOfFavoritesImageURLs = new String[Maxitems];

            DefaultPlayerName = "";
            // All three timers are created disarmed with Timeout.Infinite; they run only when
            // Reset with a due time.
            PlaybackPositionTimer = new CTimer(PlaybackPositionTimerCallback, Timeout.Infinite);
            PlaybackErrorTimer = new CTimer(PlaybackErrorTimerCallback, Timeout.Infinite);
            BufferingMessageTimer = new CTimer(BufferingMessageTimerCallback, Timeout.Infinite);

            // When a driver is returned here, setup runs at once. The handler passed in runs the
            // same subscription and CRPC setup when it is invoked with a non-null status.
            SystemDriver newSystemDriver = SystemManager.GetSystemDriverInstance(SystemDriverInstance_InitializationCompleteEvent);
            if (newSystemDriver != null)
            {
                SystemDriverInstance = newSystemDriver;

                // These events are static on SystemDriver, so every DeviceMediaPlayer instance
                // receives every discovery, topology and favorites notification.
                SystemDriver.DiscoveryStartedEvent += new DiscoveryStartedEventHandler(SystemDriverInstance_DiscoveryStartedEvent);
                SystemDriver.DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriverInstance_DiscoveryCompleteEvent);
                SystemDriver.GettingFavoritesEvent += new GettingFavoritesEventHandler(SystemDriver_GettingFavoritesEvent);
                SystemDriver.FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);
                SystemDriver.GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);
                SystemDriver.GroupTopologyCompleteEvent += new GroupTopologyCompleteEventHandler(SystemDriver_GroupTopologyCompleteEvent);
                SystemDriver.SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);
                BusyEvent += DeviceUI_BusyEvent;
                ClearBusyEvent += DeviceUI_ClearBusyEvent;

                // MediaPlayerConstructor must run before InitializeMP. It assigns Name, which
                // InitializeMP uses to register this object with the CRPC connection, and it
                // allocates the arrays that the CRPC properties expose.
                MediaPlayerConstructor();
                InitializeMP(41800, 0, 0);
            }
        }

        /// <summary>
        /// Stores the name for later selection. If the system driver has already completed, the
        /// player is selected right away; otherwise SystemDriver_SystemDriverCompleteEvent applies
        /// the name when it fires.
        /// </summary>
        public void SetDefaultPlayerName(string paramName)
        {
            DefaultPlayerName = paramName;
            if (IsInitialized)
                SetPlayerByName(DefaultPlayerName);
        }

        /// <summary>
        /// Runs when the system driver finishes initializing. A null args or null status leaves
        /// this instance with no driver, no event subscriptions and no CRPC connection.
        /// </summary>
        private void SystemDriverInstance_InitializationCompleteEvent(object sender, SystemDriverInitializationCompleteEventArgs e)
        {
            Logger.PrintLine("++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            Logger.PrintLine(GroupName + " - " +DefaultPlayerName + " - SystemDriverInstance_InitializationCompleteEvent");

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
                BusyEvent += DeviceUI_BusyEvent;
                ClearBusyEvent += DeviceUI_ClearBusyEvent;

                MediaPlayerConstructor();
                InitializeMP(41800, 0, 0);
            }
        }
        /// <summary>
        /// The discovery-start and topology-start handlers mark the system as not ready, clear
        /// BusyStatus, raise DiscoveringGroups and notify PlayerBusyUpdate. The matching complete
        /// handlers lower DiscoveringGroups again but leave IsInitialized alone.
        /// </summary>
        private void SystemDriverInstance_DiscoveryStartedEvent(object sender, DiscoveryStartedEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI - Discovery Started Event.");
            IsInitialized = false;
            BusyStatus = "false";
            DiscoveringGroups = "true";
            SystemDriverComplete = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriverInstance_DiscoveryCompleteEvent(object sender, DiscoveryCompleteEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " + GroupName + " - DeviceUI - Discovery Complete Event.");
            BusyStatus = "false";
            DiscoveringGroups = "false";
            playerBusyUpdate_Sendback();
        }

        private void SystemDriver_GroupTopologyStartedEvent(object sender, GroupTopologyStartedEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI - Group Topolgy Started Event.");
            BusyStatus = "false";
            DiscoveringGroups = "true";
            SystemDriverComplete = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriver_GroupTopologyCompleteEvent(object sender, GroupTopologyCompleteEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI - Group Topology Complete Event.");
            BusyStatus = "false";
            DiscoveringGroups = "false";
            playerBusyUpdate_Sendback();
        }
        private void SystemDriver_GettingFavoritesEvent(object sender, GettingFavoritesEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI - Getting Favorites Event.");
            BusyStatus = "false";
            GettingFavorites = "true";
            playerBusyUpdate_Sendback();
        }
        /// <summary>
        /// Order matters here. FavoritesListRefresh fills the arrays before listeners are told.
        /// UpdateFavoritesMenu(true) then rebuilds the CRPC favorites menu, and it clears client
        /// menus only if the content changed.
        /// </summary>
        private void SystemDriver_FavoritesCompleteEvent(object sender, FavoritesCompleteEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI - Favorites Complete Event.");
            BusyStatus = "false";
            GettingFavorites = "false";
            FavoritesListRefresh();
            playerBusyUpdate_Sendback();
            UpdateFavoritesMenu(true);
        }       
        /// <summary>
        /// Marks the instance ready and rebuilds the group names before selecting a player. This
        /// order lets SetPlayerByName find the new group's slot in ListOfGroupNames. It then
        /// applies DefaultPlayerName.
        /// </summary>
        private void SystemDriver_SystemDriverCompleteEvent(object sender, SystemDriverCompleteEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI - SystemDriver Complete Event.");
            IsInitialized = true;
            SystemDriverComplete = "true";
            GroupsListRefresh();
            playerBusyUpdate_Sendback();
            SetPlayerByName(DefaultPlayerName);
        }

        /// <summary>
        /// The browse-list returns are empty in both the public and the explicit ITouchscreen
        /// forms, so a call through either form does nothing.
        /// </summary>
        public void ReturnedBrowseList(UIBrowseList returnedMenu)
        {
        }

        public void ReturnedBrowseListContainer(UIBrowseList returnedMenu)
        {
        }

        void ITouchscreen.ReturnedBrowseList(UIBrowseList returnedMenu)
        {
        }

        void ITouchscreen.ReturnedBrowseListContainer(UIBrowseList returnedMenu)
        {
        }

        /// <summary>
        /// When the device goes offline (status true), shows the reconnect message with a timeout
        /// of 0. When the device comes back, hides the message by sending the same text with show
        /// 0.
        /// </summary>
        private void DeviceInstance_OfflineStateChangedEvent(object sender, OfflineStateChangedEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- " +GroupName + " - DeviceUI OfflineStateChangedEvent. Status: " + e.status);
            if (e.status)
            {
                TriggerStatusMsgEvent("Offline. Trying to reconnect...", 0, "confirmation", 1);
            }
            else
            {
                TriggerStatusMsgEvent("Offline. Trying to reconnect...", 0, "confirmation", 0);
            }
        }
        /// <summary>
        /// Copies the group identity from the current device and notifies PlayerInfoUpdate.
        /// DeviceInstance must be non-null.
        /// </summary>
        public void GetGroupInfo()
        {
            GroupName = DeviceInstance.GroupName;
            GroupId = DeviceInstance.GroupId;
            HouseholdId = DeviceInstance.HouseholdId;
            WebsocketUrl = DeviceInstance.WebsocketUrl;
            playerInfoUpdate_Sendback();
        }
        /// <summary>
        /// Needs FavoriteInstance and its DIDL to be set; PlayFavorite and PlayFavoriteByName set
        /// them before calling this.
        /// </summary>
        public void GetFavoriteInfo()
        {
            FavoriteName = FavoriteInstance.DIDL.Title;
            FavoriteDescription = FavoriteInstance.DIDL.Description;
            FavoriteImageURL = FavoriteInstance.DIDL.AlbumArtURI;
            Logger.PrintLine(GroupName + " - DeviceUI - PlayFavorite: " + FavoriteName);
            favoriteInfoUpdate_Sendback();
        }

        /// <summary>
        /// Queues the current ActionsAvailable array for the next StateChanged batch. Removing the
        /// key before adding it keeps one entry per key, because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        void SetPlayerAvailableActions()
        {
            // PlayerStatus update
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("ActionsAvailable"))
                    _mediaplayerDictionary.Remove("ActionsAvailable");
                _mediaplayerDictionary.Add("ActionsAvailable", ActionsAvailable);
            }
        }

        /// <summary>
        /// Reads the playback flags, rebuilds ActionsAvailable and recomputes the position. It then
        /// drives the timers, PlayerState and busy state from the first flag that is set, checked
        /// in the order playing, paused, idle, buffering. It uses NowPlayingTrackLengthSeconds from
        /// an earlier GetPlaybackMetadata call, so metadata must be read first when a player is
        /// selected.
        /// </summary>
        public void GetPlaybackStatus()
        {
            PlaybackState = DeviceInstance.PlaybackState;
            IsPlaying = DeviceInstance.IsPlaying.ToString();
            IsPaused = DeviceInstance.IsPaused.ToString();
            IsBuffering = DeviceInstance.IsBuffering.ToString();
            IsIdle = DeviceInstance.IsIdle.ToString();
            NextTrackAvailable = DeviceInstance.NextTrackAvailable.ToString();
            PreviousTrackAvailable = DeviceInstance.PreviousTrackAvailable.ToString();
            ShowTrackProgress = DeviceInstance.ShowTrackProgress.ToString();

            // Slots 2 and 3 are emptied when the device reports no next or previous track. Slot 6
            // keeps the value set in MediaPlayerConstructor. The check uses "True" because that is
            // the casing bool.ToString() returns.
            ActionsAvailable[0] = "Play";
            ActionsAvailable[1] = "Pause";
            if (NextTrackAvailable.Equals("True"))
            {
                ActionsAvailable[2] = "NextTrack";
            }
            else
            {
                ActionsAvailable[2] = "";
            }
            if (PreviousTrackAvailable.Equals("True"))
            {
                ActionsAvailable[3] = "PreviousTrack";
            }
            else
            {
                ActionsAvailable[3] = "";
            }
            ActionsAvailable[4] = "StatusMsgResponse";
            ActionsAvailable[5] = "GetMenu";

            // PlayerName is reset to the fixed name on every status refresh and every metadata
            // refresh.
            PlayerName = "Welratra";

            SetPlayerAvailableActions();

            try
            {
                // The position is computed only when a length is known. Example: a length of 200 s
                // and a device position of 100500 ms give 100 s. The gauge is (65535/200)*100 =
                // 327*100 = 32700, because the division is integer. Math.Min caps the gauge at
                // 65535 when the position runs past the length.
                if (NowPlayingTrackLengthSeconds > 0)
                {
                    NowPlayingTrackPositionMilliseconds = DeviceInstance.NowPlayingTrackPositionMilliseconds;
                    NowPlayingTrackPositionSeconds = Convert.ToUInt16(DeviceInstance.NowPlayingTrackPositionMilliseconds/1000);
                    NowPlayingTrackPositionString = (DeviceInstance.NowPlayingTrackPositionMilliseconds/1000).ToString();
                    NowPlayingTrackPositionGauge = Convert.ToUInt16(Math.Min(65535, (65535 / NowPlayingTrackLengthSeconds) * NowPlayingTrackPositionSeconds));

                    _elapsedSec = NowPlayingTrackPositionSeconds;
                    // TrackSec is set through its property, which queues the value and fires
                    // StateChanged. _elapsedSec is written to the backing field, so it is neither
                    // clamped nor queued.
                    TrackSec = Convert.ToUInt16(DeviceInstance.NowPlayingTrackLengthMilliseconds / 1000);
                }
                else
                {
                    NowPlayingTrackPositionMilliseconds = 0;
                    NowPlayingTrackPositionSeconds = 0;
                    NowPlayingTrackPositionString = "0";
                    NowPlayingTrackPositionGauge = 0;

                    _elapsedSec = 0;
                }

            }
            catch (Exception)
            {
                ErrorLog.Error("Exception occured when parsing playback status time data");
            }

            try
            {
                // When playing, the position timer is rearmed for 1 s, the elapsed counter
                // restarts and PlayerState is set, which queues and sends it. Any busy state left
                // from starting a favorite is cleared through both the internal clear-busy event
                // and the CRPC Busy property.
                if (IsPlaying == "True")
                {
                    PlaybackPositionTimer.Reset(1000);
                    TimerStart();
                    PlayerState = "playing";
                    TriggerClearBusyEvent("");
                    StreamState = "";
                    TriggerBusyEvent(0, 10);
                }
                else if (DeviceInstance.IsPaused)
                {
                    // The elapsed timer is paused only on a change from playing or from an unknown
                    // (null) state. PlayerState is then set to paused and the position timer is
                    // stopped.
                    if (PlayerState == null || PlayerState.Equals("playing"))
                    {
                        TimerPause();
                    }
                    
                    PlayerState = "paused";
                    PlaybackPositionTimer.Stop();
                }
                else if (DeviceInstance.IsIdle)
                {
                    PlayerState = "stopped";
                    PlaybackPositionTimer.Stop();
                }
                else if (DeviceInstance.IsBuffering)
                {
                    PlayerState = "scanning";
                    PlaybackPositionTimer.Stop();
                }
                else
                {
                    PlaybackPositionTimer.Stop();
                }

            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception after getting playback metadata.", e);
            }
            // Listeners are notified even when a step above threw, because both try blocks swallow
            // their exceptions.
            playerStateUpdate_Sendback();
            TriggerStateChangedEvent();
        }
        /// <summary>
        /// Copies the metadata, turning nulls into empty strings. It derives the seconds fields by
        /// integer division, so 215999 ms gives 215. It then updates TrackSec and the text lines
        /// and flushes the queued properties. Only the album-art step is inside a try, so an
        /// overflowing Convert.ToUInt16 escapes to the caller.
        /// </summary>
        public void GetPlaybackMetadata()
        {
            NowPlayingContainerName = DeviceInstance.NowPlayingContainerName ?? "";
            NowPlayingProviderName = DeviceInstance.NowPlayingProviderName ?? "";
            NowPlayingTrackName = DeviceInstance.NowPlayingTrackName ?? "";
            NowPlayingArtist = DeviceInstance.NowPlayingArtist ?? "";
            NowPlayingAlbum = DeviceInstance.NowPlayingAlbum ?? "";
            NowPlayingTrackNumber = DeviceInstance.NowPlayingTrackNumber ?? "";
            NowPlayingGenre = DeviceInstance.NowPlayingGenre ?? "";
            NowPlayingImageURL = DeviceInstance.NowPlayingImageURL ?? "";
            NowPlayingTrackLengthMilliseconds = DeviceInstance.NowPlayingTrackLengthMilliseconds;
            NowPlayingTrackLengthSeconds = Convert.ToUInt16(DeviceInstance.NowPlayingTrackLengthMilliseconds / 1000);
            NowPlayingTrackLengthString = (DeviceInstance.NowPlayingTrackLengthMilliseconds / 1000).ToString();

            TrackSec = Convert.ToUInt16(DeviceInstance.NowPlayingTrackLengthMilliseconds / 1000);
            NextTrackAvailable = DeviceInstance.NextTrackAvailable.ToString();
            PreviousTrackAvailable = DeviceInstance.PreviousTrackAvailable.ToString();
            ShowTrackProgress = DeviceInstance.ShowTrackProgress.ToString();

            PlayerName = "Welratra";

            // Set album art.
            try
            {
                // An empty image URL leaves AlbumArtUrl at its previous value. A URL equal to the
                // controller-hosted default cover art sets AlbumArtUrl to empty. The setter only
                // queues the value; TriggerStateChangedEvent below sends it.
                if (NowPlayingImageURL != null && NowPlayingImageURL.Length > 0)
                {
                    if (!(NowPlayingImageURL.Equals("http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg")))
                        AlbumArtUrl = NowPlayingImageURL;
                    else
                        AlbumArtUrl = "";
                }
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception after setting the album art.", e );
                CrestronConsole.PrintLine(NowPlayingImageURL);
            }

            // Builds five text lines: track, artist, album, genre and an empty fifth line.
            // SetTextLines queues them and sends a batch.
            string[] textLines = new string[5];
            textLines[0] = NowPlayingTrackName;
            textLines[1] = NowPlayingArtist;
            textLines[2] = NowPlayingAlbum;
            textLines[3] = NowPlayingGenre;
            textLines[4] = "";
            SetTextLines(textLines);

            TriggerStateChangedEvent();
            playerNowPlayingInfoUpdate_Sendback();
        }

        /// <summary>
        /// Copies the volume level and the mute and fixed-volume flags from the device, then
        /// notifies PlayerVolumeUpdate.
        /// </summary>
        public void GetVolumeInfo()
        {
            VolumeLevel = Convert.ToUInt16(DeviceInstance.VolumeLevel);
            IsMuted = DeviceInstance.IsMuted.ToString();
            VolumeIsFixed = DeviceInstance.VolumeIsFixed.ToString();
            playerVolumeUpdate_Sendback();
        }
        /// <summary>
        /// The error text is shown both in PlaybackError for the host and in the CRPC StreamState.
        /// DeviceInstance_PlaybackErrorEvent arms PlaybackErrorTimer, which clears both after 3 s.
        /// </summary>
        public void GetPlaybackError()
        {
            PlaybackError = DeviceInstance.PlaybackError;
            StreamState = DeviceInstance.PlaybackError;
            TriggerStateChangedEvent();
            playerPlaybackError_Sendback();
        }
        /// <summary>
        /// Handlers must be removed from the old device before DeviceInstance is replaced, because
        /// UnsubscribeToEvents acts only on the current DeviceInstance. Otherwise the old device
        /// keeps calling into this object.
        /// </summary>
        public void SubscribeToEvents()
        {
            if (DeviceInstance != null)
            {
                DeviceInstance.PlaybackStatusChangeEvent += new PlaybackStatusChangeEventHandler(DeviceInstance_PlaybackStatusChangeEvent);
                DeviceInstance.PlaybackMetaDataChangeEvent += new PlaybackMetaDataChangeEventHandler(DeviceInstance_PlaybackMetaDataChangeEvent);
                DeviceInstance.PlaybackErrorEvent += new PlaybackErrorEventHandler(DeviceInstance_PlaybackErrorEvent);
                DeviceInstance.GroupVolumeChangeEvent += new GroupVolumeChangeEventHandler(DeviceInstance_GroupVolumeChangeEvent);
                DeviceInstance.GlobalErrorEvent += new GlobalErrorEventHandler(DeviceInstance_GlobalErrorEvent);
                DeviceInstance.OfflineStateChangedEvent += DeviceInstance_OfflineStateChangedEvent;
            }
        }
        /// <summary>
        /// Removing a handler with a new delegate instance works because delegate equality compares
        /// the target and the method.
        /// </summary>
        public void UnsubscribeToEvents()
        {
            if (DeviceInstance != null)
            {
                DeviceInstance.PlaybackStatusChangeEvent -= new PlaybackStatusChangeEventHandler(DeviceInstance_PlaybackStatusChangeEvent);
                DeviceInstance.PlaybackMetaDataChangeEvent -= new PlaybackMetaDataChangeEventHandler(DeviceInstance_PlaybackMetaDataChangeEvent);
                DeviceInstance.PlaybackErrorEvent -= new PlaybackErrorEventHandler(DeviceInstance_PlaybackErrorEvent);
                DeviceInstance.GroupVolumeChangeEvent -= new GroupVolumeChangeEventHandler(DeviceInstance_GroupVolumeChangeEvent);
                DeviceInstance.GlobalErrorEvent -= new GlobalErrorEventHandler(DeviceInstance_GlobalErrorEvent);
                DeviceInstance.OfflineStateChangedEvent -= DeviceInstance_OfflineStateChangedEvent;
            }
        }

        /// <summary>
        /// Custom accessors serialise handler changes with _busyEventLock. The constructor attaches
        /// DeviceUI_BusyEvent, so raising this event sets BusyStatus to "true".
        /// </summary>
        private event BusyEventHandler _busyEvent;
        public event BusyEventHandler BusyEvent
        {
            add
            {
                try
                {
                    _busyEventLock.Enter();
                    _busyEvent += value;
                }
                finally
                {
                    _busyEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _busyEventLock.Enter();
                    _busyEvent -= value;
                }
                finally
                {
                    _busyEventLock.Leave();
                }
            }
        }
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation. The sender passed
        /// is null. This string overload drives the internal busy flag; the int overload further
        /// down drives the CRPC Busy property.
        /// </summary>
        public void TriggerBusyEvent(string result)
        {
            BusyEventHandler handler = _busyEvent;
            if (handler != null)
            {
                BusyEventArgs args = new BusyEventArgs();
                args.status = result;
                handler(null, args);
            }
        }

        private event ClearBusyEventHandler _clearBusyEvent;
        public event ClearBusyEventHandler ClearBusyEvent
        {
            add
            {
                try
                {
                    _clearBusyEventLock.Enter();
                    _clearBusyEvent += value;
                }
                finally
                {
                    _clearBusyEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _clearBusyEventLock.Enter();
                    _clearBusyEvent -= value;
                }
                finally
                {
                    _clearBusyEventLock.Leave();
                }
            }
        }
        /// <summary>
        /// Uses the same local-copy pattern as TriggerBusyEvent. The attached
        /// DeviceUI_ClearBusyEvent sets BusyStatus back to "false".
        /// </summary>
        public void TriggerClearBusyEvent(string result)
        {
            ClearBusyEventHandler handler = _clearBusyEvent;
            if (handler != null)
            {
                ClearBusyEventArgs args = new ClearBusyEventArgs();
                args.status = result;
                handler(null, args);
            }
        }

        /// <summary>
        /// Each device event handler logs, then re-reads the matching state from DeviceInstance
        /// instead of using the event arguments.
        /// </summary>
        private void DeviceInstance_PlaybackStatusChangeEvent(object sender, PlaybackStatusChangeEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- "+GroupName + " - DeviceUI PlaybackStatusChangeEvent");
            GetPlaybackStatus();
        }
        private void DeviceInstance_PlaybackMetaDataChangeEvent(object sender, PlaybackMetaDataChangeEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- "+GroupName + " - DeviceUI PlaybackMetaDataChangeEvent");
            GetPlaybackMetadata();
        }
        private void DeviceInstance_GroupVolumeChangeEvent(object sender, GroupVolumeChangeEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- "+GroupName + " - DeviceUI GroupVolumeChangeEvent");
            GetVolumeInfo();
        }
        /// <summary>
        /// After the error is copied, the timer is armed for 3 s. A second error within that window
        /// restarts the countdown.
        /// </summary>
        private void DeviceInstance_PlaybackErrorEvent(object sender, PlaybackErrorEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- "+GroupName + " - DeviceUI PlaybackErrorEvent");
            GetPlaybackError();
            PlaybackErrorTimer.Reset(3000);
        }
        private void DeviceInstance_GlobalErrorEvent(object sender, GlobalErrorEventArgs e)
        {
            Logger.PrintLine(DefaultPlayerName + " --- "+GroupName + " - DeviceUI GlobalErrorEvent");
        }
        /// <summary>
        /// Advances the position by one second per tick and rescales the gauge. The timer rearms
        /// only when the length is known, so with length 0 a single tick sets the gauge to 0 and
        /// the timer stops. There is no Math.Min here. With length 200 s, second 201 gives 327*201
        /// = 65727, Convert.ToUInt16 throws, the catch logs, and the timer is not rearmed.
        /// </summary>
        public void PlaybackPositionTimerCallback(Object notused)
        {
            try
            {
                NowPlayingTrackPositionSeconds = Convert.ToUInt16(NowPlayingTrackPositionSeconds + 1);
                if (NowPlayingTrackLengthSeconds > 0)
                {
                    NowPlayingTrackPositionGauge = Convert.ToUInt16((65535 / NowPlayingTrackLengthSeconds) * NowPlayingTrackPositionSeconds);
                    playerNowPlayingProgressUpdate_Sendback();
                    PlaybackPositionTimer.Reset(1000);
                }
                else
                {
                    NowPlayingTrackPositionGauge = 0;
                    playerNowPlayingProgressUpdate_Sendback();
                }
            }
            catch (Exception)
            {
                Logger.PrintLine(GroupName + " - DeviceUI - Could Not Update Playback Position.");
            }
        }
        /// <summary>
        /// A one-shot clear of the error shown by GetPlaybackError. Empty strings go both to the
        /// field listeners and to the CRPC clients.
        /// </summary>
        public void PlaybackErrorTimerCallback(Object notused)
        {
            PlaybackError = "";
            StreamState = "";
            TriggerStateChangedEvent();
            playerPlaybackError_Sendback();
        }
        #region Returned Events

        /// <summary>
        /// Handlers for the internal busy events. They keep BusyStatus as the strings "true" or
        /// "false" and notify PlayerBusyUpdate.
        /// </summary>
        private void DeviceUI_BusyEvent(object sender, BusyEventArgs e)
        {
            Logger.PrintLine(GroupName + " - DeviceUI - Busy Event.");
            BusyStatus = "true";
            playerBusyUpdate_Sendback();
        }
        private void DeviceUI_ClearBusyEvent(object sender, ClearBusyEventArgs e)
        {
            Logger.PrintLine(GroupName + " - DeviceUI - Clear Busy Event.");
            BusyStatus = "false";
            playerBusyUpdate_Sendback();
        }
        /// <summary>
        /// Each _Sendback helper invokes its callback only when one is assigned.
        /// </summary>
        private void playerConnectionUpdate_Sendback()
        {
            if (PlayerConnectionUpdate != null)
            {
                PlayerConnectionUpdate();
            }
        }
        private void playerBusyUpdate_Sendback()
        {
            if (PlayerBusyUpdate != null)
            {
                PlayerBusyUpdate();
            }
        }
        private void browseListBusyUpdate_Sendback()
        {
            if (BrowseListBusyUpdate != null)
            {
                BrowseListBusyUpdate();
            }
        }
        private void directSourcesListUpdate_Sendback()
        {
            if (DirectSourcesListUpdate != null)
            {
                DirectSourcesListUpdate();
            }
        }
        private void playersListUpdate_Sendback()
        {
            if (PlayersListUpdate != null)
            {
                PlayersListUpdate();
            }
        }
        private void groupsListUpdate_Sendback()
        {
            if (GroupsListUpdate != null)
            {
                GroupsListUpdate();
            }
        }
        private void favoritesListUpdate_Sendback()
        {
            if (FavoritesListUpdate != null)
            {
                FavoritesListUpdate();
            }
        }
        private void playersAndGroupsListUpdate_Sendback()
        {
            if (PlayersAndGroupsListUpdate != null)
            {
                PlayersAndGroupsListUpdate();
            }
        }
        private void musicSourcesListUpdate_Sendback()
        {
            if (MusicSourcesListUpdate != null)
            {
                MusicSourcesListUpdate();
            }
        }
        private void playerInfoUpdate_Sendback()
        {
            if (PlayerInfoUpdate != null)
            {
                PlayerInfoUpdate();
            }
        }
        private void favoriteInfoUpdate_Sendback()
        {
            if (FavoriteInfoUpdate != null)
            {
                FavoriteInfoUpdate();
            }
        }
        private void playerStateUpdate_Sendback()
        {
            if (PlayerStateUpdate != null)
            {
                PlayerStateUpdate();
            }
        }
        private void playerNowPlayingInfoUpdate_Sendback()
        {
            if (PlayerNowPlayingInfoUpdate != null)
            {
                PlayerNowPlayingInfoUpdate();
            }
        }
        private void playerNowPlayingProgressUpdate_Sendback()
        {
            if (PlayerNowPlayingProgressUpdate != null)
            {
                PlayerNowPlayingProgressUpdate();
            }
        }
        private void playerVolumeUpdate_Sendback()
        {
            if (PlayerVolumeUpdate != null)
            {
                PlayerVolumeUpdate();
            }
        }
        private void playerPlaybackError_Sendback()
        {
            if (PlayerPlaybackErrorUpdate != null)
            {
                PlayerPlaybackErrorUpdate();
            }
        }
        private void browseListUpdate_Sendback()
        {
            if (BrowseListUpdate != null)
            {
                BrowseListUpdate();
            }
        }
        #endregion

        /// <summary>
        /// Copies group names from SystemManager.GroupList into ListOfGroupNames, starting at slot
        /// 0. Slots past NumberOfGroups keep names from any earlier, longer list, so readers must
        /// stop at NumberOfGroups. When there are no groups, the array, the count and the listeners
        /// are all left untouched.
        /// </summary>
        private void GroupsListRefresh()
        {
            Logger.PrintLine(GroupName + " - DeviceUI - GroupsListRefresh().");
            if (SystemManager.ContainsWelratraGroups())
            {
                int Count = 0;
                foreach (WelratraGroup nextGroup in SystemManager.GroupList)
                {
                    ListOfGroupNames[Count] = nextGroup.GroupName;
                    Count++;
                }
                NumberOfGroups = Convert.ToUInt16(Count);

                groupsListUpdate_Sendback();
            }
            else
            {
                Logger.PrintLine(GroupName + " - DeviceUI - No Groups.");
            }
        }

        /// <summary>
        /// Fills the three favorites arrays at the same index, so ListOfFavorites[i] and its
        /// description and image URL describe one favorite. When FavoritesList is null, only a log
        /// line is written.
        /// </summary>
        private void FavoritesListRefresh()
        {
            Logger.PrintLine(GroupName + " - DeviceUI - FavoritesListRefresh().");
            if (SystemManager.FavoritesList != null)
            {
                int Count = 0;
                foreach (WelratraItem nextFavorite in SystemManager.FavoritesList)
                {
                    ListOfFavorites[Count] = nextFavorite.DIDL.Title;
                    ListOfFavoritesDescriptions[Count] = nextFavorite.DIDL.Description;
                    ListOfFavoritesImageURLs[Count] = nextFavorite.DIDL.AlbumArtURI;

                    Count++;
                }
                NumberOfFavorites = Convert.ToUInt16(Count);
                favoritesListUpdate_Sendback();
            }
            else
            {
                Logger.PrintLine(GroupName + " - DeviceUI - No Favorites.");
            }
        }

        /// <summary>
        /// Selects by 1-based position in ListOfGroupNames, so 1 selects slot 0. An out-of-range
        /// value throws from the array access, and the finally still releases the lock. An unknown
        /// group leaves the current device unchanged. Handlers move from the old device to the new
        /// one before playback status is requested, so any status event the device raises
        /// afterwards is handled.
        /// </summary>
        public void SetPlayer(int grouptoselect)
        {
            try
            {
                _updateDeviceInstanceLock.Enter();

                DeviceControl selectedDevice = SystemManager.GetDynamicGroupDeviceControl(ListOfGroupNames[grouptoselect - 1]);
                if (selectedDevice != null)
                {
                    SelectedGroup = grouptoselect;
                    UnsubscribeToEvents();
                    DeviceInstance = selectedDevice.deviceDriverInstance;
                    GetGroupInfo();
                    GetPlaybackMetadata();
                    GetVolumeInfo();
                    SubscribeToEvents();
                    DeviceInstance.GetPlaybackStatus();
                }
            }
            finally
            {
                _updateDeviceInstanceLock.Leave();
            }

        }

        /// <summary>
        /// Finds the named player ignoring case; if several names match, the last one wins. It then
        /// selects the device of that player's coordinator group. A null player list is logged as
        /// not found. When no name matches, or the coordinator's device is missing (which is
        /// logged), the current device stays.
        /// </summary>
        public void SetPlayerByName(string playertoselect)
        {
            try
            {
                _updateDeviceInstanceLock.Enter();
                string coordinator = null;
                if (SystemManager.PlayerList != null)
                {
                    foreach (WelratraPlayer nextPlayer in SystemManager.PlayerList)
                    {
                        if (playertoselect.Equals(nextPlayer.PlayerName, StringComparison.OrdinalIgnoreCase))
                        {
                            coordinator = nextPlayer.CoordinatorName;
                        }
                    }
                    if (coordinator != null)
                    {
                        DeviceControl selectedDevice = SystemManager.GetStaticGroupDeviceControl(coordinator); 
                        if (selectedDevice != null)
                        {
                            GroupName = selectedDevice.deviceDriverInstance.GroupName;
                            // SelectedGroup is the 1-based slot of the group name, numbered the
                            // same way as in SetPlayer. A name that is not in the array gives
                            // IndexOf -1, so SelectedGroup becomes 0.
                            SelectedGroup = Array.IndexOf(ListOfGroupNames, GroupName) + 1;
                            // When switching to a different device, commands still queued on the
                            // old device are dropped first.
                            if (DeviceInstance != null && DeviceInstance != selectedDevice.deviceDriverInstance)
                                DeviceInstance.ClearCommandQueue();

                            UnsubscribeToEvents();
                            DeviceInstance = selectedDevice.deviceDriverInstance;
                            SubscribeToEvents();

                            GetGroupInfo();

                            // The player name is escaped for use in a URI, so "Living Room"
                            // becomes "Living%20Room". The LaunchURI setter only queues the value;
                            // the batch is sent by the TriggerStateChangedEvent calls in the
                            // refreshes that follow.
                            LaunchURI = "welratra://x-callback-url/navigate/browse/favorites?roomName=" + Uri.EscapeDataString(DefaultPlayerName);
                            Logger.PrintLine("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
                            Logger.PrintLine(DefaultPlayerName + " - " + GroupName + " -  LaunchURI: " + LaunchURI);

                            // Metadata is read before status because GetPlaybackStatus needs
                            // NowPlayingTrackLengthSeconds to compute the position.
                            GetPlaybackMetadata();
                            GetVolumeInfo();
                            GetPlaybackStatus();
                        }
                        else
                        {
                            Logger.PrintLine("Device UI - " + coordinator + " Not Found.");
                            ErrorLog.Error("Welratra System: Device UI - " + coordinator + " Not Found.");
                        }
                    }
                }
                else
                {
                    Logger.PrintLine("Device UI - " + playertoselect + " Not Found.");
                    ErrorLog.Error("Welratra System: Device UI - " + playertoselect + " Not Found.");
                }
            }
            finally
            {
                _updateDeviceInstanceLock.Leave();
            }
        }
        /// <summary>
        /// favoriteselected is 1-based into SystemManager.FavoritesList, so 1 plays the first
        /// favorite. It raises the internal busy flag, sets StreamState to buffering and shows CRPC
        /// Busy for up to 30 s. It also arms a 10 s timer that clears those indications.
        /// GetPlaybackStatus clears them sooner if the device reports playing.
        /// </summary>
        public void PlayFavorite(int favoriteselected)
        {
            if (DeviceInstance == null) return;
            SelectedFavorite = favoriteselected;
            FavoriteInstance = SystemManager.FavoritesList[favoriteselected-1];
            GetFavoriteInfo();
            TriggerBusyEvent("Playing Favorite");
            StreamState = "Buffering...";
            TriggerBusyEvent(1, 30);
            BufferingMessageTimer.Reset(10000);
            TriggerStateChangedEvent();

            DeviceInstance.PlayFavorite(FavoriteInstance);
        }

       /// <summary>
       /// Runs 10 s after a favorite is started. It undoes the busy indications set by PlayFavorite
       /// whatever the current player state is.
       /// </summary>
       public void BufferingMessageTimerCallback(Object objectSpecific)
       {
            Logger.PrintLine("Buffering message timeout: Turning off busy state");
            TriggerClearBusyEvent("");
            StreamState = "";
            TriggerBusyEvent(0, 10);
            TriggerStateChangedEvent();
       }

        /// <summary>
        /// Matches on a case-sensitive substring of the title, and the last matching favorite in
        /// the list wins. With "Jazz" and favorites "Jazz FM" then "Smooth Jazz", the second one
        /// plays. Nothing happens without a selected device or a favorites list.
        /// </summary>
        public void PlayFavoriteByName(string favoritetoselect)
        {
            if (DeviceInstance == null) return;
            if (SystemManager.FavoritesList != null)
            {
                WelratraItem matchedFavorite = null;
                foreach (WelratraItem nextFavorite in SystemManager.FavoritesList)
                {
                    if (nextFavorite.DIDL.Title.Contains(favoritetoselect))
                    {
                        matchedFavorite = nextFavorite;
                    }
                }
                if (matchedFavorite != null)
                {
                    FavoriteInstance = matchedFavorite;
                    GetFavoriteInfo();
                    TriggerBusyEvent("Playing Favorite");
                    StreamState = "Buffering...";
                    TriggerBusyEvent(1, 30);
                    BufferingMessageTimer.Reset(10000);
                    TriggerStateChangedEvent();

                    DeviceInstance.PlayFavorite(FavoriteInstance);
                }
                else
                {
                    Logger.PrintLine("Device UI - " + favoritetoselect + " Not Found.");
                    ErrorLog.Error("Welratra System: Device UI - " + favoritetoselect + " Not Found.");
                }
            }
        }

        /// <summary>
        /// These host-facing wrappers call the CRPC actions, so the device-state checks in Play,
        /// Pause, NextTrack and PreviousTrack apply here too.
        /// </summary>
        public void UiPlay()
        {
            Play();
        }
        public void UiPause()
        {
            Pause();
        }
        public void UiNextTrack()
        {
            NextTrack();
        }
        public void UiPreviousTrack()
        {
            PreviousTrack();
        }
        /// <summary>
        /// Volume changes are ignored when no device is selected and while the device reports a
        /// fixed volume.
        /// </summary>
        public void VolumeUp()
        {
            if (DeviceInstance != null)
            {
                if (!DeviceInstance.VolumeIsFixed)
                {
                    DeviceInstance.VolumeUp();
                }
            }
        }
        public void VolumeDown()
        {
            if (DeviceInstance != null)
            {
                if (!DeviceInstance.VolumeIsFixed)
                {
                    DeviceInstance.VolumeDown();
                }
            }
        }
        public void SetVolumeLevel(UInt16 volumelevel)
        {
            if (DeviceInstance != null)
            {
                if (!DeviceInstance.VolumeIsFixed)
                {
                    DeviceInstance.SetVolume(volumelevel);
                }
            }
        }
        /// <summary>
        /// Mute and Unmute check only for a selected device; they do not check VolumeIsFixed.
        /// </summary>
        public void Mute()
        {
            if (DeviceInstance != null )
            {
                DeviceInstance.Mute();
            }
        }
        public void Unmute()
        {
            if (DeviceInstance != null)
            {
                DeviceInstance.Unmute();
            }
        }

#region MediaPlayer Class
        /// <summary>
        /// Sets up the CRPC-facing state: a unique name, seven actions, seventeen property names,
        /// five text lines, and the busy, rating and status-message objects. Name uses a static
        /// counter under a static lock, so instances get distinct names across threads, such as
        /// MediaPlayer-00 and MediaPlayer-01. Past 99 the format gives three digits.
        /// </summary>
        public void MediaPlayerConstructor()
        {
            using (new XLock(_sync))
            {
                Name = String.Format("MediaPlayer-{0:00}", _nameGenerator++);
            }

            // These sizes must match the number of entries assigned below. ActionsSupported and
            // ActionsAvailable share the count of 7, and GetPlaybackStatus rewrites slots 0 to 5
            // of ActionsAvailable.
            int actionsSupportedCnt = 7;
            int propertiesSupportedCnt = 17;

            ActionsSupported = new string[actionsSupportedCnt];
            ActionsAvailable = new string[actionsSupportedCnt];
            PropertiesSupported = new string[propertiesSupportedCnt];
            _textLine = new StringCollection(5);
            StatusMsgButton = new StringCollection(5);
            StatusMsg = new MediaPlayerStatusMsg();
            StatusMsg.textForItems = new String[5];
            Busy = new MediaPlayerBusy();
            Rating = new MediaPlayerRating();
            TextLines = new string[5];
            MediaReady = true;

            LaunchIconURL = "https://cdn.example/media/WELRATRA.png";

            ActionsSupported[0] = "Play";
            ActionsSupported[1] = "Pause";
            ActionsSupported[2] = "NextTrack";
            ActionsSupported[3] = "PreviousTrack";
            ActionsSupported[4] = "StatusMsgResponse";
            ActionsSupported[5] = "GetMenu";
            ActionsSupported[6] = "LaunchExt";

            ActionsAvailable[0] = "Play";
            ActionsAvailable[1] = "Pause";
            ActionsAvailable[2] = "NextTrack";
            ActionsAvailable[3] = "PreviousTrack";
            ActionsAvailable[4] = "StatusMsgResponse";
            ActionsAvailable[5] = "GetMenu";
            ActionsAvailable[6] = "LaunchExt";

            PropertiesSupported[0] = "Version";
            PropertiesSupported[1] = "ActionsSupported";
            PropertiesSupported[2] = "ActionsAvailable";
            PropertiesSupported[3] = "PropertiesSupported";
            PropertiesSupported[4] = "ProviderName";
            PropertiesSupported[5] = "PlayerState";
            PropertiesSupported[6] = "PlayerIcon";
            PropertiesSupported[7] = "PlayerName";
            PropertiesSupported[8] = "AlbumArtUrl";
            PropertiesSupported[9] = "ElapsedSec";
            PropertiesSupported[10] = "TrackSec";
            PropertiesSupported[11] = "TextLines";
            PropertiesSupported[12] = "Busy";
            PropertiesSupported[13] = "StatusMsg";
            PropertiesSupported[14] = "LaunchURI";
            PropertiesSupported[15] = "PlayerIconURL";
            PropertiesSupported[16] = "LaunchIconURL";

            PlayerName = "Welratra";
            TextLines[0] = "";
            TextLines[1] = "";
            TextLines[2] = "";
            TextLines[3] = "";
            TextLines[4] = "";

            // The elapsed-seconds timer is created with a 1 s due time and stopped at once, so it
            // runs only after TimerStart.
            timer = new CTimer(TimerCallback, null, 1000);
            timer.Stop();
        }
        /// <summary>
        /// connectionType 0 initialises the CRPC connection on the given port and adapter, 1
        /// initialises it without them, and any other value skips initialisation. It then registers
        /// this object under Name. It also creates and registers a first media menu, which becomes
        /// the spare handed to the next new client in GetMenu.
        /// </summary>
        public void InitializeMP(UInt16 port, UInt16 adapterID, int connectionType)
        {
            // Outgoing CRPC data is routed through myTransport_Sendback to MessageOut.
            simplsharpstringcallback myMethodString = myTransport_Sendback;

            if (connectionType == 1)
                Connection.Initialize(myMethodString, false);
            else if (connectionType == 0)
            {
                Connection.Initialize(myMethodString, port, adapterID, false, false);
            }

            DeviceMediaMenu newmenu = new DeviceMediaMenu();

            Connection.AddObject<DeviceMediaPlayer>(this, this.Name, true);
            Connection.AddObject<DeviceMediaMenu>(newmenu, newmenu.Name, true);
            mediaMenuList.Add(newmenu);

            // The menu receives DeviceInstance as it is at this moment, which is still null when
            // this runs during construction before any player is selected.
            newmenu.InitializeMenu(this, DeviceInstance);
            UnusedMenu = newmenu.Name;
        }
        public DelegateFnString MessageOut { get; set; }

        /// <summary>
        /// Wraps the outgoing stream and hands it to the host through MessageOut. Nothing is sent
        /// when no callback is set.
        /// </summary>
        public void myTransport_Sendback(string stream)
        {
            if (MessageOut != null)
            {
                MessageOut(new SimplSharpString(stream));
            }
        }

        /// <summary>
        /// Passes incoming data from the host to the CRPC connection, which parses and dispatches
        /// it.
        /// </summary>
        public void MessageIn(String pkt)
        {
            Connection.OnJoinData(pkt);
        }
        /// <summary>
        /// Rebuilds menu 0 from SystemManager.FavoritesList. When paramSendEvents is true and the
        /// content changed, it tells every client menu to clear and reload. Content counts as
        /// changed when the item count differs, or when any title differs at the same position.
        /// Example: previous titles A,B and new favorites A,C have equal counts but differ at
        /// position 1.
        /// </summary>
        public void UpdateFavoritesMenu(bool paramSendEvents)
        {
            bool sendEvents = false;
            bool menuExists = false;
            try
            {
                MenuClass newmenu = new MenuClass();
                newmenu.MenuID = 0;
                newmenu.MenuTitle = "Favorites";
                newmenu.MenuSubtitle = "Select Item";
                newmenu.myList = new List<TextLinesClass>();

                if (SystemManager.FavoritesList != null)
                {
                    int cnt = 0;
                    // The count check runs first, so the later by-index title comparison happens
                    // only when the old and new lists are the same length. cnt then stays inside
                    // the old list.
                    if (Data != null && Data.myMenu != null && Data.myMenu[0] != null && Data.myMenu[0].myList != null)
                    {//we already have a menu, so check for events
                        menuExists = true;
                        if (Data.myMenu[0].myList.Count != SystemManager.FavoritesList.Count)
                        {
                            sendEvents = true;
                        }
                    }
                    foreach (WelratraItem nextFavorite in SystemManager.FavoritesList)
                    {
                        // Items without DIDL are skipped and do not advance cnt, so positions
                        // refer to the items actually listed.
                        if (nextFavorite.DIDL != null)
                        {
                            if (sendEvents == false && menuExists != false && nextFavorite.DIDL.Title != null)
                            {//Event hasn't been found yet AND we have PREVIOUS data
                                if (
                                    !(nextFavorite.DIDL.Title.Equals(Data.myMenu[0].myList[cnt].L1))
                                    )
                                {
                                    sendEvents = true;
                                }
                            }
                            TextLinesClass newItem = new TextLinesClass();
                            newItem.L1 = nextFavorite.DIDL.Title ?? "";
                            newItem.L2 = nextFavorite.DIDL.Description ?? "";
                            string albumArtUri = nextFavorite.DIDL.AlbumArtURI ?? "";
                            // Album art URIs that do not start with http are treated as relative
                            // and prefixed with the device BaseUrl. With no device selected they
                            // stay relative.
                            if (!albumArtUri.StartsWith("http"))
                            {
                                if (DeviceInstance != null)
                                {
                                    albumArtUri = DeviceInstance.BaseUrl + albumArtUri;
                                }
                            }
                            newItem.icon = albumArtUri;
                            newItem.NowPlayingL1 = nextFavorite.DIDL.Title ?? "";
                            newItem.NowPlayingL2 = nextFavorite.DIDL.Artist ?? "";
                            newItem.NowPlayingL3 = nextFavorite.DIDL.Album ?? "";
                            newItem.NowPlayingL4 = nextFavorite.DIDL.Description ?? "";

                            // Items without track type information default to audio tracks.
                            if (
                                !(nextFavorite.Track == null ||
                                  nextFavorite.Track.TrackType == null)
                                )
                                newItem.Type = nextFavorite.Track.TrackType;
                            else
                                newItem.Type = eTrackType.AudioTrack;
                            newItem.GoToMenuID = 0;
                            newmenu.myList.Add(newItem);
                            cnt++;
                        }
                    }
                }

                // The menu dictionary is replaced on each rebuild. Menu 0 serves as both the root
                // and the quick menu, so the favorites menu is the only menu kept.
                Data.myMenu = new Dictionary<int, MenuClass>();
                Data.IDofQuickMenu = 0;
                Data.IDofRootMenu = 0;
                if (Data != null && (Data.myMenu != null) && Data.myMenu.ContainsKey(0))
                {
                    Data.myMenu[0] = newmenu;
                }
                else
                {
                    Data.myMenu.Add(0, newmenu);
                }

                Logger.PrintLine("Update Favorites Menu. Content changed: " + sendEvents);
                // Clients are told only when the caller asks and the content changed. ItemCnt and
                // Level are set only for a non-empty list.
                if (mediaMenuList != null && paramSendEvents != false && sendEvents != false)
                {
                    foreach (DeviceMediaMenu nextMenu in mediaMenuList)
                    {
                        nextMenu.TriggerClearEvent();

                        if (Data.myMenu[0].myList.Count > 0)
                        {
                            nextMenu.ItemCnt = Data.myMenu[0].myList.Count;
                            nextMenu.Level = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Error while building the media menu:  ", e);
            }
        }

#region Class variables
        /// <summary>
        /// _sync and _nameGenerator are static and shared by every instance to number the names.
        /// _mediaPlayerDictionarySync belongs to each instance and guards _mediaplayerDictionary.
        /// </summary>
        private static readonly XLockObject _sync = new XLockObject();
        private static int _nameGenerator;
        private readonly XLockObject _mediaPlayerDictionarySync = new XLockObject();
        /// <summary>
        /// One CRPC connection per instance carries every object registered on it: this player and
        /// all of its menus.
        /// </summary>
        private CRPCConnection Connection = new CRPCConnection();
        public MediaPlayerClass Data = new MediaPlayerClass();
        /// <summary>
        /// Holds the properties changed since the last StateChanged batch, keyed by CRPC property
        /// name. TriggerStateChangedEvent sends the dictionary and then empties it.
        /// </summary>
        private Dictionary<string, object> _mediaplayerDictionary = new Dictionary<string, object>();
        /// <summary>
        /// mediaMenuList holds every menu created. ClientMenu maps a client uuid to the menu name
        /// handed to that client. UnusedMenu names the menu to give to the next new uuid.
        /// </summary>
        private List<DeviceMediaMenu> mediaMenuList = new List<DeviceMediaMenu>();
        public Dictionary<string, string> ClientMenu = new Dictionary<string, string>();
        public string UnusedMenu = String.Empty;
        public StringCollection StatusMsgButton;
        public string Name;
        private StringCollection _textLine;
#endregion
#region Class constructor

#endregion
#region Class methods
        /// <summary>
        /// Assigns the caller's array as TextLines rather than copying it, so later changes to that
        /// array are seen through TextLines.
        /// </summary>
        public void SetTextLines(string[] lines)
        {
            TextLines = lines;
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("TextLines"))
                    _mediaplayerDictionary.Remove("TextLines");
                _mediaplayerDictionary.Add("TextLines", TextLines);
            }
            TriggerStateChangedEvent();
        }

        /// <summary>
        /// Queues six properties with their current values without sending them; the next
        /// TriggerStateChangedEvent sends them in one batch. Each key is replaced, so calling this
        /// twice still leaves one entry per property.
        /// </summary>
        public void SetStateChangedEventforAllProperties()
        {
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("AlbumArtUrl"))
                    _mediaplayerDictionary.Remove("AlbumArtUrl");
                _mediaplayerDictionary.Add("AlbumArtUrl", AlbumArtUrl);
            }
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("TrackSec"))
                    _mediaplayerDictionary.Remove("TrackSec");
                _mediaplayerDictionary.Add("TrackSec", TrackSec);
            }
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("ElapsedSec"))
                    _mediaplayerDictionary.Remove("ElapsedSec");
                _mediaplayerDictionary.Add("ElapsedSec", ElapsedSec);
            }
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("TextLines"))
                    _mediaplayerDictionary.Remove("TextLines");
                _mediaplayerDictionary.Add("TextLines", TextLines);
            }
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("PlayerState"))
                    _mediaplayerDictionary.Remove("PlayerState");
                _mediaplayerDictionary.Add("PlayerState", PlayerState);
            }
            using (new XLock(_mediaPlayerDictionarySync))
            {
                if (_mediaplayerDictionary.ContainsKey("PlayerIcon"))
                    _mediaplayerDictionary.Remove("PlayerIcon");
                _mediaplayerDictionary.Add("PlayerIcon", PlayerIcon);
            }
        }

        /// <summary>
        /// A state of 1 turns busy on and any other value turns it off; timeoutval is in seconds.
        /// Busy holds the value for clients that read the property, and BusyChanged pushes it to
        /// subscribers.
        /// </summary>
        public void TriggerBusyEvent(int state, int timeoutval)
        {
            bool busyonoff;
            busyonoff = ((state == 1) ? true : false);
            Busy.on = busyonoff;
            Busy.timeoutSec = timeoutval;

            if (BusyChanged != null)
            {
                var val = new MediaPlayerBusyEventArgs(busyonoff, timeoutval);
                BusyChanged(this, val);
            }
        }

        /// <summary>
        /// The lock is held while handlers run, so another thread setting a queued property waits
        /// until the batch is sent and the queue cleared. With no subscriber, changes stay queued
        /// and go out in the first batch after one subscribes.
        /// </summary>
        public void TriggerStateChangedEvent()
        {
            using (new XLock(_mediaPlayerDictionarySync))
            {
                // Trigger an event with the list of changed properties. 
                if (StateChanged != null && _mediaplayerDictionary.Count > 0)
                {
                    var val = new MediaPlayerStateChangedEventArgs(_mediaplayerDictionary);
                    StateChanged(this, val);
                    _mediaplayerDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// A show value of 1 displays the message and any other value hides it. The message is
        /// stored for property reads and pushed through StatusMsgChanged with an empty initial user
        /// input.
        /// </summary>
        public void TriggerStatusMsgEvent(string text, int timeoutSec, string userInputRequired, int show)
        {
            bool showonoff;
            showonoff = ((show == 1) ? true : false);

            StatusMsg.text = text;
            StatusMsg.timeoutSec = timeoutSec;
            StatusMsg.userInputRequired = userInputRequired;
            StatusMsg.show = showonoff;
            StatusMsg.initialUserInput = "";
            StatusMsg.localExit = false;

            if (StatusMsgChanged != null)
            {
                MediaPlayerStatusMsgEventArgs val = new MediaPlayerStatusMsgEventArgs(text, timeoutSec, userInputRequired, "", showonoff, null, false);
                StatusMsgChanged(this, val);
            }
        }

        CTimer timer;
        public int CurrentNowPlayingMenu;
        public int CurrentNowPlayingItem;

        /// <summary>
        /// Counts elapsed seconds in the backing field: +1 per second while playing, +2 while
        /// forwarding. In any other state it does not rearm, so counting stops until TimerStart.
        /// Nothing here queues or sends the new value.
        /// </summary>
        public void TimerCallback(Object x)
        {
            if (PlayerState == "playing")
            {
                _elapsedSec++;
                timer.Reset(1000);
            }
            else if (PlayerState == "forwarding")
            {
                _elapsedSec += 2;
                timer.Reset(1000);
            }
        }
        /// <summary>
        /// TimerStart restarts the elapsed timer. TimerPause stops it without touching _elapsedSec,
        /// so counting resumes from the same value.
        /// </summary>
        public void TimerStart()
        {
            timer.Reset();
        }
        public void TimerPause()
        {
            timer.Stop();
        }
#endregion
#region IMediaPlayer Properties
        /// <summary>
        /// LaunchExt returns true without doing anything. So do PlayAll and the preset, tuning,
        /// scan, category, bookmark, star, input and status-response actions below, while Stop,
        /// Rewind and Ffwd return false.
        /// </summary>
        [Crestron.CRPC.CrpcMember("LaunchExt")]
        public bool LaunchExt(int instance)
        {
            return true;
        }
        /// <summary>
        /// Play is sent only from paused or idle. In any other state, including buffering or
        /// already playing, it returns false and sends nothing.
        /// </summary>
        [Crestron.CRPC.CrpcMember("Play")]
        public bool Play()
        {
            if (DeviceInstance != null)
            {
                if (DeviceInstance.IsPaused || DeviceInstance.IsIdle )
                {
                    DeviceInstance.Play();
                    return true;
                }
            }
            return false;
        }
        [Crestron.CRPC.CrpcMember("PlayAll")]
        public bool PlayAll()
        {
            return true;
        }
        /// <summary>
        /// Pause is sent only while the device reports playing; otherwise it returns false.
        /// </summary>
        [Crestron.CRPC.CrpcMember("Pause")]
        public bool Pause()
        {
            if (DeviceInstance != null)
            {
                if (DeviceInstance.IsPlaying)
                {
                    DeviceInstance.Pause();
                    return true;
                }
            }
            return false;
        }
        [Crestron.CRPC.CrpcMember("Stop")]
        public bool Stop()
        {
            return false;
        }
        [Crestron.CRPC.CrpcMember("Rewind")]
        public bool Rewind()
        {
            return false;
        }
        [Crestron.CRPC.CrpcMember("Ffwd")]
        public bool Ffwd()
        {
            return false;
        }
        /// <summary>
        /// Uses the cached NextTrackAvailable string from the last status or metadata refresh,
        /// compared ignoring case, instead of asking the device.
        /// </summary>
        [Crestron.CRPC.CrpcMember("NextTrack")]
        public bool NextTrack()
        {
            if (DeviceInstance != null)
            {
                if (NextTrackAvailable.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    DeviceInstance.NextTrack();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same cached check as NextTrack, but with PreviousTrackAvailable.
        /// </summary>
        [Crestron.CRPC.CrpcMember("PreviousTrack")]
        public bool PreviousTrack()
        {
            if (DeviceInstance != null)
            {
                if (PreviousTrackAvailable.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    DeviceInstance.PreviousTrack();
                    return true;
                }
            }
            return false;
        }
        [Crestron.CRPC.CrpcMember("NextPreset")]
        public bool NextPreset()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("PreviousPreset")]
        public bool PreviousPreset()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("TuneUp")]
        public bool TuneUp()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("TuneDown")]
        public bool TuneDown()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("ScanUp")]
        public bool ScanUp()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("ScanDown")]
        public bool ScanDown()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("NextCategory")]
        public bool NextCategory()
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("PreviousCategory")]
        public bool PreviousCategory()
        {
            return true;
        }
        /// <summary>
        /// Ignores its argument and only flushes any queued properties.
        /// </summary>
        [Crestron.CRPC.CrpcMember("BandSelect")]
        public bool BandSelect(string band)
        {
            TriggerStateChangedEvent();
            return true;
        }
        /// <summary>
        /// Cycles 0 -&gt; 1 -&gt; 2 -&gt; 0, and a value outside that range is left as it is. The
        /// setter already sends the batch, so the second TriggerStateChangedEvent finds the queue
        /// empty unless another thread has queued something.
        /// </summary>
        [Crestron.CRPC.CrpcMember("Shuffle")]
        public bool Shuffle()
        {
            if (ShuffleState == 0)
                ShuffleState = 1;
            else if (ShuffleState == 1)
                ShuffleState = 2;
            else if (ShuffleState == 2)
                ShuffleState = 0;

            TriggerStateChangedEvent();
            return true;
        }

        /// <summary>
        /// Uses the same three-step cycle as Shuffle, through the RepeatState setter.
        /// </summary>
        [Crestron.CRPC.CrpcMember("Repeat")]
        public bool Repeat()
        {
            if (RepeatState == 0)
                RepeatState = 1;
            else if (RepeatState == 1)
                RepeatState = 2;
            else if (RepeatState == 2)
                RepeatState = 0;

            TriggerStateChangedEvent();
            return true;
        }
        /// <summary>
        /// ThumbsUp sets +1 from 0 or -1 and clears +1 back to 0; ThumbsDown mirrors this with -1.
        /// Rating is changed locally only, and no state event is raised.
        /// </summary>
        [Crestron.CRPC.CrpcMember("ThumbsUp")]
        public bool ThumbsUp()
        {
            if (Rating.current == 0 || Rating.current == -1)
                Rating.current = +1;
            else if (Rating.current == +1)
                Rating.current = 0;
            return true;
        }
        [Crestron.CRPC.CrpcMember("ThumbsDown")]
        public bool ThumbsDown()
        {
            if (Rating.current == 0 || Rating.current == +1)
                Rating.current = -1;
            else if (Rating.current == -1)
                Rating.current = 0;
            return true;
        }

        [Crestron.CRPC.CrpcMember("BookmarkArtist")]
        public bool BookmarkArtist()
        {
            return true;
        }

        [Crestron.CRPC.CrpcMember("BookmarkTrack")]
        public bool BookmarkTrack()
        {
            return true;
        }

        [Crestron.CRPC.CrpcMember("Star")]
        public bool Star(int id)
        {
            return true;
        }

        /// <summary>
        /// Only asks SystemManager for favorites. The lists and the menu are rebuilt in
        /// SystemDriver_FavoritesCompleteEvent, not here.
        /// </summary>
        [Crestron.CRPC.CrpcMember("QuickList")]
        public bool QuickList()
        {
            SystemManager.GetFavorites();
            return true;
        }
        [Crestron.CRPC.CrpcMember("UserInput")]
        public bool UserInput(string input)
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("StatusMsgResponse")]
        public bool StatusMsgResponse(int id, string userInput, int state, bool localExit)
        {
            return true;
        }
        [Crestron.CRPC.CrpcMember("DirectTune")]
        public bool DirectTune(string band, string frequency)
        {
            return true;
        }

        /// <summary>
        /// Requests a playback status refresh, then returns the menu instance name for the client
        /// uuid. A known uuid gets its stored name. A new uuid gets the current spare menu, and a
        /// fresh menu becomes the next spare. Example: the menu made by InitializeMP goes to the
        /// first client, and a second menu is created to serve the second client.
        /// </summary>
        [Crestron.CRPC.CrpcMember("GetMenu")]
        public Dictionary<string, string> GetMenu(string uuid)
        {
            if (DeviceInstance != null)
                DeviceInstance.GetPlaybackStatus();
            Dictionary<string, string> returnStruct = new Dictionary<string, string>();
            try
            {
                Logger.PrintLine("Getting new menu: " + uuid + " and " + ClientMenu.ContainsKey(uuid));
            }
            catch
            {
                ErrorLog.Notice("Error in GetMenu()");
            }
            if (ClientMenu.ContainsKey(uuid))
            {
                Logger.PrintLine("Found key: " + uuid);
                returnStruct.Add("instanceName", ClientMenu[uuid]);
                Logger.PrintLine("instanceName: " + ClientMenu[uuid]);
            }
            else
            {
                // No client mapped to that UUID, so we need to assign a mediaMenu to it.             
                DeviceMediaMenu newMenu = new DeviceMediaMenu();
                // The name handed out is the previous spare, not newMenu. newMenu is registered as
                // a child of this object and initialised with the current device, so it is ready
                // for the next new client.
                returnStruct.Add("instanceName", UnusedMenu);
                ClientMenu.Add(uuid, UnusedMenu);
                mediaMenuList.Add(newMenu);
                UnusedMenu = newMenu.Name;//This causes a CLient menu to be created for each NEW client. Eventually this will exceed the MAX INSTANCE Crestro had and and crash
                Logger.PrintLine("instanceName: " + newMenu.Name);
               
                Connection.AddChildObject<DeviceMediaMenu>(newMenu, newMenu.Name, this.Name, true);

                newMenu.InitializeMenu(this, DeviceInstance);
            }
            return returnStruct;
        }

        [Crestron.CRPC.CrpcMember("Version")]
        public int Version { get; set; }

        [Crestron.CRPC.CrpcMember("Instance")]
        public int Instance { get; set; }

        [Crestron.CRPC.CrpcMember("Language")]
        public string Language { get; set; }

        [Crestron.CRPC.CrpcMember("ActionsSupported")]
        public string[] ActionsSupported { get; set; }

        [Crestron.CRPC.CrpcMember("ActionsAvailable")]
        public string[] ActionsAvailable { get; set; }

        /// <summary>
        /// List of event or property names that this player supports.
        /// </summary>
        [Crestron.CRPC.CrpcMember("PropertiesSupported")]
        public string[] PropertiesSupported { get; set; }

        /// <summary>
        /// Setting LaunchURI queues the value without sending a batch; every read of the getter
        /// writes a log line.
        /// </summary>
        private string _launchURI = "welratra://";
        [Crestron.CRPC.CrpcMember("LaunchURI")]
        public string LaunchURI
        {
            get
            {
                Logger.PrintLine("Get LaunchURI: " + DefaultPlayerName + " - " + GroupName + " -  LaunchURI: " + _launchURI);
                return _launchURI;
            }
            set
            {
                _launchURI = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("LaunchURI"))
                        _mediaplayerDictionary.Remove("LaunchURI");
                    _mediaplayerDictionary.Add("LaunchURI", _launchURI);
                }
            }
        }

        /// <summary>
        /// Player icon URL.
        /// </summary>
        [Crestron.CRPC.CrpcMember("LaunchIconURL")]
        public string LaunchIconURL { get; set; }

        /// <summary>
        /// Rewind speed.
        /// </summary>
        [Crestron.CRPC.CrpcMember("RewindSpeed")]
        public int RewindSpeed { get; set; }

        /// <summary>
        /// Fast forward speed.
        /// </summary>
        [Crestron.CRPC.CrpcMember("FfwdSpeed")]
        public int FfwdSpeed { get; set; }

        /// <summary>
        /// The name of the current streaming source of the player, if available.
        /// </summary>
        [Crestron.CRPC.CrpcMember("ProviderName")]
        public string ProviderName { get; set; }

        /// <summary>
        /// Setting PlayerState queues the value and sends a batch at once. Callers compare it with
        /// literal lower-case strings; GetPlaybackStatus also sets stopped, and TimerCallback also
        /// checks for forwarding.
        /// </summary>
        private string _playerState = null;
        /// <summary>
        /// The current state of overall playback. Can be playing, paused, scanning, buffering
        /// </summary>
        [Crestron.CRPC.CrpcMember("PlayerState")]
        public string PlayerState
        {
            get
            {
                return _playerState;
            }
            set
            {
                _playerState = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("PlayerState"))
                        _mediaplayerDictionary.Remove("PlayerState");
                    _mediaplayerDictionary.Add("PlayerState", _playerState);
                }

                TriggerStateChangedEvent();
            }
        }

        /// <summary>
        /// Player icon.
        /// </summary>
        [Crestron.CRPC.CrpcMember("PlayerIcon")]
        public int PlayerIcon { get; set; }

        /// <summary>
        /// Player icon URL.
        /// </summary>
        [Crestron.CRPC.CrpcMember("PlayerIconURL")]
        public string PlayerIconURL { get; set; }

        /// <summary>
        /// Name of device.
        /// </summary>
        [Crestron.CRPC.CrpcMember("PlayerName")]
        public string PlayerName { get; set; }

        /// <summary>
        /// Setting StreamState queues and sends the value at once. PlayFavorite sets buffering text
        /// and GetPlaybackError sets the error text; timers and the playing status set it back to
        /// empty.
        /// </summary>
        private string _streamState = null;

        /// <summary>
        /// The current state of things. Typically displayed in the bottom right corner. Can be paused, empty, camera adjustment, Buffering
        /// </summary>
        [Crestron.CRPC.CrpcMember("StreamState")]
        public string StreamState
        {
            get
            {
                return _streamState;
            }
            set
            {
                _streamState = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("StreamState"))
                        _mediaplayerDictionary.Remove("StreamState");
                    _mediaplayerDictionary.Add("StreamState", _streamState);
                }

                TriggerStateChangedEvent();
            }
        }

        [Crestron.CRPC.CrpcMember("MediaType")]
        public string MediaType { get; set; }

        /// <summary>
        /// Track title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Track artist.
        /// </summary>
        public string Artist { get; set; }

        /// <summary>
        /// Track album.
        /// </summary>
        public string Album { get; set; }

        /// <summary>
        /// Track genre.
        /// </summary>
        public string Genre { get; set; }

        /// <summary>
        /// Track composer.
        /// </summary>
        public string Composer { get; set; }

        /// <summary>
        /// Setting AlbumArtUrl queues the new value but sends nothing; GetPlaybackMetadata sends it
        /// with the next batch.
        /// </summary>
        private string _albumarturl = null;

        /// <summary>
        /// URL to associated track or station album art.
        /// </summary>
        [Crestron.CRPC.CrpcMember("AlbumArtUrl")]
        public string AlbumArtUrl
        {
            get
            {
                return _albumarturl;
            }
            set
            {
                _albumarturl = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("AlbumArtUrl"))
                        _mediaplayerDictionary.Remove("AlbumArtUrl");
                    _mediaplayerDictionary.Add("AlbumArtUrl", value);
                }
            }
        }

        /// <summary>
        /// Radio station name.
        /// </summary>
        [Crestron.CRPC.CrpcMember("StationName")]
        public string StationName { get; set; }

        /// <summary>
        /// The timers and GetPlaybackStatus write _elapsedSec directly, bypassing the clamping
        /// setter below.
        /// </summary>
        private int _elapsedSec ;

        [Crestron.CRPC.CrpcMember("ElapsedSec")]
        public int ElapsedSec
        {
            get
            {
                return _elapsedSec;
            }
            // Values are clamped to TrackSec, so with TrackSec 215, setting 300 stores 215. The
            // setter fires a batch but does not queue ElapsedSec itself.
            set
            {
                if (value < TrackSec)
                {
                    _elapsedSec = value;
                }
                else
                    _elapsedSec = TrackSec;

                TriggerStateChangedEvent();
            }
        }

        /// <summary>
        /// Setting TrackSec queues and sends the value; it is also the upper bound for ElapsedSec.
        /// </summary>
        private int _trackSec = 0;

        /// <summary>
        /// Track length in seconds. 0 For radio stations. -1 Not specified.
        /// </summary>
        [Crestron.CRPC.CrpcMember("TrackSec")]
        public int TrackSec
        {
            get
            {
                return _trackSec;
            }
            set
            {
                _trackSec = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("TrackSec"))
                        _mediaplayerDictionary.Remove("TrackSec");
                    _mediaplayerDictionary.Add("TrackSec", _trackSec);
                }

                TriggerStateChangedEvent();

            }
        }

        /// <summary>
        /// Track number. 32000 - If radio station, 65535 - Not specified.
        /// </summary>
        [Crestron.CRPC.CrpcMember("TrackNum")]
        public int TrackNum { get; set; }

        /// <summary>
        /// Track count. 
        /// </summary>
        [Crestron.CRPC.CrpcMember("TrackCnt")]
        public int TrackCnt { get; set; }

        /// <summary>
        /// NextTitle
        /// </summary>
        [Crestron.CRPC.CrpcMember("NextTitle")]
        public string NextTitle { get; set; }

        /// <summary>
        /// Set to true in MediaPlayerConstructor. The setter does not queue a state change.
        /// </summary>
        private bool _mediaReady = false;

        [Crestron.CRPC.CrpcMember("MediaReady")]
        public bool MediaReady
        {
            get
            {
                return _mediaReady;
            }
            set
            {
                _mediaReady = value;
            }
        }

        [Crestron.CRPC.CrpcMember("MaxPresets")]
        public int MaxPresets { get; set; }

        [Crestron.CRPC.CrpcMember("PresetNames")]
        public string[] PresetNames { get; set; }


        /// <summary>
        /// The ShuffleState and RepeatState setters queue the value and send a batch at once.
        /// </summary>
        private int _shuffleState = 0;

        [Crestron.CRPC.CrpcMember("ShuffleState")]
        public int ShuffleState
        {
            get
            {
                return _shuffleState;
            }
            set
            {
                _shuffleState = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("ShuffleState"))
                        _mediaplayerDictionary.Remove("ShuffleState");
                    _mediaplayerDictionary.Add("ShuffleState", _shuffleState);
                }

                TriggerStateChangedEvent();
            }
        }

        private int _repeatState = 0;

        [Crestron.CRPC.CrpcMember("RepeatState")]
        public int RepeatState
        {
            get
            {
                return _repeatState;
            }
            set
            {
                _repeatState = value;
                using (new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("RepeatState"))
                        _mediaplayerDictionary.Remove("RepeatState");
                    _mediaplayerDictionary.Add("RepeatState", _repeatState);
                }

                TriggerStateChangedEvent();
            }
        }

        [Crestron.CRPC.CrpcMember("TextLines")]
        public string[] TextLines { get; set; }

        [Crestron.CRPC.CrpcMember("Band")]
        public string[] Band { get; set; }

        [Crestron.CRPC.CrpcMember("StatusMsg")]
        public MediaPlayerStatusMsg StatusMsg { get; set; }

        [Crestron.CRPC.CrpcMember("Busy")]
        public MediaPlayerBusy Busy { get; set; }

        [Crestron.CRPC.CrpcMember("Rating")]
        public MediaPlayerRating Rating { get; set; }

        /// <summary>
        /// StateChanged carries the queued property dictionary. StatusMsgChanged and BusyChanged
        /// carry single updates from TriggerStatusMsgEvent and from the int overload of
        /// TriggerBusyEvent.
        /// </summary>
        [Crestron.CRPC.CrpcMember("StateChanged")]
        public event CrpcEventHandler<MediaPlayerStateChangedEventArgs> StateChanged;
        [Crestron.CRPC.CrpcMember("StatusMsgChanged")]
        public event CrpcEventHandler<MediaPlayerStatusMsgEventArgs> StatusMsgChanged;
        [Crestron.CRPC.CrpcMember("BusyChanged")]
        public event CrpcEventHandler<MediaPlayerBusyEventArgs> BusyChanged;
        [Crestron.CRPC.CrpcMember("StateChangedByBrowseContext")]
        public event CrpcEventHandler<MediaPlayerStateChangedByBrowseContextEventArgs> StateChangedByBrowseContext;
#endregion
#endregion
    }
}
