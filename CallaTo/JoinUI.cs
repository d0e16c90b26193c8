/*
 * Links a control UI to one selected audio group. It keeps display-ready copies of the selected
 * DeviceDriver's group, favorite, playback, metadata and volume state in public fields, and
 * announces each change through a parameterless DelegateFn callback. The constructor hooks static
 * SystemDriver discovery, favorites and topology events, or defers that until SystemManager
 * reports initialization, and the SystemDriver complete handler picks the active group. Selecting
 * a group unsubscribes from the old driver, swaps DeviceInstance, pulls group info, metadata and
 * volume, then resubscribes so later device events refresh the fields. Two CTimers drive a
 * one-second local position tick and a three-second clear of the error text.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronXmlLinq;

namespace CallaTo
{
    public class JoinUI
    {
        #region Constructors

        /// <summary>
        /// Capacity of every list array below. The refresh loops index them with no bound check, so
        /// a 101st group or favorite would raise IndexOutOfRangeException.
        /// </summary>
        private const ushort Maxitems = 100; 

        /// <summary>
        /// Set in the constructor if SystemManager already has a driver, otherwise by
        /// SystemDriverInstance_InitializationCompleteEvent; null until then.
        /// </summary>
        public SystemDriver SystemDriverInstance;

        /// <summary>
        /// Driver of the currently selected group; null when no group could be chosen. The public
        /// commands check it for null, but the Get* readers assume it is set.
        /// </summary>
        public DeviceDriver DeviceInstance;

        /// <summary>
        /// Last favorite chosen by PlayFavorite or PlayFavoriteByName; GetFavoriteInfo reads its
        /// DIDL.
        /// </summary>
        public WelratraItem FavoriteInstance;

        /// <summary>
        /// Filled by GroupsListRefresh from index 0. Only the first NumberOfGroups entries are
        /// current; entries past that keep values from an earlier, longer list. SetPlayer indexes
        /// it 1-based.
        /// </summary>
        public string[] ListOfGroupNames;

        public ushort NumberOfGroups;

        /// <summary>
        /// Parallel to the description and image arrays: index i in all three describes the same
        /// favorite, in FavoritesList order, with the same stale-tail rule bounded by
        /// NumberOfFavorites.
        /// </summary>
        public string[] ListOfFavorites;
        
        public string[] ListOfFavoritesDescriptions;

        public string[] ListOfFavoritesImageURLs;

        public ushort NumberOfFavorites;

        /// <summary>
        /// 1-based position in ListOfGroupNames. SetPlayerByName stores 0 when the group name is
        /// absent, because Array.IndexOf returns -1.
        /// </summary>
        public int SelectedGroup;
        
        public string GroupId;

        public string HouseholdId;

        public string WebsocketUrl;

        public int SelectedFavorite;

        public string FavoriteName;

        public string FavoriteDescription;

        public string FavoriteImageURL;

        /// <summary>
        /// These flags are strings for the UI. BusyStatus, DiscoveringGroups, GettingFavorites and
        /// SystemDriverComplete hold lowercase "true"/"false" literals, while the flags copied from
        /// DeviceInstance come from bool.ToString and read "True"/"False".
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

        /// <summary>
        /// Filled with Convert.ToUInt16, so a device level outside 0 to 65535 throws
        /// OverflowException in GetVolumeInfo.
        /// </summary>
        public ushort VolumeLevel;

        public int NowPlayingTrackLengthMilliseconds;
        
        public int NowPlayingTrackPositionMilliseconds;

        /// <summary>
        /// Whole seconds taken from the millisecond values by integer division: 215900 ms gives
        /// 215.
        /// </summary>
        public ushort NowPlayingTrackLengthSeconds;

        public ushort NowPlayingTrackPositionSeconds;

        /// <summary>
        /// Position scaled to 0 to 65535 for a UI gauge; the arithmetic is traced in
        /// GetPlaybackStatus.
        /// </summary>
        public ushort NowPlayingTrackPositionGauge;

        public string PlaybackState;

        public string PlaybackError;

        /// <summary>
        /// Both timers are created stopped (due time Timeout.Infinite) and run only after Reset.
        /// The position timer re-arms itself on each tick while a track length is known.
        /// </summary>
        private CTimer PlaybackPositionTimer;

        private CTimer PlaybackErrorTimer;
        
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
        /// Callbacks the UI layer assigns. Each is invoked by its *_Sendback helper only after the
        /// matching fields were updated.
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

        public string DefaultPlayerName { get; set; }

        /// <summary>
        /// Starts empty so the SystemDriver complete handler can test GroupName.Length before any
        /// group was selected.
        /// </summary>
        public string GroupName = "";

        /// <summary>
        /// Held for the whole of SetPlayerByName; SetPlayer and SetGroupByName do not take it.
        /// </summary>
        private CCriticalSection _updateDeviceInstanceLock = new CCriticalSection();

        /// <summary>
        /// These two locks guard only adding and removing BusyEvent and ClearBusyEvent handlers,
        /// not raising them.
        /// </summary>
        private CCriticalSection _busyEventLock = new CCriticalSection();

        private CCriticalSection _clearBusyEventLock = new CCriticalSection();

        /// <summary>
        /// Allocates the fixed-size lists, then asks SystemManager for the system driver, passing
        /// the initialization handler as callback. If a driver is returned now, the event wiring
        /// happens here; otherwise the same wiring runs in
        /// SystemDriverInstance_InitializationCompleteEvent.
        /// </summary>
        public JoinUI()
        {
            ListOfGroupNames = new string[Maxitems];
            ListOfFavorites = new string[Maxitems];
            ListOfFavoritesDescriptions = new string[Maxitems];
            ListOfFavoritesImageURLs = new string[Maxitems];

            SystemDriver systemDriverInstanceCheck = SystemManager.GetSystemDriverInstance(SystemDriverInstance_InitializationCompleteEvent);

            if (systemDriverInstanceCheck != null)
            {
                SystemDriverInstance = systemDriverInstanceCheck;

                // SystemDriver is referenced as a type, so these are static events and every
                // JoinUI instance receives every discovery, favorites, topology and complete
                // notification.
                SystemDriver.DiscoveryStartedEvent += new DiscoveryStartedEventHandler(SystemDriverInstance_DiscoveryStartedEvent);

                SystemDriver.DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriverInstance_DiscoveryCompleteEvent);

                SystemDriver.GettingFavoritesEvent += new GettingFavoritesEventHandler(SystemDriver_GettingFavoritesEvent);

                SystemDriver.FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);

                SystemDriver.GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);

                SystemDriver.GroupTopologyCompleteEvent += new GroupTopologyCompleteEventHandler(SystemDriver_GroupTopologyCompleteEvent);

                SystemDriver.SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);

                // JoinUI listens to its own busy events, so TriggerBusyEvent and
                // TriggerClearBusyEvent end up setting BusyStatus and raising PlayerBusyUpdate.
                BusyEvent += new BusyEventHandler(JoinUI_BusyEvent);

                ClearBusyEvent += new ClearBusyEventHandler(JoinUI_ClearBusyEvent);
            }

            PlaybackPositionTimer = new CTimer(PlaybackPositionTimerCallback, Timeout.Infinite);

            PlaybackErrorTimer = new CTimer(PlaybackErrorTimerCallback, Timeout.Infinite);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies group identity from DeviceInstance, so it must run only after DeviceInstance is
        /// assigned. The GroupName set here prefixes later log lines and is what the SystemDriver
        /// complete handler re-selects.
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
        /// Copies title, description and art URI from FavoriteInstance's DIDL ahead of a play
        /// request; FavoriteInstance must be non-null.
        /// </summary>
        public void GetFavoriteInfo()
        {
            FavoriteName = FavoriteInstance.DIDL.Title;

            FavoriteDescription = FavoriteInstance.DIDL.Description;

            FavoriteImageURL = FavoriteInstance.DIDL.AlbumArtURI;

            Logger.PrintLine(GroupName + " - JoinUI - PlayFavorite: " + FavoriteName);

            favoriteInfoUpdate_Sendback();
        }

        /// <summary>
        /// Refreshes the state flags from DeviceInstance and recomputes the position. It relies on
        /// NowPlayingTrackLengthSeconds from the last GetPlaybackMetadata; with a length of 0 the
        /// position fields are zeroed instead of read.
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

            if (NowPlayingTrackLengthSeconds > 0)
            {
                NowPlayingTrackPositionMilliseconds = DeviceInstance.NowPlayingTrackPositionMilliseconds;

                NowPlayingTrackPositionSeconds = Convert.ToUInt16(DeviceInstance.NowPlayingTrackPositionMilliseconds / 1000);

                NowPlayingTrackPositionString = (DeviceInstance.NowPlayingTrackPositionMilliseconds / 1000).ToString();

                // Integer arithmetic with the division first: for a 200 s track at 50 s, 65535 /
                // 200 = 327 and 327 × 50 = 16350. At 200 s the gauge reads 65400, not 65535.
                // Math.Min caps it when the device position runs past the length, e.g. 250 s gives
                // 81750, capped to 65535.
                NowPlayingTrackPositionGauge = Convert.ToUInt16(Math.Min(65535, 65535 / NowPlayingTrackLengthSeconds * NowPlayingTrackPositionSeconds));
            }
            else
            {
                NowPlayingTrackPositionMilliseconds = 0;

                NowPlayingTrackPositionSeconds = 0;

                NowPlayingTrackPositionString = "0";

                NowPlayingTrackPositionGauge = 0;
            }

            playerStateUpdate_Sendback();
            
            // bool.ToString yields "True", hence the capitalised comparison. While playing, the
            // timer is armed one second ahead to tick the position locally; any other state stops
            // it, freezing the displayed position.
            if (IsPlaying == "True")
            {
                PlaybackPositionTimer.Reset(1000);
            }
            else
            {
                PlaybackPositionTimer.Stop();
             }
            
        }

        /// <summary>
        /// Pulls now-playing metadata plus the track length that GetPlaybackStatus and the timer
        /// divide by. A metadata change is also where a busy indication raised by a favorite play
        /// request gets cleared.
        /// </summary>
        public void GetPlaybackMetadata()
        {
            NowPlayingContainerName = DeviceInstance.NowPlayingContainerName;

            NowPlayingProviderName = DeviceInstance.NowPlayingProviderName;

            NowPlayingTrackName = DeviceInstance.NowPlayingTrackName;

            NowPlayingArtist = DeviceInstance.NowPlayingArtist;

            NowPlayingAlbum = DeviceInstance.NowPlayingAlbum;

            NowPlayingTrackNumber = DeviceInstance.NowPlayingTrackNumber;

            NowPlayingGenre = DeviceInstance.NowPlayingGenre;

            NowPlayingImageURL = DeviceInstance.NowPlayingImageURL;

            NowPlayingTrackLengthMilliseconds = DeviceInstance.NowPlayingTrackLengthMilliseconds;

            NowPlayingTrackLengthSeconds = Convert.ToUInt16(DeviceInstance.NowPlayingTrackLengthMilliseconds / 1000);

            NowPlayingTrackLengthString = (DeviceInstance.NowPlayingTrackLengthMilliseconds / 1000).ToString();

            NextTrackAvailable = DeviceInstance.NextTrackAvailable.ToString();

            PreviousTrackAvailable = DeviceInstance.PreviousTrackAvailable.ToString();

            ShowTrackProgress = DeviceInstance.ShowTrackProgress.ToString();

            playerNowPlayingInfoUpdate_Sendback();

            // Lowercase "true" matches what JoinUI_BusyEvent stores. Raising the clear only when
            // busy avoids an extra log line and PlayerBusyUpdate on every metadata change.
            if (BusyStatus == "true")
            {
                TriggerClearBusyEvent("");
            }

        }

        /// <summary>
        /// Runs on each group volume change and on every group switch; IsMuted and VolumeIsFixed
        /// become "True"/"False" strings.
        /// </summary>
        public void GetVolumeInfo()
        {
            VolumeLevel = Convert.ToUInt16(DeviceInstance.VolumeLevel);

            IsMuted = DeviceInstance.IsMuted.ToString();

            VolumeIsFixed = DeviceInstance.VolumeIsFixed.ToString();

            playerVolumeUpdate_Sendback();
        }

        /// <summary>
        /// Publishes the driver's error text. DeviceInstance_PlaybackErrorEvent then arms the timer
        /// that blanks it three seconds later.
        /// </summary>
        public void GetPlaybackError()
        {
            PlaybackError = DeviceInstance.PlaybackError;

            playerPlaybackError_Sendback();
        }

        /// <summary>
        /// Attaches the five device handlers to the current DeviceInstance. Calling it twice
        /// without UnsubscribeToEvents in between attaches duplicates, and each event would then
        /// run its handler twice. The three selectors unsubscribe before assigning DeviceInstance.
        /// </summary>
        public void SubscribeToEvents()
        {
            if (DeviceInstance != null)
            {
                DeviceInstance.PlaybackStatusChangeEvent += (new PlaybackStatusChangeEventHandler(DeviceInstance_PlaybackStatusChangeEvent));

                DeviceInstance.PlaybackMetaDataChangeEvent += (new PlaybackMetaDataChangeEventHandler(DeviceInstance_PlaybackMetaDataChangeEvent));

                DeviceInstance.PlaybackErrorEvent += (new PlaybackErrorEventHandler(DeviceInstance_PlaybackErrorEvent));

                DeviceInstance.GroupVolumeChangeEvent += (new GroupVolumeChangeEventHandler(DeviceInstance_GroupVolumeChangeEvent));
                
                DeviceInstance.GlobalErrorEvent += (new GlobalErrorEventHandler(DeviceInstance_GlobalErrorEvent));
            }
        }

        /// <summary>
        /// Removal works with freshly created delegates because delegate equality compares target
        /// and method. It must run while DeviceInstance still points at the old driver; once
        /// reassigned, the old driver's handlers can no longer be removed from here.
        /// </summary>
        public void UnsubscribeToEvents()
        {
            if (DeviceInstance != null)
            {
                DeviceInstance.PlaybackStatusChangeEvent -= (new PlaybackStatusChangeEventHandler(DeviceInstance_PlaybackStatusChangeEvent));

                DeviceInstance.PlaybackMetaDataChangeEvent -= (new PlaybackMetaDataChangeEventHandler(DeviceInstance_PlaybackMetaDataChangeEvent));

                DeviceInstance.PlaybackErrorEvent -= (new PlaybackErrorEventHandler(DeviceInstance_PlaybackErrorEvent));

                DeviceInstance.GroupVolumeChangeEvent -= (new GroupVolumeChangeEventHandler(DeviceInstance_GroupVolumeChangeEvent));

                DeviceInstance.GlobalErrorEvent -= (new GlobalErrorEventHandler(DeviceInstance_GlobalErrorEvent));
            }
        }

        //BUSY EVENT//

        #region BusyEvent

        event BusyEventHandler _busyEvent;

        /// <summary>
        /// Custom accessors so handler registration happens under _busyEventLock.
        /// </summary>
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
        /// Copies the delegate to a local first, so a concurrent remove cannot null it between the
        /// check and the call. Handlers receive a null sender and result as status.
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

        #endregion BusyEvent

        //CLEAR BUSY EVENT//

        #region ClearBusyEvent

        event ClearBusyEventHandler _clearBusyEvent;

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
        /// Same copy-then-invoke pattern as TriggerBusyEvent; GetPlaybackMetadata raises it with an
        /// empty status.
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

        #endregion ClearBusyEvent

        /// <summary>
        /// Runs when the system driver becomes available after construction and repeats the
        /// constructor's wiring. A null argument or null status leaves the object without a system
        /// driver and without these subscriptions.
        /// </summary>
        private void SystemDriverInstance_InitializationCompleteEvent(object sender, SystemDriverInitializationCompleteEventArgs e)
        {
            if ((e != null) && (e.status != null))
            {
                SystemDriverInstance = e.status;

                SystemDriver.DiscoveryStartedEvent += new DiscoveryStartedEventHandler(SystemDriverInstance_DiscoveryStartedEvent);

                SystemDriver.DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriverInstance_DiscoveryCompleteEvent);

                SystemDriver.GettingFavoritesEvent += new GettingFavoritesEventHandler(SystemDriver_GettingFavoritesEvent);

                SystemDriver.FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);

                SystemDriver.GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);

                SystemDriver.GroupTopologyCompleteEvent += new GroupTopologyCompleteEventHandler(SystemDriver_GroupTopologyCompleteEvent);

                SystemDriver.SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);

                BusyEvent += new BusyEventHandler(JoinUI_BusyEvent);

                ClearBusyEvent += new ClearBusyEventHandler(JoinUI_ClearBusyEvent);
            }
        }

        /// <summary>
        /// Discovery start resets BusyStatus and marks discovery in progress. SystemDriverComplete
        /// drops to "false" until the SystemDriver complete handler sets it again.
        /// </summary>
        private void SystemDriverInstance_DiscoveryStartedEvent(object sender, DiscoveryStartedEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Discovery Started Event.");

            BusyStatus = "false";

            DiscoveringGroups = "true";

            SystemDriverComplete = "false";

            playerBusyUpdate_Sendback();
        }

        /// <summary>
        /// Only DiscoveringGroups is cleared here; SystemDriverComplete stays "false" until the
        /// complete event.
        /// </summary>
        private void SystemDriverInstance_DiscoveryCompleteEvent(object sender, DiscoveryCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Discovery Complete Event.");

            BusyStatus = "false";

            DiscoveringGroups = "false";

            playerBusyUpdate_Sendback();
        }

        /// <summary>
        /// Handled the same way as a discovery start, so the UI shows one discovering state for
        /// both.
        /// </summary>
        private void SystemDriver_GroupTopologyStartedEvent(object sender, GroupTopologyStartedEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Group Topolgy Started Event.");

            BusyStatus = "false";

            DiscoveringGroups = "true";

            SystemDriverComplete = "false";

            playerBusyUpdate_Sendback();
        }

        private void SystemDriver_GroupTopologyCompleteEvent(object sender, GroupTopologyCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Group Topology Complete Event.");

            BusyStatus = "false";

            DiscoveringGroups = "false";

            playerBusyUpdate_Sendback();
        }


        /// <summary>
        /// Favorites loading has its own flag, independent of DiscoveringGroups.
        /// </summary>
        private void SystemDriver_GettingFavoritesEvent(object sender, GettingFavoritesEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Getting Favorites Event.");

            BusyStatus = "false";

            GettingFavorites = "true";

            playerBusyUpdate_Sendback();
        }

        /// <summary>
        /// The favorites arrays are rebuilt, raising FavoritesListUpdate, before PlayerBusyUpdate
        /// reports GettingFavorites as "false".
        /// </summary>
        private void SystemDriver_FavoritesCompleteEvent(object sender, FavoritesCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Favorites Complete Event.");

            BusyStatus = "false";

            GettingFavorites = "false";

            FavoritesListRefresh();

            playerBusyUpdate_Sendback();
        }

        /// <summary>
        /// After the system driver finishes, the group list is rebuilt and a group is selected.
        /// With no current GroupName, the first static group is used. A name containing '+' is cut
        /// before the first '+' and trimmed, so "Kitchen + Den" selects "Kitchen". Any other name
        /// is re-selected as is. Without any static group name, DeviceInstance is set to null.
        /// </summary>
        private void SystemDriver_SystemDriverCompleteEvent(object sender, SystemDriverCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - SystemDriver Complete Event.");

            SystemDriverComplete = "true";
            
            GroupsListRefresh();

            playerBusyUpdate_Sendback();

            Logger.PrintLine("++++++++++++++ UI System Drive Complete Event. Groupname = " + GroupName);

            if (GroupName.Length == 0)
            {
                string groupname_temp = SystemManager.GetFirstStaticGroupName();

                if (groupname_temp != null)
                {
                    Logger.PrintLine("++++++++++++++ UI System Drive Complete Event. Set first group as active. Groupname = " + GroupName);

                    SetGroupByName(groupname_temp);
                }
                else
                {
                    Logger.PrintLine("++++++++++++++ UI System Drive Complete Event. No group name or groups available = " + GroupName);

                    DeviceInstance = null;
                }
                
            }
            else
            {
                string first_group_name = "";

                if (GroupName.Contains('+'))
                {
                    int startchar = GroupName.IndexOf('+');

                    first_group_name = GroupName.Substring(0, startchar);

                    first_group_name = first_group_name.Trim();

                    Logger.PrintLine("++++++++++++++ UI System Drive Complete Event. Set first group of the shared group. Groupname = " + GroupName);

                    SetGroupByName(first_group_name);
                }
                else
                {
                    Logger.PrintLine("++++++++++++++ UI System Drive Complete Event. Set current group as active. Groupname = " + GroupName);

                    SetGroupByName(GroupName);
                }
            }
            
        }

        /// <summary>
        /// Each device event maps to one reader: status to GetPlaybackStatus, metadata to
        /// GetPlaybackMetadata, volume to GetVolumeInfo.
        /// </summary>
        private void DeviceInstance_PlaybackStatusChangeEvent(object sender, PlaybackStatusChangeEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI PlaybackStatusChangeEvent");

            GetPlaybackStatus();
        }

        private void DeviceInstance_PlaybackMetaDataChangeEvent(object sender, PlaybackMetaDataChangeEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI PlaybackMetaDataChangeEvent");

            GetPlaybackMetadata();
        }

        private void DeviceInstance_GroupVolumeChangeEvent(object sender, GroupVolumeChangeEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI GroupVolumeChangeEvent");

            GetVolumeInfo();
        }

        /// <summary>
        /// Shows the error now and arms the clear timer. A second error within three seconds
        /// restarts the countdown, because Reset replaces the pending due time.
        /// </summary>
        private void DeviceInstance_PlaybackErrorEvent(object sender, PlaybackErrorEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI PlaybackErrorEvent");

            GetPlaybackError();

            PlaybackErrorTimer.Reset(3000);
        }

        /// <summary>
        /// Only logged; no UI field changes.
        /// </summary>
        private void DeviceInstance_GlobalErrorEvent(object sender, GlobalErrorEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI GlobalErrorEvent");
        }

        /// <summary>
        /// Advances the displayed position by one second per tick without asking the device, then
        /// re-arms while a length is known. With length 0, the gauge is zeroed and the timer is
        /// left stopped. There is no Math.Min here: for a 200 s track the step is 327, so at 201 s
        /// the product 65727 makes Convert.ToUInt16 throw; the catch only logs, and the timer is
        /// not re-armed.
        /// </summary>
        public void PlaybackPositionTimerCallback(Object notused)
        {
            try
            {
                NowPlayingTrackPositionSeconds = Convert.ToUInt16(NowPlayingTrackPositionSeconds + 1);

                if (NowPlayingTrackLengthSeconds > 0)
                {
                    NowPlayingTrackPositionGauge = Convert.ToUInt16(65535 / NowPlayingTrackLengthSeconds * NowPlayingTrackPositionSeconds);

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
                Logger.PrintLine(GroupName + " - JoinUI - Could Not Update Playback Position.");
            }
        }

        /// <summary>
        /// Blanks the error and republishes it; fires once, three seconds after the latest error.
        /// </summary>
        public void PlaybackErrorTimerCallback(Object notused)
        {
            PlaybackError = "";

            playerPlaybackError_Sendback();
        }

        //BUSY EVENT HANDLER//

        private void JoinUI_BusyEvent(object sender, BusyEventArgs e)
        {
            // Busy is set through TriggerBusyEvent by the favorite play methods and cleared by the
            // next metadata change through TriggerClearBusyEvent. Discovery, topology and
            // favorites events also force it to "false".
            Logger.PrintLine(GroupName + " - JoinUI - Busy Event.");

            BusyStatus = "true";

            playerBusyUpdate_Sendback();
        }

        private void JoinUI_ClearBusyEvent(object sender, ClearBusyEventArgs e)
        {
            Logger.PrintLine(GroupName + " - JoinUI - Clear Busy Event.");

            BusyStatus = "false";

            playerBusyUpdate_Sendback();
        }

        //HANDLERS//

        private void playerConnectionUpdate_Sendback()
        {
            // Every *_Sendback helper follows this pattern: the UI delegate is invoked only when
            // assigned, so an unwired callback is skipped without error.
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

        /// <summary>
        /// Rewrites ListOfGroupNames from index 0 in SystemManager.GroupList order and sets
        /// NumberOfGroups. Without groups, nothing changes and no update is sent, so the UI keeps
        /// the previous list.
        /// </summary>
        private void GroupsListRefresh()
        {
            Logger.PrintLine(GroupName + " - JoinUI - GroupsListRefresh().");

            if (SystemManager.ContainsWelratraGroups())
            {
                int listcounter = 0;

                foreach (WelratraGroup group in SystemManager.GroupList)
                {
                    ListOfGroupNames[listcounter] = group.GroupName;

                    listcounter++;
                }

                NumberOfGroups = Convert.ToUInt16(listcounter);

                groupsListUpdate_Sendback();
            }
            else
            {
                Logger.PrintLine(GroupName + " - JoinUI - No Groups.");
            }
        }

        /// <summary>
        /// Fills the three parallel favorites arrays in FavoritesList order, so favorite n in the
        /// UI is FavoritesList[n - 1], which PlayFavorite relies on. A null list leaves the arrays
        /// and count unchanged.
        /// </summary>
        private void FavoritesListRefresh()
        {
            Logger.PrintLine(GroupName + " - JoinUI - FavoritesListRefresh().");

            if (SystemManager.FavoritesList != null)
            {
                int listcounter = 0;

                foreach (WelratraItem item in SystemManager.FavoritesList)
                {
                    ListOfFavorites[listcounter] = item.DIDL.Title;

                    ListOfFavoritesDescriptions[listcounter] = item.DIDL.Description;

                    ListOfFavoritesImageURLs[listcounter] = item.DIDL.AlbumArtURI;

                    listcounter++;
                }

                NumberOfFavorites = Convert.ToUInt16(listcounter);

                favoritesListUpdate_Sendback();
            }
            else
            {
                Logger.PrintLine(GroupName + " - JoinUI - No Favorites.");
            }
        }

        /// <summary>
        /// Selects a group by its 1-based position in ListOfGroupNames: 1 reads index 0. The old
        /// driver's queued commands are dropped before the lookup; if the lookup fails, nothing
        /// else changes, not even SelectedGroup. DeviceInstance.GetPlaybackStatus is called only
        /// after SubscribeToEvents.
        /// </summary>
        public void SetPlayer(int grouptoselect)
        {
            if(DeviceInstance != null) DeviceInstance.ClearCommandQueue();

            DeviceControl deviceControlTemp = SystemManager.GetDynamicGroupDeviceControl(ListOfGroupNames[grouptoselect - 1]);

            if (deviceControlTemp != null)
            {
                SelectedGroup = grouptoselect;

                UnsubscribeToEvents();

                DeviceInstance = deviceControlTemp.deviceDriverInstance;

                GetGroupInfo();

                GetPlaybackMetadata();

                GetVolumeInfo();

                SubscribeToEvents();

                DeviceInstance.GetPlaybackStatus();
            }
        }

        /// <summary>
        /// Unsubscribes and drops queued commands before the lookup. If the name has no dynamic
        /// group device, falls back to the first dynamic group; with none, DeviceInstance becomes
        /// null. Unlike SetPlayer, it does not update SelectedGroup.
        /// </summary>
        public void SetGroupByName(string paramGroupName)
        {
            UnsubscribeToEvents();

            if (DeviceInstance != null) DeviceInstance.ClearCommandQueue();
            
            bool SetSuccess = false;
            
            DeviceControl deviceControlTemp = SystemManager.GetDynamicGroupDeviceControl(paramGroupName);

            if(deviceControlTemp != null)
            {
                DeviceInstance = deviceControlTemp.deviceDriverInstance;

                SetSuccess = true;
            }

            if(!SetSuccess && SystemManager.ContainsDynamicGroups())
            {
                DeviceInstance = SystemManager.GetFirstDynamicGroupDeviceControl().deviceDriverInstance;

                SetSuccess = true;
            }

            if (SetSuccess)
            {
                GetGroupInfo();

                GetPlaybackMetadata();

                GetVolumeInfo();

                SubscribeToEvents();

                DeviceInstance.GetPlaybackStatus();
            }
                
            else DeviceInstance = null;
        }

        /// <summary>
        /// Maps a player name, compared case-insensitively, to its coordinator and selects that
        /// coordinator's static group. The loop does not stop at a match, so if several players
        /// share the name the last one wins. No matching player leaves the selection unchanged
        /// without logging; a coordinator without a static group device, or a null PlayerList, is
        /// logged as not found.
        /// </summary>
        public void SetPlayerByName(string playertoselect)
        {
            try
            {
                _updateDeviceInstanceLock.Enter();
            
            string groupname = null;

            if (SystemManager.PlayerList != null)
            {
                foreach(WelratraPlayer player in SystemManager.PlayerList)
                {
                    if(playertoselect.Equals(player.PlayerName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        groupname = player.CoordinatorName;
                    }
                }

                if (groupname != null)
                {
                    DeviceControl deviceControl = SystemManager.GetStaticGroupDeviceControl(groupname);

                    if (deviceControl != null)
                    {
                        GroupName = deviceControl.deviceDriverInstance.GroupName;

                        // IndexOf gives -1 when the name is absent, so SelectedGroup becomes 0;
                        // otherwise the +1 yields the 1-based position SetPlayer uses.
                        SelectedGroup = Array.IndexOf(ListOfGroupNames, GroupName) + 1;

                        // Queued commands are kept when the same driver is selected again.
                        if (DeviceInstance != null && DeviceInstance != deviceControl.deviceDriverInstance) DeviceInstance.ClearCommandQueue();

                        UnsubscribeToEvents();

                        DeviceInstance = deviceControl.deviceDriverInstance;

                        GetGroupInfo();

                        GetPlaybackMetadata();

                        GetVolumeInfo();

                        // Here the local GetPlaybackStatus runs, after GetPlaybackMetadata so the
                        // track length is current, and the handlers are attached afterwards.
                        GetPlaybackStatus();

                        SubscribeToEvents();
                    }
                    else
                    {
                        Logger.PrintLine("Device UI - " + groupname + " Not Found.");

                        ErrorLog.Error("Welratra System: Device UI - " + groupname + " Not Found.");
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
        /// favoriteselected is 1-based: 1 plays FavoritesList[0]. Busy is raised before the play
        /// request and cleared when the next metadata change arrives.
        /// </summary>
        public void PlayFavorite(int favoriteselected)
        {
            if (DeviceInstance == null) return;

            SelectedFavorite = favoriteselected;

            FavoriteInstance = SystemManager.FavoritesList[favoriteselected - 1];

            GetFavoriteInfo();

            TriggerBusyEvent("Playing Favorite");

            DeviceInstance.PlayFavorite(FavoriteInstance);
        }

        /// <summary>
        /// Matches each title with string.Contains, which is ordinal and case-sensitive. The loop
        /// keeps scanning, so when "Jazz" occurs in several titles, the last one in FavoritesList
        /// is played. A null FavoritesList returns silently; no match is logged.
        /// </summary>
        public void PlayFavoriteByName(string favoritetoselect)
        {
            if (DeviceInstance == null) return;

            if (SystemManager.FavoritesList != null)
            {
                FavoriteInstance = null;

                foreach (WelratraItem item in SystemManager.FavoritesList)
                {
                    if (item.DIDL.Title.Contains(favoritetoselect))
                    {
                        FavoriteInstance = item;
                    }
                }

                if (FavoriteInstance != null)
                {
                    GetFavoriteInfo();

                    TriggerBusyEvent("Playing Favorite");

                    DeviceInstance.PlayFavorite(FavoriteInstance);
                }
                else
                {
                    Logger.PrintLine("Join UI - " + favoritetoselect + " Not Found.");

                    ErrorLog.Error("Welratra System: Join UI - " + favoritetoselect + " Not Found.");
                }
            }
        }

        /// <summary>
        /// Play is sent only when paused or idle, and Pause only when playing, so repeated presses
        /// do not resend the command.
        /// </summary>
        public void Play()
        {
            if (DeviceInstance != null)
            {
                if (DeviceInstance.IsPaused || DeviceInstance.IsIdle)
                {
                    DeviceInstance.Play();
                }
            }
        }

        public void Pause()
        {
            if (DeviceInstance != null)
            {
                if (DeviceInstance.IsPlaying)
                {
                    DeviceInstance.Pause();
                }
            }
        }

        /// <summary>
        /// Skipping is refused when no track name is set or the image URL contains "iheart".
        /// Instead of sending a command, the refusal sets the driver's PlaybackError and calls its
        /// TriggerPlaybackErrorEvent.
        /// </summary>
        public void NextTrack()
        {
            if (DeviceInstance != null)
            {
                if (DeviceInstance.NowPlayingTrackName == "" || DeviceInstance.NowPlayingImageURL.Contains("iheart"))
                {
                    DeviceInstance.PlaybackError = "Command Not Allowed";

                    DeviceInstance.TriggerPlaybackErrorEvent("Command Not Allowed");
                }
                else
                {
                    DeviceInstance.NextTrack();
                }


            }
        }

        /// <summary>
        /// Wider refusal list than NextTrack: an empty track name, a provider name containing
        /// "Pandora" or "iHeartRadio", an image URL containing "pandora" or "iheart", or an image
        /// URL containing "aprime" without "station". All comparisons are case-sensitive.
        /// </summary>
        public void PreviousTrack()
        {
            if (DeviceInstance != null)
            {
                if (DeviceInstance.NowPlayingTrackName == ""
                || DeviceInstance.NowPlayingProviderName.Contains("Pandora")
                || DeviceInstance.NowPlayingImageURL.Contains("pandora")
                || DeviceInstance.NowPlayingImageURL.Contains("iheart")
                || DeviceInstance.NowPlayingProviderName.Contains("iHeartRadio")
                || (DeviceInstance.NowPlayingImageURL.Contains("aprime") && !DeviceInstance.NowPlayingImageURL.Contains("station")))
                {
                    DeviceInstance.PlaybackError = "Command Not Allowed";

                    DeviceInstance.TriggerPlaybackErrorEvent("Command Not Allowed");
                }
                else
                {
                    DeviceInstance.PreviousTrack();
                }
            }
        }

        /// <summary>
        /// Volume commands are dropped when the group's volume is fixed.
        /// </summary>
        public void VolumeUp()
        {
            if (DeviceInstance != null && !DeviceInstance.VolumeIsFixed)
            {
                DeviceInstance.VolumeUp();
            }
        }

        public void VolumeDown()
        {
            if (DeviceInstance != null && !DeviceInstance.VolumeIsFixed)
            {
                DeviceInstance.VolumeDown();
            }
        }

        public void SetVolumeLevel(ushort volumelevel)
        {
            if (DeviceInstance != null && !DeviceInstance.VolumeIsFixed)
            {
                DeviceInstance.SetVolume(volumelevel);
            }
        }

        /// <summary>
        /// Mute and Unmute go through regardless of VolumeIsFixed.
        /// </summary>
        public void Mute()
        {
            if (DeviceInstance != null)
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

        #endregion
    }
}
