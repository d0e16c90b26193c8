/*
 * Drives one playback group over two channels: a websocket JSON API for commands, subscriptions
 * and status events, and UPnP SOAP over HTTP for starting favorites and reading track details.
 * Outgoing JSON goes through PrepareSend to the DataManager, and replies come back through
 * ResponseHandler into ProcessResponse, which updates the public state fields and raises the
 * matching lock-guarded events. Every SOAP reply lands in HttpResponseCallback, which starts the
 * next request, so favorites and metadata refreshes run as chains of asynchronous calls. A local
 * HTTP server receives UPnP NOTIFY callbacks, renewed hourly, while timers drive reconnects, the
 * first connection and debounced volume events.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;                          			// For Basic SIMPL# Classes
using Crestron.SimplSharp.CrestronSockets;                  // For TCP client and server
using System.Collections.Generic;
using System.Text; 											// For Basic SIMPL# Classes
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.CrestronXmlLinq;
using System.Text.RegularExpressions;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron.SimplSharp.Net;
using CallaTo;



namespace CallaTo
{
    /// <summary>
    /// One instance serves one group coordinator, and every command, URL and callback path is built
    /// from GroupCoordinatorName, WebsocketUrl, HouseholdId and GroupId, so those must be set
    /// before connecting or sending. The instance keeps a snapshot of the group's volume, playback
    /// and now-playing state in public fields that the handlers overwrite as messages arrive. Its
    /// events carry only a flag or an error string, so listeners read the fields themselves after
    /// being signalled.
    /// </summary>
    public class DeviceDriver
    {
        Int32 _retryCount = 0;
        Int32 sequenceID = 0;

        /// <summary>
        /// Replaced by a new client on every subscribe or unsubscribe, so only the most recent
        /// connection is referenced; its replies go to TCPCallback.
        /// </summary>
        TCPClient _tcpClient;
        /// <summary>
        /// Not assigned anywhere in this class; an unsubscribe needs its SID passed in explicitly.
        /// </summary>
        String LastChangeEventSid = "";

        //Events

        public event OfflineStateChangedEventHandler OfflineStateChangedEvent
        {
            // Each public event uses custom add and remove accessors that guard its private
            // backing delegate with a dedicated CCriticalSection, so handlers attached or detached
            // from different threads do not lose each other's updates. The Trigger methods read
            // the backing delegate once into a local instead of taking the lock.
            add
            {
                try
                {
                    _offlineStateEventLock.Enter();
                    _offlineStateChangedEvent += value;
                }
                finally
                {
                    _offlineStateEventLock.Leave();
                }
            }
            // Removing a handler that was never added leaves the delegate unchanged, because
            // delegate subtraction ignores entries it cannot find.
            remove
            {
                try
                {
                    _offlineStateEventLock.Enter();
                    _offlineStateChangedEvent -= value;
                }
                finally
                {
                    _offlineStateEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Besides outside listeners, the constructor attaches
        /// DeviceDriver_ConnectionCompletedEvent here, which rearms the reconnect timer when the
        /// reported status is false.
        /// </summary>
        public event ConnectionCompletedEventHandler ConnectionCompletedEvent
        {
            add
            {
                try
                {
                    _connectionCompletedEventLock.Enter();
                    _connectionCompletedEvent += value;
                }
                finally
                {
                    _connectionCompletedEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _connectionCompletedEventLock.Enter();
                    _connectionCompletedEvent -= value;
                }
                finally
                {
                    _connectionCompletedEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised after a coordinator-change message has cleared the pending command queue, so
        /// handlers start from an empty queue.
        /// </summary>
        public event GroupCoordinatorChangeEventHandler GroupCoordinatorChangeEvent
        {
            add
            {
                try
                {
                    _groupCoordinatorChangeEventLock.Enter();
                    _groupCoordinatorChangeEvent += value;
                }
                finally
                {
                    _groupCoordinatorChangeEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _groupCoordinatorChangeEventLock.Enter();
                    _groupCoordinatorChangeEvent -= value;
                }
                finally
                {
                    _groupCoordinatorChangeEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised from three places: immediately when mute or fixed state changes, 500 ms after the
        /// last volume-only update through the debounce timer, and immediately on a local VolumeUp
        /// or VolumeDown step.
        /// </summary>
        public event GroupVolumeChangeEventHandler GroupVolumeChangeEvent
        {
            add
            {
                try
                {
                    _groupVolumeChangeEventLock.Enter();
                    _groupVolumeChangeEvent += value;
                }
                finally
                {
                    _groupVolumeChangeEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _groupVolumeChangeEventLock.Enter();
                    _groupVolumeChangeEvent -= value;
                }
                finally
                {
                    _groupVolumeChangeEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised by the UPnP parsers when artwork changes or after a GetPositionInfo reply is
        /// parsed. The websocket metadata handler does not raise it directly; it starts the SOAP
        /// chain that ends in one of those parsers.
        /// </summary>
        public event PlaybackMetaDataChangeEventHandler PlaybackMetaDataChangeEvent
        {
            add
            {
                try
                {
                    _playbackMetaDataChangeEventLock.Enter();
                    _playbackMetaDataChangeEvent += value;
                }
                finally
                {
                    _playbackMetaDataChangeEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _playbackMetaDataChangeEventLock.Enter();
                    _playbackMetaDataChangeEvent -= value;
                }
                finally
                {
                    _playbackMetaDataChangeEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// The string is passed through as given: HandlePlaybackErrorMessage supplies the raw error
        /// code, while HandleGlobalErrorMessage supplies display text such as Command Failed.
        /// </summary>
        public event PlaybackErrorEventHandler PlaybackErrorEvent
        {
            add
            {
                try
                {
                    _playbackErrorEventLock.Enter();
                    _playbackErrorEvent += value;
                }
                finally
                {
                    _playbackErrorEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _playbackErrorEventLock.Enter();
                    _playbackErrorEvent -= value;
                }
                finally
                {
                    _playbackErrorEventLock.Leave();
                }
            }
        }


        /// <summary>
        /// Raised once after each playbackStatus message and once per mode entry in a
        /// playModesStatus message.
        /// </summary>
        public event PlaybackStatusChangeEventHandler PlaybackStatusChangeEvent
        {
            add
            {
                try
                {
                    _playbackStatusChangeEventLock.Enter();
                    _playbackStatusChangeEvent += value;
                }
                finally
                {
                    _playbackStatusChangeEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _playbackStatusChangeEventLock.Enter();
                    _playbackStatusChangeEvent -= value;
                }
                finally
                {
                    _playbackStatusChangeEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Raised for every globalError message with the raw errorCode, after any matching
        /// PlaybackErrorEvent.
        /// </summary>
        public event GlobalErrorEventHandler GlobalErrorEvent
        {
            add
            {
                try
                {
                    _globalErrorEventLock.Enter();
                    _globalErrorEvent += value;
                }
                finally
                {
                    _globalErrorEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _globalErrorEventLock.Enter();
                    _globalErrorEvent -= value;
                }
                finally
                {
                    _globalErrorEventLock.Leave();
                }
            }
        }  

        //Locks
        CCriticalSection _connectionCompletedEventLock = new CCriticalSection();
        /// <summary>
        /// One lock per event, so attaching a handler to one event never waits on a handler being
        /// attached to another.
        /// </summary>
        CCriticalSection _groupCoordinatorChangeEventLock = new CCriticalSection();
        CCriticalSection _groupVolumeChangeEventLock = new CCriticalSection();
        CCriticalSection _playbackMetaDataChangeEventLock = new CCriticalSection();
        CCriticalSection _playbackErrorEventLock = new CCriticalSection();
        CCriticalSection _playbackStatusChangeEventLock = new CCriticalSection();
        CCriticalSection _globalErrorEventLock = new CCriticalSection();
        CCriticalSection _offlineStateEventLock = new CCriticalSection();

        //Props
        private WebSocketConnection _connection;
        /// <summary>
        /// Setting Connection moves the failure subscription. The old connection's handler is
        /// detached first, so its failures no longer start this driver's reconnect timer, and then
        /// the handler is attached to the new connection. Assigning the same instance again
        /// detaches and reattaches it, which still leaves exactly one subscription.
        /// </summary>
        public WebSocketConnection Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                if (_connection != null)
                    _connection.WebsockectConnectionFailedEvent -= new EventHandler(ConnectFailedEventHandler);

                _connection = value;

                if (_connection != null)
                    _connection.WebsockectConnectionFailedEvent += new EventHandler(ConnectFailedEventHandler);
            }
        }
        /// <summary>
        /// Shared with Connection in GetConnectionHandler. While it is null, PrepareSend and
        /// ClearCommandQueue do nothing, so any command issued before a DeviceControl has been
        /// found is dropped without an error.
        /// </summary>
        public DeviceDataManager DataManager;


        public bool IsGroupCoordinator;
        /// <summary>
        /// Set true by ConnectFailedEventHandler and false after each successful Connect; each
        /// change is mirrored by OfflineStateChangedEvent.
        /// </summary>
        public bool OfflineState = false;

        //GroupVolume
        public int VolumeLevel;

        //PlaybackStates
        public bool IsPlaying;
        /// <summary>
        /// IsPlaying, IsPaused, IsBuffering and IsIdle are written together by
        /// HandlePlaybackStatusMessage, so exactly one is true after any of the four known states.
        /// An unrecognised state leaves all four as they were.
        /// </summary>
        public bool IsPaused;
        public bool IsBuffering;
        public bool IsIdle;
        /// <summary>
        /// Capability flags copied from availablePlaybackActions in each playbackStatus message;
        /// all of them reset to false when a message lacks that object.
        /// </summary>
        public bool NextTrackAvailable;
        public bool PreviousTrackAvailable;
        /// <summary>
        /// Derived locally in HandleMetadataMessage rather than read from the device: it is false
        /// when there is no track name or when the artwork URL contains one particular provider
        /// marker.
        /// </summary>
        public bool ShowTrackProgress;
        public bool SeekingAvailable;

        //PlaybackModes
        public bool RepeatSupported;
        /// <summary>
        /// The mode flags are written by two handlers. HandlePlaybackStatusMessage sets the enabled
        /// flags from playModes and the supported flags from availablePlaybackActions, while
        /// HandlePlaybackModesMessage sets both per mode, so the latest message of either kind
        /// wins.
        /// </summary>
        public bool RepeatEnabled;
        public bool RepeatOneSupported;
        public bool RepeatOneEnabled;
        public bool ShuffleSupported;
        public bool ShuffleEnabled;
        public bool CrossfadeSupported;
        public bool CrossfadeEnabled;

        /// <summary>
        /// Sent as the deviceId credential in GetNowPlayingMetadata; nothing in this class changes
        /// it.
        /// </summary>
        public string PlayerId = "00-00-00-00-00-00:0";
        public IList<WelratraPlayer> Players = new List<WelratraPlayer>();
        public string GroupId;
        public string GroupName;
        public string GroupCoordinatorName;
        /// <summary>
        /// Builds the queue URI in SetAVTransportURItoPlayerQueue, so it must be set before a
        /// playlist or album favorite is played.
        /// </summary>
        public string GroupCoordinatorUUID;
        public string HouseholdId;
        public string WebsocketUrl;
        /// <summary>
        /// Holds the raw state string from the last playbackStatus message, including states that
        /// none of the four flags recognise.
        /// </summary>
        public string PlaybackState = "";
        /// <summary>
        /// Display text for the last recognised error; codes that no handler recognises leave it
        /// unchanged.
        /// </summary>
        public string PlaybackError = "";
        public string NowPlayingContainerName = "";
        public string NowPlayingProviderName = "";
        public string NowPlayingTrackName = "";
        public string NowPlayingArtist = "";
        public string NowPlayingAlbum = "";
        public string NowPlayingTrackNumber = "";
        public string NowPlayingGenre = "";
        /// <summary>
        /// Starts empty. The metadata handlers fall back to Default_Cover_Art.jpg on the
        /// controller's own address when no artwork is available.
        /// </summary>
        public string NowPlayingImageURL = "";
        /// <summary>
        /// Length in milliseconds, taken from durationMillis in websocket metadata or from
        /// TrackDuration in a GetPositionInfo reply.
        /// </summary>
        public int NowPlayingTrackLengthMilliseconds;
        /// <summary>
        /// Position snapshot from the last playbackStatus message; nothing in this class advances
        /// it between messages.
        /// </summary>
        public int NowPlayingTrackPositionMilliseconds;
        public eTrackType NowPlayingType;
        public string NextItemTrackName = "";
        public string NextItemArtist = "";
        public string NextItemAlbum = "";
        public string NextItemImageURL = "";

        /// <summary>
        /// Prefix for relative albumArtURI values in UPnP LastChange events; this class never
        /// assigns it.
        /// </summary>
        internal string BaseUrl;

        /// <summary>
        /// Updated only from groupVolume messages, never by Mute or Unmute themselves.
        /// </summary>
        public bool IsMuted;
        /// <summary>
        /// Together with IsMuted, a change in this flag raises the volume event immediately instead
        /// of going through the 500 ms debounce.
        /// </summary>
        public bool VolumeIsFixed;

        //Timers
        CTimer _subscribeToAVTransportLastChangeTimer;
        /// <summary>
        /// Listens on the port from SystemManager.GetServerPort for UPnP NOTIFY callbacks; the same
        /// port is written into the CALLBACK header of each subscription.
        /// </summary>
        HttpServer _httpServer;
        Int32 _serverPort;
        [ThreadStatic] static HttpClient _httpClient; // each thread builds its own request: events and HTTP answers arrive on different threads
        [ThreadStatic] static HttpClientRequest _httpRequest;
        [ThreadStatic] static HttpHeader _httpHeader;
        /// <summary>
        /// Created stopped. Every failure path rearms it for 5 s, and ReconnectTimerCallback rearms
        /// it again when Connect fails, so retries repeat every 5 s until one succeeds.
        /// </summary>
        CTimer _reconnectTimer;
        /// <summary>
        /// Track number read from the AddURIToQueue reply and later sent as the Seek target.
        /// Together with _favoriteIsPlaylistOrAlbum it carries one favorite's state across the
        /// asynchronous SOAP replies, so a second PlayFavorite before the first chain ends
        /// overwrites both.
        /// </summary>
        String _favoriteTarget;
        Boolean _favoriteIsPlaylistOrAlbum;
        /// <summary>
        /// Debounce timer for volume-only updates, reset on every such message.
        /// </summary>
        CTimer _updateVolumeTimer;
        /// <summary>
        /// One-shot timer that runs GetConnectionHandler 3 s after system startup completes without
        /// an open socket.
        /// </summary>
        CTimer _initialConnectionTimer;

        //Command Queue
        Dictionary<string, browseRequest> browseCommandsSent = new Dictionary<string, browseRequest>();


        /// <summary>
        /// Attaches handlers to four static SystemDriver events and to this instance's own
        /// ConnectionCompletedEvent, creates every timer stopped with Timeout.Infinite, and opens
        /// the callback HTTP server immediately, so each instance starts its own server on the port
        /// SystemManager returns. Because static events hold references to their handlers, this
        /// instance stays reachable until SystemDriver_GroupTopologyStartedEvent removes them.
        /// </summary>
        public DeviceDriver()
        {
            ///////////////// EVENTS ////////////////
            SystemDriver.DiscoveryCompleteEvent += new DiscoveryCompleteEventHandler(SystemDriver_DiscoveryCompleteEvent);
            SystemDriver.FavoritesCompleteEvent += new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);
            SystemDriver.GroupTopologyStartedEvent += new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);
            SystemDriver.SystemDriverCompleteEvent += new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);
            ConnectionCompletedEvent += new ConnectionCompletedEventHandler(DeviceDriver_ConnectionCompletedEvent);
            

            /////////////// TIMERS //////////////////
            _reconnectTimer = new CTimer(ReconnectTimerCallback, Timeout.Infinite);
            _updateVolumeTimer = new CTimer(UpdateVolumeTimerCallback, Timeout.Infinite);
            _initialConnectionTimer = new CTimer(InitialConnectionTimerCallback, Timeout.Infinite);
            _subscribeToAVTransportLastChangeTimer = new CTimer(subscribeToAVTransportLastChangeTimerCallback, Timeout.Infinite);

            /////////////// HTTP SERVER //////////////////
            _serverPort = SystemManager.GetServerPort();
            _httpServer = new HttpServer
            {
                ServerName = "Crestron Welratra Device Server",
                Port = _serverPort,
            };
            // Every incoming request goes to HttpRequestEventHandler, which decides by method,
            // body and path whether to parse it.
            _httpServer.OnHttpRequest += new OnHttpRequestHandler(HttpRequestEventHandler);

            _httpServer.CloseConnectionsOnShutdown = true;
            _httpServer.Open();
            _httpServer.Active = true;
        }

        //Methods
        ///////////////////////////////////////////////////////////////////
        public void GetConnectionHandler()
        {
            // Looks up the DeviceControl registered under GroupCoordinatorName and, if one exists,
            // adopts its connection and data manager, links them to each other and to this driver,
            // and connects. When no DeviceControl is found, nothing is scheduled, so this path
            // never retries. Success clears the offline state, reports the socket's state and
            // starts the UPnP event subscription; failure starts the 5 s reconnect loop.
            DeviceControl _deviceControl = SystemManager.GetStaticGroupDeviceControl(GroupCoordinatorName);

            if (_deviceControl != null)
            {
                // Going through the setter attaches ConnectFailedEventHandler to this connection
                // before Connect is called on it.
                this.Connection = _deviceControl.deviceConnectionInstance;
                Connection.AssociatedDeviceDriver = this;
                this.DataManager = _deviceControl.deviceDataManagerInstance;
                Connection.GroupName = this.GroupCoordinatorName;
                DataManager.GroupName = this.GroupCoordinatorName;
                Connection.DataManager = DataManager;
                DataManager.SetConnection(Connection);
                DataManager.DeviceInstance = this;

                if (Connection.Connect(WebsocketUrl) == true)
                {
                    OfflineState = false;
                    TriggerOfflineStateChangedEvent(false);
                    // Reports Connection.WebSocket.Connected rather than a constant true, so a
                    // socket that dropped right after Connect reports false, and
                    // DeviceDriver_ConnectionCompletedEvent then rearms the reconnect timer.
                    TriggerConnectionCompletedEvent(Connection.WebSocket.Connected);
                    SubscribeToAVTransportLastChange();
                }
                else
                {
                    Logger.PrintLine(GroupName + " - Failed to connect, start reconnect timer...");
                    _reconnectTimer.Reset(5000);
                }
            }
        }


        /// <summary>
        /// Reached through the Connection setter's subscription. It marks the driver offline,
        /// notifies listeners and starts the 5 s reconnect loop run by ReconnectTimerCallback.
        /// </summary>
        public void ConnectFailedEventHandler(object sender, EventArgs args)
        {
            Logger.PrintLine(GroupName + " - Connection error detected, start reconnect timer...");
            OfflineState = true;
            TriggerOfflineStateChangedEvent(true);
            _reconnectTimer.Reset(5000);
        }

       
        /// <summary>
        /// Wraps the JSON text with ResponseHandler as the reply callback, so replies to commands
        /// sent here come back through ProcessResponse. When DataManager is null, before
        /// GetConnectionHandler has found a DeviceControl, the command is silently dropped.
        /// </summary>
        public void PrepareSend(string command)
        {
            var request = new MessageRequestStructure(ResponseHandler, command);

            Logger.PrintLine("Send Command");
            if (DataManager != null)
                DataManager.HandleOutgoingMessage(request);
        }

        /// <summary>
        /// Called when the group coordinator changes, so commands still queued for the old group
        /// are not delivered; does nothing before DataManager is set.
        /// </summary>
        internal void ClearCommandQueue()
        {
            if (DataManager != null)
                DataManager.ClearCommandQueue();
        }


        //EVENTS TRIGGERS AND VARS

        ///////////////////////////////////////////////////////////////////////////
        event OfflineStateChangedEventHandler _offlineStateChangedEvent;

        /// <summary>
        /// Each Trigger method copies the backing delegate into a local before the null check, so a
        /// handler removed on another thread between the check and the call cannot leave a null
        /// delegate to invoke. Events are raised with a null sender on the caller's thread.
        /// </summary>
        public void TriggerOfflineStateChangedEvent(bool result)
        {
            OfflineStateChangedEventHandler evnt = _offlineStateChangedEvent;
            if (evnt != null)
            {
                var args = new OfflineStateChangedEventArgs();
                args.status = result;
                evnt(null, args);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        event ConnectionCompletedEventHandler _connectionCompletedEvent;

        /// <summary>
        /// The status passed in is the socket's Connected flag at the moment of the call, not the
        /// return value of Connect.
        /// </summary>
        public void TriggerConnectionCompletedEvent(bool result)
        {
            ConnectionCompletedEventHandler evnt = _connectionCompletedEvent;
            if (evnt != null)
            {
                var args = new ConnectionCompletedEventArgs();
                args.status = result;
                evnt(null, args);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        event GroupCoordinatorChangeEventHandler _groupCoordinatorChangeEvent;

        /// <summary>
        /// The only caller in this class passes true, so listeners learn only that a change
        /// happened.
        /// </summary>
        public void TriggerGroupCoordinatorChangeEvent(bool result)
        {
            GroupCoordinatorChangeEventHandler evnt = _groupCoordinatorChangeEvent;
            if (evnt != null)
            {
                var args = new GroupCoordinatorChangeEventArgs();
                args.status = result;
                evnt(null, args);
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        event GroupVolumeChangeEventHandler _groupVolumeChangeEvent;

        /// <summary>
        /// Called with true from VolumeUp, VolumeDown, the debounce timer and
        /// HandleGroupVolumeMessage.
        /// </summary>
        public void TriggerGroupVolumeChangeEvent(bool result)
        {
            GroupVolumeChangeEventHandler evnt = _groupVolumeChangeEvent;
            if (evnt != null)
            {
                var args = new GroupVolumeChangeEventArgs();
                args.status = result;
                evnt(null, args);
            }
        }

        //////////////////////////////////////////////////////////////////////////////
        event PlaybackMetaDataChangeEventHandler _playbackMetaDataChangeEvent;

        /// <summary>
        /// Called with true from the UPnP parsers when artwork or track details have been
        /// refreshed.
        /// </summary>
        public void TriggerPlaybackMetaDataChangeEvent(bool result)
        {
            PlaybackMetaDataChangeEventHandler evnt = _playbackMetaDataChangeEvent;
            if (evnt != null)
            {
                var args = new PlaybackMetaDataChangeEventArgs();
                args.status = result;
                evnt(null, args);
            }
        }

        /////////////////////////////////////////////////////////////////////////////////
        event PlaybackErrorEventHandler _playbackErrorEvent;

        public void TriggerPlaybackErrorEvent(string error)
        {
            PlaybackErrorEventHandler evnt = _playbackErrorEvent;
            if (evnt != null)
            {
                var args = new PlaybackErrorEventArgs();
                args.error = error;
                evnt(null, args);
            }
        }

        //////////////////////////////////////////////////////////////////////////////////
        event PlaybackStatusChangeEventHandler _playbackStatusChangeEvent;

        /// <summary>
        /// Called with true from both the playback status handler and the playback modes handler.
        /// </summary>
        public void TriggerPlaybackStatusChangeEvent(bool result)
        {
            PlaybackStatusChangeEventHandler evnt = _playbackStatusChangeEvent;
            if (evnt != null)
            {
                var args = new PlaybackStatusChangeEventArgs();
                args.status = result;
                evnt(null, args);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////
        event GlobalErrorEventHandler _globalErrorEvent;

        /// <summary>
        /// Always receives the raw errorCode string from a globalError message.
        /// </summary>
        public void TriggerGlobalErrorEvent(string error)
        {
            GlobalErrorEventHandler evnt = _globalErrorEvent;
            if (evnt != null)
            {
                var args = new GlobalErrorEventArgs();
                args.error = error;
                evnt(null, args);
            }
        }

        /////Events//////////
        private void SystemDriver_GroupTopologyStartedEvent(object sender, GroupTopologyStartedEventArgs e)
        {
            // Once group topology work starts, this instance detaches from all four static
            // SystemDriver events and from its own ConnectionCompletedEvent. After that, a false
            // connection status no longer rearms the reconnect timer, although
            // ConnectFailedEventHandler still does through Connection. Removal works with newly
            // created delegates because delegates compare equal by target and method.
            SystemDriver.DiscoveryCompleteEvent -= new DiscoveryCompleteEventHandler(SystemDriver_DiscoveryCompleteEvent);
            SystemDriver.FavoritesCompleteEvent -= new FavoritesCompleteEventHandler(SystemDriver_FavoritesCompleteEvent);
            SystemDriver.GroupTopologyStartedEvent -= new GroupTopologyStartedEventHandler(SystemDriver_GroupTopologyStartedEvent);
            SystemDriver.SystemDriverCompleteEvent -= new SystemDriverCompleteEventHandler(SystemDriver_SystemDriverCompleteEvent);
            ConnectionCompletedEvent -= new ConnectionCompletedEventHandler(DeviceDriver_ConnectionCompletedEvent);
        }

        /// <summary>
        /// Discovery and favorites completion are only logged by this driver.
        /// </summary>
        private void SystemDriver_DiscoveryCompleteEvent(object sender, DiscoveryCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - Discovery Complete Event.");
        }

        private void SystemDriver_FavoritesCompleteEvent(object sender, FavoritesCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - Favorites Complete Event.");
        }

        /// <summary>
        /// Chooses between connecting and subscribing. With no Connection or a closed socket, it
        /// schedules GetConnectionHandler in 3 s through _initialConnectionTimer. With an open
        /// socket, it subscribes to the groupVolume, playback and playbackMetadata namespaces,
        /// whose events then arrive in ProcessResponse.
        /// </summary>
        private void SystemDriver_SystemDriverCompleteEvent(object sender, SystemDriverCompleteEventArgs e)
        {
            Logger.PrintLine(GroupName + " - System Driver Complete Event.");

           

            // The null test comes first, so the short-circuiting || never reads WebSocket on a
            // null Connection.
            if (Connection == null || Connection.WebSocket.Connected == false)
            {
                _initialConnectionTimer.Reset(3000);
            }
            else
            {
                CrestronConsole.PrintLine(GroupName + " - Subscribe to events");
                SubscribeToGroupVolume();
                SubscribeToPlayback();
                SubscribeToPlaybackMetadata();
            }
        }

        /// <summary>
        /// Runs once per Reset; if GetConnectionHandler finds no DeviceControl, nothing rearms this
        /// timer.
        /// </summary>
        private void InitialConnectionTimerCallback(object specific)
        {
            Logger.PrintLine(GroupName + " - Getting Coonection Handler...");
            GetConnectionHandler();
        }
        

        /// <summary>
        /// Listens to this driver's own ConnectionCompletedEvent. A false status, meaning the
        /// socket was not connected just after Connect, starts the 5 s reconnect loop; true is only
        /// logged.
        /// </summary>
        private void DeviceDriver_ConnectionCompletedEvent(object sender, ConnectionCompletedEventArgs e)
        {

            if (e.status == true)
            {
                Logger.PrintLine(GroupName + " - Connection Completed. Subscribing To Namespaces...");
            }
            else
            {
                Logger.PrintLine(GroupName + " - Could Not Make Websocket Connection. Retrying in 5 Seconds.");
                _reconnectTimer.Reset(5000);
            }
        }

        /// <summary>
        /// Retries Connect on the existing Connection; every path in this class that arms
        /// _reconnectTimer runs after Connection has been assigned. On success, the UPnP
        /// subscription is renewed before ConnectionCompletedEvent is raised. On failure, the timer
        /// is rearmed, which gives a retry every 5 s with no upper limit.
        /// </summary>
        private  void ReconnectTimerCallback(object notused)
        {
            Logger.PrintLine(GroupName + " - Attempting To Reconnect...");

            if (Connection.Connect(WebsocketUrl) == true)
            {
                OfflineState = false;
                TriggerOfflineStateChangedEvent(false);
                SubscribeToAVTransportLastChange();
                TriggerConnectionCompletedEvent(Connection.WebSocket.Connected);
            }
            else
            {

                Logger.PrintLine(GroupName + " - Reconnect failed, start reconnect timer...");
                _reconnectTimer.Reset(5000);
            }
        }

        /// <summary>
        /// Fires 500 ms after the last volume-only groupVolume message, because
        /// HandleGroupVolumeMessage resets the timer on each one. For example, messages at 0, 200
        /// and 400 ms produce a single event at 900 ms.
        /// </summary>
        private void UpdateVolumeTimerCallback(Object notused)
        {
            TriggerGroupVolumeChangeEvent(true);
        }


        //CLI
        //////////////////////////////////////////////////////////////
        public void SubscribeToPlayback()
        {
            
            // Every websocket command is a two-element array: a header holding namespace, command,
            // householdId and groupId, and a body object that stays empty unless the command takes
            // parameters. SerializeObject turns this into text such as
            // [{"namespace":"playback:1","command":"subscribe","householdId":...,"groupId":...},{}].
            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            command["command"] = "subscribe";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        public void UnsubscribeToPlayback()
        {

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            command["command"] = "unsubscribe";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        /////////////////////////////////////////////////////////////
        public void Play()
        {
            // The playback commands never touch the local flags; IsPlaying and the others change
            // only when the next playbackStatus message is processed.
            Logger.PrintLine(GroupName + " - Play.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            command["command"] = "play";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        ///////////////////////////////////////////////////////////////////
        public void Pause()
        {
            Logger.PrintLine(GroupName + " - Pause.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            command["command"] = "pause";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        ////////////////////////////////////////////////////////////////////
        public void NextTrack()
        {
            Logger.PrintLine(GroupName + " - Next Track.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            // Sent regardless of NextTrackAvailable; a caller that wants to respect that flag must
            // check it first.
            command["command"] = "skipToNextTrack";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        ///////////////////////////////////////////////////////////////////////
        public void PreviousTrack()
        {
            Logger.PrintLine(GroupName + " - Previous track.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            command["command"] = "skipToPreviousTrack";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        ////////////////////////////////////////////////////////////////////////
        public void GetPlaybackStatus()
        {
            // Starts two independent refreshes: a SOAP GetMediaInfo over HTTP, whose reply leads
            // on to GetPositionInfo, and the websocket getPlaybackStatus command, whose reply goes
            // through ProcessResponse. The two replies may arrive in either order.
            GetNowPlayingMediaInfo();

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playback:1";
            command["command"] = "getPlaybackStatus";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        /////////////////////////////////////////////////////////////////////
        public void SubscribeToGroupVolume()
        {

            // After subscribing, groupVolume messages arrive through ProcessResponse and update
            // VolumeLevel, IsMuted and VolumeIsFixed.
            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "groupVolume:1";
            command["command"] = "subscribe";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        public void UnsubscribeToGroupVolume()
        {

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "groupVolume:1";
            command["command"] = "unsubscribe";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        //////////////////////////////////////////////////////////////
        public void GetVolume()
        {
            // The answer is not read here; VolumeLevel changes only when ProcessResponse handles a
            // groupVolume message.
            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "groupVolume:1";
            command["command"] = "getVolume";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        ////////////////////////////////////////////////////////////////
        public void SetVolume(int volumelevel)
        {
            // Sends the absolute level in the body as volume. No range check is made here, and
            // VolumeLevel is left for the next groupVolume message to update.
            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "groupVolume:1";
            command["command"] = "setVolume";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;
            pl["volume"] = volumelevel;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);

        }

        //////////////////////////////////////////////////////////////////////
        public void VolumeUp()
        {
            // Sends a relative step of +4 in the body as volumeDelta, so the device applies the
            // step to its own current level.
            Logger.PrintLine(GroupName + " - Volume Up.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();


            command["namespace"] = "groupVolume:1";
            command["command"] = "setRelativeVolume";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;
            pl["volumeDelta"] = 4;

            payloadList[0] = command;
            payloadList[1] = pl;

            // Updates VolumeLevel locally so listeners see the change before the device confirms
            // it, and the guard keeps the local value at or below 100. For example, 96 becomes 100
            // and raises the event, while 97 stays 97 locally even though the +4 command is still
            // sent.
            if (VolumeLevel <= 96)
            {
                VolumeLevel = VolumeLevel + 4;
                TriggerGroupVolumeChangeEvent(true);
            }

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        ////////////////////////////////////////////////////////////////////////////
        public void VolumeDown()
        {
            Logger.PrintLine(GroupName + " - Volume Down.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();


            command["namespace"] = "groupVolume:1";
            command["command"] = "setRelativeVolume";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;
            pl["volumeDelta"] = -4;

            payloadList[0] = command;
            payloadList[1] = pl;

            // Mirror of VolumeUp: a local 4 becomes 0, while 3 stays 3 locally even though the -4
            // command still goes out.
            if (VolumeLevel >= 4)
            {
                VolumeLevel = VolumeLevel - 4;
                TriggerGroupVolumeChangeEvent(true);
            }

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }


        //////////////////////////////////////////////////////////////
        public void Mute()
        {
            // Sends setMute with muted true. IsMuted changes only with the device's next
            // groupVolume message, which then raises the volume event immediately because the mute
            // state differs.
            Logger.PrintLine(GroupName + " - Mute.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();


            command["namespace"] = "groupVolume:1";
            command["command"] = "setMute";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;
            pl["muted"] = true;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        /////////////////////////////////////////////////////////////////
        public void Unmute()
        {
            Logger.PrintLine(GroupName + " - Unmute.");

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();


            command["namespace"] = "groupVolume:1";
            command["command"] = "setMute";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;
            pl["muted"] = false;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        /////////////////////////////////////////////////////
        public void SubscribeToPlaybackMetadata()
        {

            // Enables metadataStatus messages, which HandleMetadataMessage turns into the
            // NowPlaying and NextItem fields.
            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playbackMetadata:1";
            command["command"] = "subscribe";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        public void UnsubscribeToPlaybackMetadata()
        {

            Dictionary<string, object>[] payloadList = new Dictionary<string, object>[2];
            Dictionary<string, object> command = new Dictionary<string, object>();
            Dictionary<string, object> pl = new Dictionary<string, object>();

            command["namespace"] = "playbackMetadata:1";
            command["command"] = "unsubscribe";
            command["householdId"] = HouseholdId;
            command["groupId"] = GroupId;

            payloadList[0] = command;
            payloadList[1] = pl;

            String jsonString = JsonConvert.SerializeObject(payloadList);
            PrepareSend(jsonString);
        }

        //UPNP

        //////////////////////////////////////////////////
        public void PlayFavorite(WelratraItem favorite)
        {
            // Chooses the SOAP chain from the item's DIDL metadata. A playlist or album container
            // is added with AddURIToQueue, then played from the queue at the enqueued track
            // number; anything else is set directly with SetAVTransportURI and played. The flag
            // set here is read later in HttpResponseCallback when the SetAVTransportURI reply
            // arrives.
            if (favorite.Track.MetaData.Contains("object.container.playlist") || favorite.Track.MetaData.Contains("object.container.album"))
            {
                _favoriteIsPlaylistOrAlbum = true;
                Logger.PrintLine(GroupName + " - Setting Album/Playlist URI...");
                SetPlaylistAVTransportURI(favorite);
            }
            else
            {
                _favoriteIsPlaylistOrAlbum = false;
                Logger.PrintLine(GroupName + " - Setting Favorite URI...");
                SetAVTransportURI(favorite);
            }
        }

        //////////////////////////////////////////////////
        public void SetAVTransportURI(WelratraItem favorite)
        {
            String UriToSend = favorite.Track.Uri;
            Logger.PrintLine("SetAVTransportURI: " + UriToSend);
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            // The per-thread client, request and header are rebuilt on every call, replacing
            // whatever the previous call on this thread left in them.
            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            // The SOAPAction header names the UPnP action and has to agree with the action element
            // in the body, here SetAVTransportURI.
            _httpHeader = new HttpHeader("SOAPAction", ("urn:schemas-upnp-org:service:AVTransport:1#SetAVTransportURI"));
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            _httpRequest.Header.AddHeader(_httpHeader);
            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            // The URI and the DIDL metadata travel as text inside the SOAP XML, so both are
            // escaped with HtmlEncode. The metadata is itself XML and would otherwise be read as
            // child elements of CurrentURIMetaData.
            var _URI_For_XML = HtmlEncode(UriToSend);
            var _metada_For_XML = HtmlEncode(favorite.Track.MetaData);
            StringBuilder xmlStringBuilder = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xmlStringBuilder.Append("<s:Envelope s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:SetAVTransportURI xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            // InstanceID 0 addresses the renderer's default AVTransport instance, as in every SOAP
            // body in this class.
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("<CurrentURI>" + _URI_For_XML + "</CurrentURI>");
            xmlStringBuilder.Append("<CurrentURIMetaData>" + _metada_For_XML + "</CurrentURIMetaData>");
            xmlStringBuilder.Append("</u:SetAVTransportURI>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();

            try
            {
                // DispatchAsync returns at once, and the reply goes to HttpResponseCallback, which
                // either seeks or plays depending on _favoriteIsPlaylistOrAlbum. Only exceptions
                // thrown while dispatching are caught here.
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine(ex.Message);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        public void GetPositionInfo()
        {
            // Requests the current track's metadata, duration and position.
            // ParseGetPositionInfoMessage handles the reply and then raises
            // PlaybackMetaDataChangeEvent. Both media-info parsers call this method at their end,
            // so it is the last step of each metadata refresh.
            Logger.PrintLine("GetPositionInfo");
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpHeader = new HttpHeader("SOAPAction", ("urn:schemas-upnp-org:service:AVTransport:1#GetPositionInfo"));
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            _httpRequest.Header.AddHeader(_httpHeader);
            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            StringBuilder xmlStringBuilder = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xmlStringBuilder.Append("<s:Envelope s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:GetPositionInfo xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("</u:GetPositionInfo>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();

            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception)
            {
                ErrorLog.Error("Exception occured when parsing upnp metadata");
            }
        }

        ////////////////////////////////////////////////////////////////////////
        public void GetNowPlayingMetadata(string paramTrackId)
        {
            // Unlike the other SOAP calls, this one goes to a fixed external service rather than
            // to the player. It sends PlayerId as deviceId in a credentials header and asks for
            // the metadata of paramTrackId; HttpResponseCallback routes the reply on
            // getMediaMetadataResponse to ParseGetMediaMetadataInfoMessage.
            Logger.PrintLine("getMediaMetadata");
            String upnpURL = "http://legato.radiotime.com/Radio.asmx";

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpHeader = new HttpHeader("SOAPAction", ("http://www.welratra.com/Services/1.1#getMediaMetadata"));
            _httpRequest.Url.Parse(upnpURL);
            // Only this request sets its encoding explicitly to UTF8.
            _httpRequest.Encoding = Encoding.UTF8;
            _httpRequest.RequestType = RequestType.Post;
            _httpRequest.Header.AddHeader(_httpHeader);
            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            StringBuilder xmlStringBuilder = new StringBuilder("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">");

            xmlStringBuilder.Append("<s:Header>");
            xmlStringBuilder.Append("<credentials xmlns=\"http://www.welratra.com/Services/1.1\">");
            xmlStringBuilder.Append("<deviceId>" + PlayerId + "</deviceId>");
            xmlStringBuilder.Append("<deviceProvider>Welratra</deviceProvider>");
            xmlStringBuilder.Append("</credentials>");
            xmlStringBuilder.Append("</s:Header>");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<getMediaMetadata xmlns=\"http://www.welratra.com/Services/1.1\">");
            xmlStringBuilder.Append("<id>" + paramTrackId + "</id>");
            xmlStringBuilder.Append("</getMediaMetadata>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");

            _httpRequest.ContentString = xmlStringBuilder.ToString();


            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception)
            {
                ErrorLog.Error("Exception occured when parsing upnp metadata");
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        public void GetNowPlayingMediaInfo()
        {
            // First step of the metadata refresh chain. The GetMediaInfo reply goes to
            // ParseGetMediaInfoMessage, which updates the track or station name and then calls
            // GetPositionInfo. It is started by GetPlaybackStatus, by each metadataStatus message,
            // and by each playbackStatus message received while playing.
            Logger.PrintLine("GetMediaInfo");
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpHeader = new HttpHeader("SOAPAction", ("urn:schemas-upnp-org:service:AVTransport:1#GetMediaInfo"));
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            _httpRequest.Header.AddHeader(_httpHeader);
            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;


            StringBuilder xmlStringBuilder = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xmlStringBuilder.Append("<s:Envelope s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:GetMediaInfo xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("</u:GetMediaInfo>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();
            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception)
            {
                ErrorLog.Error("Exception occured when parsing upnp metadata");
            }
        }

        //////////////////////////////////////////////////////////////////
        public void CallAVTransportPlay()
        {
            // Final step of both favorite chains; Speed 1 asks AVTransport for normal-speed
            // playback. Its reply matches none of the branches in HttpResponseCallback, so the
            // chain stops there.
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpHeader = new HttpHeader("SOAPAction", ("urn:schemas-upnp-org:service:AVTransport:1#Play"));
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            _httpRequest.Header.AddHeader(_httpHeader);
            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            StringBuilder xmlStringBuilder = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xmlStringBuilder.Append("<s:Envelope s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:Play xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("<Speed>1</Speed>");
            xmlStringBuilder.Append("</u:Play>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();

            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine(ex.Message);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        public void SetPlaylistAVTransportURI(WelratraItem favorite)
        {
            // Adds the playlist or album to the player's queue instead of replacing the current
            // URI, sending DesiredFirstTrackNumberEnqueued 0 and EnqueueAsNext 1 as fixed values.
            // The device answers with FirstTrackNumberEnqueued, which HttpResponseCallback stores
            // as the later Seek target.
            Logger.PrintLine("SetPlaylistAVTransportURI: " + favorite.Track.Uri);
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            // The three headers are added in one loop; the SOAPAction entry selects AddURIToQueue,
            // while the other two are fixed values.
            HttpHeader[] HeaderParams = new HttpHeader[]
					{
						new HttpHeader("ACCEPT-ENCODING",         "gzip"),
						new HttpHeader("USER-AGENT",              "Crestron UPnP/1.0"),
						new HttpHeader("SOAPAction",              "urn:schemas-upnp-org:service:AVTransport:1#AddURIToQueue")

					};
            foreach (HttpHeader Header in HeaderParams)
            {
                _httpRequest.Header.AddHeader(Header);
            }


            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            var URI_For_XML = HtmlEncode(favorite.Track.Uri);
            var MetaData_For_XML = HtmlEncode(favorite.Track.MetaData);

            StringBuilder xmlStringBuilder = new StringBuilder();
            xmlStringBuilder.Append("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:AddURIToQueue xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("<EnqueuedURI>" + URI_For_XML + "</EnqueuedURI>");
            xmlStringBuilder.Append("<EnqueuedURIMetaData>" + MetaData_For_XML + "</EnqueuedURIMetaData>");
            xmlStringBuilder.Append("<DesiredFirstTrackNumberEnqueued>0</DesiredFirstTrackNumberEnqueued>");
            xmlStringBuilder.Append("<EnqueueAsNext>1</EnqueueAsNext>");
            xmlStringBuilder.Append("</u:AddURIToQueue>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();

            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine(ex.Message);
            }
        }

        //////////////////////////////////////////////////
        public void SetAVTransportURItoPlayerQueue()
        {
            // Second step of the playlist chain: it points the transport at the coordinator's own
            // queue, built from GroupCoordinatorUUID with the suffix #0, with empty metadata. Its
            // SetAVTransportURIResponse lands in the same branch as a plain favorite's, so
            // HttpResponseCallback tells the two apart only through _favoriteIsPlaylistOrAlbum.
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            HttpHeader[] HeaderParams = new HttpHeader[]
					{
						new HttpHeader("ACCEPT-ENCODING",         "gzip"),
						new HttpHeader("USER-AGENT",              "Crestron UPnP/1.0"),
						new HttpHeader("SOAPAction",              "urn:schemas-upnp-org:service:AVTransport:1#SetAVTransportURI")

					};
            foreach (HttpHeader Header in HeaderParams)
            {
                _httpRequest.Header.AddHeader(Header);
            }


            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            StringBuilder xmlStringBuilder = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xmlStringBuilder.Append("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:SetAVTransportURI xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("<CurrentURI>x-rincon-queue:" + GroupCoordinatorUUID + "#0</CurrentURI>");
            xmlStringBuilder.Append("<CurrentURIMetaData></CurrentURIMetaData>");
            xmlStringBuilder.Append("</u:SetAVTransportURI>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();
            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine(ex.Message);
            }
        }

        /////////////////////////////////////////////////////
        public void SendSeekTransport(string target)
        {
            // Seeks with the TRACK_NR unit, so target is a queue track number rather than a time;
            // target 5 jumps to the fifth track in the queue. The SeekResponse reply then triggers
            // CallAVTransportPlay.
            String upnpURL = WebsocketUrl.Replace("wss", "http").Replace("1443", "1400").Replace("websocket/api", "MediaRenderer/AVTransport/Control");

            _httpClient = new HttpClient();
            _httpClient.Url.Parse(upnpURL);
            _httpRequest = new HttpClientRequest();
            _httpRequest.Url.Parse(upnpURL);
            _httpRequest.RequestType = RequestType.Post;
            HttpHeader[] HeaderParams = new HttpHeader[]
					{
						new HttpHeader("ACCEPT-ENCODING",         "gzip"),
						new HttpHeader("USER-AGENT",              "Crestron UPnP/1.0"),
						new HttpHeader("SOAPAction",              "urn:schemas-upnp-org:service:AVTransport:1#Seek")

					};
            foreach (HttpHeader Header in HeaderParams)
            {
                _httpRequest.Header.AddHeader(Header);
            }


            _httpRequest.Header.ContentType = "text/xml; charset=utf-8";
            _httpRequest.KeepAlive = false;

            StringBuilder xmlStringBuilder = new StringBuilder();
            xmlStringBuilder.Append("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            xmlStringBuilder.Append("<s:Body>");
            xmlStringBuilder.Append("<u:Seek xmlns:u=\"urn:schemas-upnp-org:service:AVTransport:1\">");
            xmlStringBuilder.Append("<InstanceID>0</InstanceID>");
            xmlStringBuilder.Append("<Unit>TRACK_NR</Unit>");
            xmlStringBuilder.Append("<Target>" + target + "</Target>");
            xmlStringBuilder.Append("</u:Seek>");
            xmlStringBuilder.Append("</s:Body>");
            xmlStringBuilder.Append("</s:Envelope>");
            _httpRequest.ContentString = xmlStringBuilder.ToString();
            try
            {
                _httpClient.DispatchAsync(_httpRequest, HttpResponseCallback);
            }

            catch (Exception ex)
            {
                CrestronConsole.PrintLine(ex.Message);
            }
        }


        //FAVORITES

        /// <summary>
        /// For getting the favorites from the welratra app
        /// </summary>
        public void BrowseFavorites(String sid, Int32 sequenceIDIN, ITouchscreen requestorUI, bool browseClear)
        {
            // Records which UI made the request, keyed by the sequence number as text, and then
            // asks SystemManager for the favorites. Dictionary.Add throws ArgumentException on a
            // repeated key unless browseClear empties the dictionary first; for example, two calls
            // with sequence 7 and browseClear false fail on the second call.
            browseRequest browse_Request = new browseRequest();
            browse_Request.command = "FavoritesList";
            browse_Request.requestor = requestorUI;
            if (browseClear)
                browseCommandsSent.Clear();
            browseCommandsSent.Add(sequenceIDIN.ToString(), browse_Request);

            SystemManager.GetFavorites();
        }




        //RESPONSES
        //////////////////////////////////////////////////////////////
        public void ResponseHandler(string incomingResponse)
        {
            // This is the callback handed to each outgoing message in PrepareSend; it passes the
            // reply text straight to ProcessResponse.
            Logger.PrintLine(GroupName + " - Repsonse Handler.");

            ProcessResponse(incomingResponse);
        }

        ////////////////////////////////////////////////////////////
        /// <summary>
        /// Main pProcess Response Method
        /// </summary>
        public void ProcessResponse(string response)
        {

            Logger.PrintLine(GroupName + " - Processing Repsonse...");

            // Expects a two-element JSON array: element 0 is a header whose type selects the
            // handler, and element 1 is the body given to that handler. Each comparison runs in
            // turn, but since type holds one value, at most one handler runs, and unknown types
            // are ignored. Nothing here catches parse errors, so malformed JSON throws to the
            // caller.
            JArray outer_array = JArray.Parse(response);

            var t = outer_array[0]["type"];

            if (t.Value<string>() == "none")
            {
                Logger.PrintLine(GroupName + " - Event Has No Type.");
            }
            if (t.Value<string>() == "groupCoordinatorChanged")
            {
                Logger.PrintLine(GroupName + " - groupCoordinatorChanged Event.");
                HandleGroupCoordinatorChangeMessage(outer_array[1]);
            }
            if (t.Value<string>() == "groupVolume")
            {
                Logger.PrintLine(GroupName + " - groupVolume Event.");
                HandleGroupVolumeMessage(outer_array[1]);
            }
            if (t.Value<string>() == "metadataStatus")
            {
                Logger.PrintLine(GroupName + " - metadataStatus Event.");
                HandleMetadataMessage(outer_array[1]);
            }
            if (t.Value<string>() == "playbackError")
            {
                Logger.PrintLine(GroupName + " - playbackError Event.");
                HandlePlaybackErrorMessage(outer_array[1]);
            }
            if (t.Value<string>() == "playbackStatus")
            {
                Logger.PrintLine(GroupName + " - playbackStatus Event.");
                HandlePlaybackStatusMessage(outer_array[1]);
            }
            if (t.Value<string>() == "playModesStatus")
            {
                Logger.PrintLine(GroupName + " - playModesStatus Event.");
                HandlePlaybackModesMessage(outer_array[1]);
            }
            if (t.Value<string>() == "globalError")
            {
                Logger.PrintLine(GroupName + " - globalError Event.");
                HandleGlobalErrorMessage(outer_array[1]);
            }
        }

        //HANDLERS

        /////////////////////////////////////////////////////////////////
        public void HandleGroupCoordinatorChangeMessage(JToken message)
        {
            // Reads the body into a typed object and ignores unknown fields. Here groupStatus only
            // selects a log line; whatever the status, the pending command queue is cleared and
            // GroupCoordinatorChangeEvent is raised.
            var p = message.ToObject<CallaTo.GroupCoordinatorChangeMessageStructure.GroupCoordinatorChangeMessageRootObject>(new JsonSerializer
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
            string groupName = p.groupName;
            string groupStatus = p.groupStatus;
            string websocketUrl = p.websocketUrl;
            string playerId = p.playerId;

            if (groupStatus == "GROUP_STATUS_GONE")
            {
                Logger.PrintLine(GroupName + " - Group Coordinator Change Event: GROUP_STATUS_GONE");
            }
            if (groupStatus == "GROUP_STATUS_MOVED")
            {
                Logger.PrintLine(GroupName + " - Group Coordinator Change Event: GROUP_STATUS_MOVED");
            }
            if (groupStatus == "GROUP_STATUS_UPDATED")
            {
                Logger.PrintLine(GroupName + " - Group Coordinator Change Event: GROUP_STATUS_UPDATED");
            }


            // The queue is cleared before the event is raised, so commands that listeners send
            // from their handlers are not wiped out.
            ClearCommandQueue();
            TriggerGroupCoordinatorChangeEvent(true);
        }


        /////////////////////////////////////////////////////////////
        public void HandleGroupVolumeMessage(JToken message)
        {
            Logger.PrintLine(GroupName + " - Updating Volume Status...");

            // Replaced with the device value on every message, which overwrites any local step
            // made by VolumeUp or VolumeDown.
            VolumeLevel = message["volume"].Value<int>();
            Logger.PrintLine(GroupName + " - Volume: " + VolumeLevel);


            // A change in mute or fixed state is signalled at once. Volume-only changes go through
            // the 500 ms timer, which is reset on each message, so a burst of level updates
            // produces a single event once it settles.
            if (IsMuted != message["muted"].Value<bool>() || VolumeIsFixed != message["fixed"].Value<bool>())
            {
                IsMuted = message["muted"].Value<bool>();
                VolumeIsFixed = message["fixed"].Value<bool>();
                TriggerGroupVolumeChangeEvent(true);
            }
            else
            {

                _updateVolumeTimer.Reset(500);
            }
            Logger.PrintLine(GroupName + " - IsMuted: " + IsMuted);
            Logger.PrintLine(GroupName + " - IsFixed: " + VolumeIsFixed);

            Logger.PrintLine(GroupName + " - Volume Status Updated.");
        }

        ////////////////////////////////////////////////////
        /// <summary>
        /// Main Blob of Track Metadata
        /// </summary>
        public void HandleMetadataMessage(JToken message)
        {
            // Copies a metadataStatus body into the NowPlaying and NextItem fields, choosing among
            // four branches by which of artist and album are present, so a missing one becomes an
            // empty string instead of a null dereference. It raises no event itself; it ends by
            // starting GetNowPlayingMediaInfo, whose SOAP chain raises
            // PlaybackMetaDataChangeEvent. On an exception, fields already set keep their new
            // values and the counter is logged.
            int counter = 0;
            try
            {
                Logger.PrintLine(GroupName + " - Updating Metadata...");
                CallaTo.PlaybackMetadataMessageStructure.MetadataRootObject metadata = message.ToObject<CallaTo.PlaybackMetadataMessageStructure.MetadataRootObject>(new JsonSerializer
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });


                // counter only marks progress for the error log; for example, a logged 24 means
                // the track branch without artist and album was entered.
                counter = 1;
                // The provider name comes from container.service. Without a service, only the
                // container name is kept, and without a container, both are cleared.
                if (metadata.container != null && metadata.container.service != null)
                {
                    NowPlayingContainerName = metadata.container.name ?? "";
                    NowPlayingProviderName = metadata.container.service.name ?? "";
                }

                else if (metadata.container != null)
                {
                    NowPlayingContainerName = metadata.container.name ?? "";
                    NowPlayingProviderName = "";
                }

                else
                {
                    NowPlayingContainerName = "";
                    NowPlayingProviderName = "";
                }

                counter = 2;
                if (metadata.currentItem != null && metadata.currentItem.track != null && metadata.currentItem.track.artist != null && metadata.currentItem.track.album != null)
                {
                    NowPlayingTrackName = metadata.currentItem.track.name ?? "";
                    NowPlayingArtist = metadata.currentItem.track.artist.name ?? "";
                    NowPlayingAlbum = metadata.currentItem.track.album.name ?? "";
                    // Artwork is replaced only by a non-null URL shorter than 250 characters;
                    // otherwise the previous NowPlayingImageURL stays, so a 300-character URL
                    // keeps the last artwork. The default cover is applied only in the branch with
                    // no current track.
                    if (metadata.currentItem.track.imageUrl != null && metadata.currentItem.track.imageUrl.Length < 250)
                    {
                        counter = 21;
                        string tempURL = (metadata.currentItem.track.imageUrl ?? ("http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg"));
                        if (!NowPlayingImageURL.Equals(tempURL))
                            NowPlayingImageURL = tempURL;
                    }
                    NowPlayingTrackLengthMilliseconds = metadata.currentItem.track.durationMillis;
                }

                else if (metadata.currentItem != null && metadata.currentItem.track != null && metadata.currentItem.track.artist == null && metadata.currentItem.track.album != null)
                {
                    NowPlayingTrackName = metadata.currentItem.track.name ?? "";
                    NowPlayingArtist = "";
                    NowPlayingAlbum = metadata.currentItem.track.album.name ?? "";
                    if (metadata.currentItem.track.imageUrl != null && metadata.currentItem.track.imageUrl.Length < 250)
                    {
                        counter = 22;
                        string tempURL = (metadata.currentItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NowPlayingImageURL.Equals(tempURL))
                            NowPlayingImageURL = tempURL;
                    }
                    NowPlayingTrackLengthMilliseconds = metadata.currentItem.track.durationMillis;
                }

                else if (metadata.currentItem != null && metadata.currentItem.track != null && metadata.currentItem.track.artist != null && metadata.currentItem.track.album == null)
                {
                    NowPlayingTrackName = metadata.currentItem.track.name ?? "";
                    NowPlayingArtist = metadata.currentItem.track.artist.name ?? "";
                    NowPlayingAlbum = "";
                    if (metadata.currentItem.track.imageUrl != null && metadata.currentItem.track.imageUrl.Length < 250)
                    {

                        counter = 23;
                        string tempURL = (metadata.currentItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NowPlayingImageURL.Equals(tempURL))
                            NowPlayingImageURL = tempURL;
                    }
                    NowPlayingTrackLengthMilliseconds = metadata.currentItem.track.durationMillis;
                }

                else if (metadata.currentItem != null && metadata.currentItem.track != null && metadata.currentItem.track.artist == null && metadata.currentItem.track.album == null)
                {
                    NowPlayingTrackName = metadata.currentItem.track.name ?? "";
                    NowPlayingArtist = "";
                    NowPlayingAlbum = "";
                    if (metadata.currentItem.track.imageUrl != null && metadata.currentItem.track.imageUrl.Length < 250)
                    {

                        counter = 24;
                        string tempURL = (metadata.currentItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NowPlayingImageURL.Equals(tempURL))
                            NowPlayingImageURL = tempURL;
                    }
                    NowPlayingTrackLengthMilliseconds = metadata.currentItem.track.durationMillis;
                }

                else
                {
                    // No current track: the names are cleared, the artwork is reset to the
                    // controller's default cover, and the length is set to 0.
                    NowPlayingTrackName = "";
                    NowPlayingArtist = "";
                    NowPlayingAlbum = "";

                    counter = 25;
                    string tempURL = "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg";

                    counter = 26;
                    if (!NowPlayingImageURL.Equals(tempURL))
                    {
                        counter = 27;
                        NowPlayingImageURL = tempURL;
                        counter = 28;
                    }
                    NowPlayingTrackLengthMilliseconds = 0;
                }

                counter = 3;
                // The same four-way split applies to the queued next item. Without a next track,
                // the artwork is set to the default cover unconditionally, not only when it
                // differs.
                if (metadata.nextItem != null && metadata.nextItem.track != null && metadata.nextItem.track.artist != null && metadata.nextItem.track.album != null)
                {
                    NextItemTrackName = metadata.nextItem.track.name ?? "";
                    NextItemArtist = metadata.nextItem.track.artist.name ?? "";
                    NextItemAlbum = metadata.nextItem.track.album.name ?? "";

                    if (metadata.nextItem.track.imageUrl != null && metadata.nextItem.track.imageUrl.Length < 250)
                    {
                        String temp = (metadata.nextItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NextItemImageURL.Equals(temp))
                            NextItemImageURL = temp;
                    }
                }

                else if (metadata.nextItem != null && metadata.nextItem.track != null && metadata.nextItem.track.artist == null && metadata.nextItem.track.album != null)
                {
                    NextItemTrackName = metadata.nextItem.track.name ?? "";
                    NextItemArtist = "";
                    NextItemAlbum = metadata.nextItem.track.album.name ?? "";

                    if (metadata.nextItem.track.imageUrl != null && metadata.nextItem.track.imageUrl.Length < 250)
                    {
                        String temp = (metadata.nextItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NextItemImageURL.Equals(temp))
                            NextItemImageURL = temp;
                    }
                }

                else if (metadata.nextItem != null && metadata.nextItem.track != null && metadata.nextItem.track.artist != null && metadata.nextItem.track.album == null)
                {
                    NextItemTrackName = metadata.nextItem.track.name ?? "";
                    NextItemArtist = metadata.nextItem.track.artist.name ?? "";
                    NextItemAlbum = "";

                    if (metadata.nextItem.track.imageUrl != null && metadata.nextItem.track.imageUrl.Length < 250)
                    {
                        String temp = (metadata.nextItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NextItemImageURL.Equals(temp))
                            NextItemImageURL = temp;
                    }
                }

                else if (metadata.nextItem != null && metadata.nextItem.track != null && metadata.nextItem.track.artist == null && metadata.nextItem.track.album == null)
                {
                    NextItemTrackName = metadata.nextItem.track.name ?? "";
                    NextItemArtist = "";
                    NextItemAlbum = "";

                    if (metadata.nextItem.track.imageUrl != null && metadata.nextItem.track.imageUrl.Length < 250)
                    {
                        String temp = (metadata.nextItem.track.imageUrl ?? "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg");
                        if (!NextItemImageURL.Equals(temp))
                            NextItemImageURL = temp;
                    }
                }

                else
                {
                    NextItemTrackName = "";
                    NextItemArtist = "";
                    NextItemAlbum = "";
                    NextItemImageURL = "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg";

                }

                counter = 4;
                // Progress display is hidden when there is no track name or when the artwork URL
                // contains one particular provider marker.
                if (NowPlayingTrackName == "" || NowPlayingImageURL.Contains("iheart"))
                {
                    ShowTrackProgress = false;
                }
                else
                {
                    ShowTrackProgress = true;
                }

                counter = 5;
                if (SystemManager.LoggingEnabled)
                {
                    CrestronConsole.PrintLine(GroupName + " - containerName: " + NowPlayingContainerName);
                    CrestronConsole.PrintLine(GroupName + " - providerName: " + NowPlayingProviderName);
                    CrestronConsole.PrintLine(GroupName + " - currentTrackName: " + NowPlayingTrackName);
                    CrestronConsole.PrintLine(GroupName + " - currentTrackArtist: " + NowPlayingArtist);
                    CrestronConsole.PrintLine(GroupName + " - currentTrackLength: " + NowPlayingTrackLengthMilliseconds);
                    CrestronConsole.PrintLine(GroupName + " - currentTrackAlbum: " + NowPlayingAlbum);
                    CrestronConsole.PrintLine(GroupName + " - currentTrackImageURL: " + NowPlayingImageURL);
                    CrestronConsole.PrintLine(GroupName + " - nextTrackName: " + NextItemTrackName);
                    CrestronConsole.PrintLine(GroupName + " - nextTrackArtist: " + NextItemArtist);
                    CrestronConsole.PrintLine(GroupName + " - nextTrackAlbum: " + NextItemAlbum);
                    CrestronConsole.PrintLine(GroupName + " - nextTrackImageURL: " + NextItemImageURL);
                    CrestronConsole.PrintLine(GroupName + " - MetaData Updated.");
                }

                counter = 6;

                // Runs for every metadata message, including one without a current track, so the
                // SOAP chain can refill fields from the player.
                GetNowPlayingMediaInfo();

                counter = 7;
            }
            catch (Exception ex)
            {
                ErrorLog.Exception("Exception occured while parsing API metadata", ex);
                ErrorLog.Error(GroupName + " +++++++++++++++++ Exception Counter: " + counter);
            }
        }

        //////////////////////////////////////////////////////
        public void HandlePlaybackErrorMessage(JToken message)
        {
            // Four known codes set PlaybackError to display text, and any other code leaves
            // PlaybackError as it was. The event always fires, and with the raw code rather than
            // the display text: ERROR_SKIP_LIMIT_REACHED sets PlaybackError to Skip Limit Reached,
            // but listeners receive ERROR_SKIP_LIMIT_REACHED.
            var errorCode = message["errorCode"];

            if (errorCode.Value<String>() == "ERROR_PLAYBACK_FAILED")
            {
                Logger.PrintLine(GroupName + " - Playback Error: ERROR_PLAYBACK_FAILED");
                PlaybackError = "Playback Failed";
            }

            if (errorCode.Value<String>() == "ERROR_CLOUD_QUEUE_SERVER")
            {
                Logger.PrintLine(GroupName + " - Playback Error: ERROR_CLOUD_QUEUE_SERVER");
                PlaybackError = "Cloud Queue Server Error";
            }

            if (errorCode.Value<String>() == "ERROR_PLAYBACK_NO_CONTENT")
            {
                Logger.PrintLine(GroupName + " - Playback Error: ERROR_PLAYBACK_NO_CONTENT");
                PlaybackError = "No Content Loaded";
            }

            if (errorCode.Value<String>() == "ERROR_SKIP_LIMIT_REACHED")
            {
                Logger.PrintLine(GroupName + " - Playback Error: ERROR_SKIP_LIMIT_REACHED");
                PlaybackError = "Skip Limit Reached";
            }

            TriggerPlaybackErrorEvent(errorCode.Value<String>());
        }

        ///////////////////////////////////////////////////////////////////
        public void HandlePlaybackStatusMessage(JToken message)
        {
            // Applies a playbackStatus body to the state flags, position, play modes and
            // capabilities, starts the SOAP metadata refresh while playing, and then raises
            // PlaybackStatusChangeEvent.
            Logger.PrintLine(GroupName + " - Updating Playback Status...");

            var p = message.ToObject<CallaTo.PlaybackStatusMessageStructure.PlaybackStatusRootObject>(new JsonSerializer
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            });


            // The four comparisons are independent, so for an unrecognised state none of them
            // matches and the previous flags stay, while PlaybackState below is still overwritten
            // with the new string.
            if (p.playbackState == "PLAYBACK_STATE_PLAYING")
            {
                IsPlaying = true;
                IsPaused = false;
                IsBuffering = false;
                IsIdle = false;
            }
            if (p.playbackState == "PLAYBACK_STATE_PAUSED")
            {
                IsPlaying = false;
                IsPaused = true;
                IsBuffering = false;
                IsIdle = false;
            }
            if (p.playbackState == "PLAYBACK_STATE_BUFFERING")
            {
                IsPlaying = false;
                IsPaused = false;
                IsBuffering = true;
                IsIdle = false;
            }
            if (p.playbackState == "PLAYBACK_STATE_IDLE")
            {
                IsPlaying = false;
                IsPaused = false;
                IsBuffering = false;
                IsIdle = true;
            }


            PlaybackState = p.playbackState;
            NowPlayingTrackPositionMilliseconds = p.positionMillis;

            // A missing playModes or availablePlaybackActions object resets every related flag to
            // false instead of keeping the old values.
            if (p.playModes != null)
            {
                RepeatEnabled = p.playModes.repeat;
                RepeatOneEnabled = p.playModes.repeatOne;
                CrossfadeEnabled = p.playModes.crossfade;
                ShuffleEnabled = p.playModes.shuffle;
            }
            else
            {
                RepeatEnabled = false;
                RepeatOneEnabled = false;
                CrossfadeEnabled = false;
                ShuffleEnabled = false;
            }

            if (p.availablePlaybackActions != null)
            {
                NextTrackAvailable = p.availablePlaybackActions.canSkip;
                PreviousTrackAvailable = p.availablePlaybackActions.canSkipBack;
                SeekingAvailable = p.availablePlaybackActions.canSeek;
                RepeatSupported = p.availablePlaybackActions.canRepeat;
                RepeatOneSupported = p.availablePlaybackActions.canRepeatOne;
                CrossfadeSupported = p.availablePlaybackActions.canCrossfade;
                ShuffleSupported = p.availablePlaybackActions.canShuffle;
            }
            else
            {
                NextTrackAvailable = false;
                PreviousTrackAvailable = false;
                SeekingAvailable = false;
                RepeatSupported = false;
                RepeatOneSupported = false;
                CrossfadeSupported = false;
                ShuffleSupported = false;
            }

            if (SystemManager.LoggingEnabled)
            {
                CrestronConsole.PrintLine("");
                CrestronConsole.PrintLine(GroupName + " - IsPlaying: " + IsPlaying);
                CrestronConsole.PrintLine(GroupName + " - IsPaused: " + IsPaused);
                CrestronConsole.PrintLine(GroupName + " - IsBuffering: " + IsBuffering);
                CrestronConsole.PrintLine(GroupName + " - IsIdle: " + IsIdle);
                CrestronConsole.PrintLine(GroupName + " - Position: " + NowPlayingTrackPositionMilliseconds);
                CrestronConsole.PrintLine(GroupName + " - NextTrackAvailable: " + NextTrackAvailable);
                CrestronConsole.PrintLine(GroupName + " - PreviousTrackAvailable: " + PreviousTrackAvailable);
                CrestronConsole.PrintLine(GroupName + " - Playback Status Updated.");
            }


            // The SOAP refresh starts only while playing, so a pause or idle status does not cause
            // a metadata request.
            if (IsPlaying)
                GetNowPlayingMediaInfo();


            TriggerPlaybackStatusChangeEvent(true);
        }


        ////////////////////////////////////////////////
        public void HandlePlaybackModesMessage(JToken message)
        {
            Logger.PrintLine(GroupName + " - Updating Playback Modes...");

            // playModes is an array of entries with mode, supported and enabled; it is turned back
            // into text and reparsed as a JArray. Each entry updates one pair of flags, and the
            // status event fires once per entry inside the loop, unknown modes included, so four
            // entries raise four events.
            var p = JArray.Parse(message["playModes"].ToString());

            for (int i = 0; i < p.Count; i++)
            {
                var m = p[i]["mode"];
                if (m.Value<string>() == "repeat")
                {
                    RepeatSupported = p[i]["supported"].Value<bool>();
                    RepeatEnabled = p[i]["enabled"].Value<bool>();
                }
                if (m.Value<string>() == "repeatOne")
                {
                    RepeatOneSupported = p[i]["supported"].Value<bool>();
                    RepeatOneEnabled = p[i]["enabled"].Value<bool>();
                }
                if (m.Value<string>() == "crossfade")
                {
                    CrossfadeSupported = p[i]["supported"].Value<bool>();
                    CrossfadeEnabled = p[i]["enabled"].Value<bool>();
                }
                if (m.Value<string>() == "shuffle")
                {
                    ShuffleSupported = p[i]["supported"].Value<bool>();
                    ShuffleEnabled = p[i]["enabled"].Value<bool>();
                }

                TriggerPlaybackStatusChangeEvent(true);
            }

            if (SystemManager.LoggingEnabled)
            {
                CrestronConsole.PrintLine("");
                CrestronConsole.PrintLine(GroupName + " - RepeatSupported: " + RepeatSupported);
                CrestronConsole.PrintLine(GroupName + " - RepeatEnabled: " + RepeatEnabled);
                CrestronConsole.PrintLine(GroupName + " - RepeatOneSupported: " + RepeatOneSupported);
                CrestronConsole.PrintLine(GroupName + " - RepeatOneEnabled: " + RepeatOneEnabled);
                CrestronConsole.PrintLine(GroupName + " - CrossfadeSupported: " + CrossfadeSupported);
                CrestronConsole.PrintLine(GroupName + " - CrossfadeEnabled: " + CrossfadeEnabled);
                CrestronConsole.PrintLine(GroupName + " - ShuffleSupported: " + ShuffleSupported);
                CrestronConsole.PrintLine(GroupName + " - ShuffleEnabled: " + ShuffleEnabled);
                CrestronConsole.PrintLine(GroupName + " - Playback Modes Updated.");
            }
        }

        //////////////////////////////////////////////
        public void HandleGlobalErrorMessage(JToken message)
        {
            // Each of eight known codes logs, writes a notice to the error log, sets PlaybackError
            // and raises PlaybackErrorEvent with the display text. Every one maps to Command
            // Failed except ERROR_DISALLOWED_BY_POLICY, which maps to Command Not Allowed.
            // GlobalErrorEvent then fires for every code with the raw value, so an unknown code
            // changes no field and raises only that event.
            var errorCode = message["errorCode"];


            if (errorCode.Value<String>() == "ERROR_MISSING_PARAMETERS")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command is missing parameters.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_INVALID_SYNTAX")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command has invalid syntax.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_UNSUPPORTED_NAMESPACE")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command is using an unsupported namespace.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_UNSUPPORTED_COMMAND")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command is not supported.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_INVALID_PARAMETER")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command has invalid parameters.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_INVALID_OBJECT_ID")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Found invalid object ID.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_COMMAND_FAILED")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command failed.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Failed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }

            if (errorCode.Value<String>() == "ERROR_DISALLOWED_BY_POLICY")
            {
                Logger.PrintLine(GroupName + " - Received Error response: Command is not allowed for the selected content.");
                ErrorLog.Notice(GroupName + " - Received Error response: " + errorCode.Value<String>());
                PlaybackError = "Command Not Allowed";
                TriggerPlaybackErrorEvent(PlaybackError);
            }
            TriggerGlobalErrorEvent(errorCode.Value<String>());
        }

        //WELRATRA 3rd Party Connection Stuff


        //UPnP Subscription (Welratra Playbar, Play:1, Play:3, Play:5, Welratra Zoneplayer)
        public void SubscribeToAVTransportLastChange()
        {
            // Opens a raw TCP connection to the player on port 1400 and sends a UPnP SUBSCRIBE for
            // AVTransport events, asking the player to send NOTIFY callbacks to this controller's
            // HTTP server. The request asks for a 3600 s lease, and the timer is first rearmed for
            // 3600000 ms, the same hour, so a new SUBSCRIBE goes out as the lease runs out.
            // Without a WebsocketUrl, only a console line is printed and no timer is armed.
            if (!String.IsNullOrEmpty(WebsocketUrl))
            {
                _subscribeToAVTransportLastChangeTimer.Reset(3600000);

                String playerIP = WebsocketUrl.Replace("wss://", "").Replace(":1443/websocket/api", "");

                // The callback address uses the controller's current IP address on adapter 0.
                String hostIP = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
                _tcpClient = new TCPClient(playerIP, 1400, 1024);
                SocketErrorCodes tcpConnectionStatus = _tcpClient.ConnectToServer();
                Logger.PrintLine("Connection Status: " + tcpConnectionStatus);
                // The CALLBACK path is GroupCoordinatorName with spaces replaced by xq, so Living
                // Room gives /LivingxqRoom. HttpRequestEventHandler accepts a NOTIFY only on that
                // exact path, so both places must build it the same way. No SID header is sent,
                // which makes each call a new subscription rather than a renewal.
                var subscribeRequest = "SUBSCRIBE /MediaRenderer/AVTransport/Event HTTP/1.1\r\nHOST: " + playerIP + ":1400\r\nUSER-AGENT: Crestron UPnP/1.0\r\nCALLBACK: <http://" + hostIP + ":" + _serverPort + "/" + GroupCoordinatorName.Replace(" ", "xq") + ">\r\nNT: upnp:event\r\nTIMEOUT: Second-3600\r\n\r\n";
                byte[] subscribeBytes = Encoding.UTF8.GetBytes(subscribeRequest);

                try
                {
                    // The receive callback is registered before sending, so the player's reply to
                    // the SUBSCRIBE is caught.
                    _tcpClient.ReceiveDataAsync(TCPCallback);
                    _tcpClient.SendData(subscribeBytes, subscribeBytes.Length);

                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine(ex.Message);
                }
            }

            else
            {
                CrestronConsole.PrintLine("Please Enter Favorite URI.");
            }
        }

        ///////////////////////////////////////////////////
        public void UnsubscribeToAVTransportLastChange(string paramSid)
        {
            // Cancels the subscription identified by paramSid with an UNSUBSCRIBE on a fresh TCP
            // connection. It does not stop the hourly resubscribe timer.
            if (!String.IsNullOrEmpty(WebsocketUrl))
            {

                String playerIP = WebsocketUrl.Replace("wss://", "").Replace(":1443/websocket/api", "");

                String hostIP = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
                _tcpClient = new TCPClient(playerIP, 1400, 1024);
                SocketErrorCodes tcpConnectionStatus = _tcpClient.ConnectToServer();
                Logger.PrintLine("Connection Status: " + tcpConnectionStatus);
                // UNSUBSCRIBE carries only HOST and SID, with no callback or lease headers.
                var subscribeRequest = "UNSUBSCRIBE /MediaRenderer/AVTransport/Event HTTP/1.1\r\nHOST: " + playerIP + ":1400\r\nSID: " + paramSid + "\r\n\r\n";
                byte[] subscribeBytes = Encoding.UTF8.GetBytes(subscribeRequest);

                try
                {
                    _tcpClient.ReceiveDataAsync(TCPCallback);
                    _tcpClient.SendData(subscribeBytes, subscribeBytes.Length);

                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine(ex.Message);
                }
            }

            else
            {
                CrestronConsole.PrintLine("Please Enter Favorite URI.");
            }
        }

        /////////////////////////////////////////////////
        public void TCPCallback(TCPClient client, int bytesreceived)
        {
            // Decodes the client's receive buffer as UTF-8 and logs it; nothing else reads the
            // player's reply.
            byte[] buf = client.IncomingDataBuffer;
            string buffer = Encoding.UTF8.GetString(buf, 0, buf.Length);
            Logger.PrintLine("++++++++++++++++++++++++++++++++++++++++");
            Logger.PrintLine("Data Received: " + buffer);
            Logger.PrintLine("++++++++++++++++++++++++++++++++++++++++");

        }

        //TIMERS
        private void subscribeToAVTransportLastChangeTimerCallback(object o)
        {
            // Hourly renewal: SubscribeToAVTransportLastChange rearms this timer, so the cycle
            // continues for as long as WebsocketUrl is set.
            Logger.PrintLine("Subscribe To Group Topology Timer Callback.");
            SubscribeToAVTransportLastChange();

        }

        /// <summary>
        /// Method to receive upnp player messages from player
        /// </summary>
        public void HttpRequestEventHandler(object sender,OnHttpRequestArgs requestArgs)
        {
            // Handles requests on the callback server. Only a NOTIFY whose body contains
            // LastChange and whose path matches this coordinator's xq-encoded name is parsed.
            // Every request with a non-null Request is answered 200 OK with keep-alive off,
            // whether or not it was parsed.
            Logger.PrintLine("Device HTTP Server Request Received.");
            if (requestArgs != null && requestArgs.Request != null)
            {


                Logger.PrintLine("Request Path: " + requestArgs.Request.Path + " --- Coordinator: " + GroupCoordinatorName);


                // The encoding is set before ContentString is read, so the XML body is decoded as
                // UTF-8.
                requestArgs.Request.Encoding = System.Text.Encoding.UTF8;
   

                if (requestArgs.Request.Header.RequestType == "NOTIFY" && requestArgs.Request.ContentString.Contains("LastChange") && requestArgs.Request.Path.Equals("/" + GroupCoordinatorName.Replace(" ", "xq")))
                {
                    Logger.PrintLine("LastChange Found");
                    ParseAVTransportLastChangeMessage(requestArgs.Request.ContentString);
                }

                requestArgs.Response.KeepAlive = false;
                requestArgs.Response.Code = 200;
                requestArgs.Response.ResponseText = "OK";
            }
        }

        /// <summary>
        /// Unwraps three XML layers. The event's property element holds LastChange as escaped text;
        /// that text parses to a document whose InstanceID carries CurrentTrackMetaData in its val
        /// attribute, which is itself a DIDL-Lite document. Only albumArtURI is taken from the
        /// innermost item, and the other now-playing fields are just logged. Each level is
        /// null-checked, and any parse error is logged with the counter.
        /// </summary>
        private void ParseAVTransportLastChangeMessage(string data)
        {
            int counter = 0;
            XNamespace upnp = "urn:schemas-upnp-org:event-1-0";
            XNamespace avt = "urn:schemas-upnp-org:metadata-1-0/AVT/";
            XNamespace av = "urn:schemas-upnp-org:service:AVTransport:1";
            XNamespace dlite = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            XNamespace upnpDlite = "urn:schemas-upnp-org:metadata-1-0/upnp/";
            XNamespace r = "urn:schemas-rinconnetworks-com:metadata-1-0/";
            try
            {
                counter = 1;
                XElement root = XElement.Parse(data);
                counter = 2;
                if (root != null)
                {
                    var property = root.Element(upnp + "property");
                    if (property != null)
                    {
                        // LastChange is looked up without a namespace, unlike the property element
                        // above it.
                        var lastChange = (property.Element("LastChange").Value ?? "");
                        if (lastChange.Length > 0)
                        {

                            var lastChangeRoot = XElement.Parse(lastChange);

                            if (lastChangeRoot != null)
                            {
                                var instanceId = lastChangeRoot.Element(avt + "InstanceID");
                                if (instanceId != null)
                                {
                                    var currentTrackMetaData = instanceId.Element(avt + "CurrentTrackMetaData");
                                    if (currentTrackMetaData != null)
                                    {

                                        if (currentTrackMetaData != null)
                                        {
                                            counter = 3;
                                            var newMetaData = (currentTrackMetaData.Attribute("val").Value ?? "");
                                            counter = 4;
                                            if (newMetaData.Length > 0)
                                            {
                                                counter = 5;
                                                var newXmlData = XElement.Parse(newMetaData);
                                                counter = 6;
                                                if (newXmlData != null)
                                                {
                                                    counter = 7;
                                                    var newItem = newXmlData.Element(dlite + "item");
                                                    if (newItem != null)
                                                    {
                                                        counter = 8;
                                                        if (newItem.Element(upnpDlite + "albumArtURI") != null)
                                                        {
                                                            string url = (string)newItem.Element(upnpDlite + "albumArtURI") ?? "";

                                                            if (!url.StartsWith("http"))
                                                            {
                                                                url = BaseUrl + url;
                                                            }

                                                            Logger.PrintLine(GroupName + " - Received url: " + url);
                                                            Logger.PrintLine(GroupName + " - Current url: " + NowPlayingImageURL);
                                                            // The case-insensitive compare means a URL that
                                                            // differs only in case raises no event. A missing
                                                            // albumArtURI always resets the artwork to the
                                                            // default cover and raises the event.
                                                            if (!url.Equals(NowPlayingImageURL, StringComparison.CurrentCultureIgnoreCase))
                                                            {
                                                                Logger.PrintLine(GroupName + " - Replaced url");
                                                                NowPlayingImageURL = url;
                                                                TriggerPlaybackMetaDataChangeEvent(true);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            NowPlayingImageURL = "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg";
                                                            TriggerPlaybackMetaDataChangeEvent(true);
                                                        }

                                                        if (SystemManager.LoggingEnabled)
                                                        {
                                                            CrestronConsole.PrintLine(GroupName + " - ParseAVTransportLastChangeMessage");
                                                            CrestronConsole.PrintLine(GroupName + " - containerName: " + NowPlayingContainerName);
                                                            CrestronConsole.PrintLine(GroupName + " - providerName: " + NowPlayingProviderName);
                                                            CrestronConsole.PrintLine(GroupName + " - currentTrackName: " + NowPlayingTrackName);
                                                            CrestronConsole.PrintLine(GroupName + " - currentTrackArtist: " + NowPlayingArtist);
                                                            CrestronConsole.PrintLine(GroupName + " - currentTrackLength: " + NowPlayingTrackLengthMilliseconds);
                                                            CrestronConsole.PrintLine(GroupName + " - currentTrackAlbum: " + NowPlayingAlbum);
                                                            CrestronConsole.PrintLine(GroupName + " - currentTrackImageURL: " + NowPlayingImageURL);
                                                            CrestronConsole.PrintLine(GroupName + " - nextTrackName: " + NextItemTrackName);
                                                            CrestronConsole.PrintLine(GroupName + " - nextTrackArtist: " + NextItemArtist);
                                                            CrestronConsole.PrintLine(GroupName + " - nextTrackAlbum: " + NextItemAlbum);
                                                            CrestronConsole.PrintLine(GroupName + " - nextTrackImageURL: " + NextItemImageURL);
                                                            CrestronConsole.PrintLine(GroupName + " - MetaData Updated.");
                                                        }
                                                        counter = 100;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception occured when parsing the UPNP metadata", e);
                CrestronConsole.PrintLine("Exception Data: " + data);
                ErrorLog.Error("Exception Data:  byte1: " + data[0] + ", byte2: " + data[1]);
                ErrorLog.Error("Exception Data: Counter = " + counter);
            }
        }

        /////////////////////////////UPNP STUFF
        void HttpResponseCallback(HttpClientResponse response, HTTP_CALLBACK_ERROR error)
        {
            // Routes each SOAP reply by searching its body for a response element name, and starts
            // the next request. The favorite flows run AddURIToQueue, SetAVTransportURI to the
            // queue, Seek, Play, or else SetAVTransportURI then Play. The info flows run
            // GetMediaInfo or getMediaMetadata, then GetPositionInfo. The first matching Contains
            // wins, unmatched replies are ignored, and a null response is only logged.
            Logger.PrintLine("Http Callback error code: " + error);

            if (response != null)
            {
                Logger.PrintLine("");
                Logger.PrintLine("HttpResponse Callback.");
                Logger.PrintLine("Status: " + error.ToString());
                response.Encoding = System.Text.Encoding.UTF8;

                if (response.ContentString.Contains("AddURIToQueueResponse"))
                {
                    Logger.PrintLine("AddURIToQueueResponse: " + response.ContentString);

                    Logger.PrintLine("");
                    Logger.PrintLine("Sending Seek Transport...");
                    // Takes the text between the FirstTrackNumberEnqueued tags. The opening tag is
                    // 26 characters long, so for a reply containing
                    // <FirstTrackNumberEnqueued>5</FirstTrackNumberEnqueued>, pFrom lands on the 5
                    // and the substring is 5, the queue position later passed to Seek.
                    int precedingLength = "<FirstTrackNumberEnqueued>".Length;
                    int pFrom = response.ContentString.IndexOf("<FirstTrackNumberEnqueued>") + precedingLength;
                    int pTo = response.ContentString.IndexOf("</FirstTrackNumberEnqueued>");
                    _favoriteTarget = response.ContentString.Substring(pFrom, pTo - pFrom);
                    Logger.PrintLine(_favoriteTarget);
                    SetAVTransportURItoPlayerQueue();

                }

                else if (response.ContentString.Contains("SetAVTransportURIResponse"))
                {
                    Logger.PrintLine("");
                    // The same SetAVTransportURIResponse ends both favorite flows; the flag set in
                    // PlayFavorite decides whether to seek to the stored track number before
                    // playing.
                    if (_favoriteIsPlaylistOrAlbum)
                    {
                        Logger.PrintLine("Sending Seek Transport...");
                        SendSeekTransport(_favoriteTarget);
                    }
                    else
                    {
                        Logger.PrintLine("Calling Play...");
                        CallAVTransportPlay();
                    }
                }

                else if (response.ContentString.Contains("GetPositionInfoResponse"))
                {
                    ParseGetPositionInfoMessage(response.ContentString);

                }

                else if (response.ContentString.Contains("getMediaMetadataResponse"))
                {
                    ParseGetMediaMetadataInfoMessage(response.ContentString);
                }

                else if (response.ContentString.Contains("GetMediaInfoResponse"))
                {
                    ParseGetMediaInfoMessage(response.ContentString);
                }

                else if (response.ContentString.Contains("SeekResponse"))
                {
                    Logger.PrintLine("");
                    Logger.PrintLine("Calling Play...");
                    CallAVTransportPlay();

                }

                else
                {

                }
            }
            else
            {
                Logger.PrintLine("DeviceDriver: Error occured when receiving a http response");
            }

        }

        /// <summary>
        /// Returns temp unchanged, or an empty string after writing an error-log entry naming
        /// tagName when temp is null.
        /// </summary>
        private string ValidateStringValue(string temp, string tagName)
        {
            string output = "";
            if (temp != null)
                output = temp;
            else
                ErrorLog.Error(tagName + " tag not found while parsing product information");
            return output;
        }

        /// <summary>
        /// Reads TrackMetaData, escaped DIDL-Lite text, and TrackDuration from a GetPositionInfo
        /// reply to fill the artist, album and length fields. It then raises
        /// PlaybackMetaDataChangeEvent whenever parsing does not throw, even if the expected
        /// elements were missing. Values taken from streamContent, when present, are applied after
        /// those from creator and album and so replace them.
        /// </summary>
        internal void ParseGetPositionInfoMessage(string data)
        {
            string title = "";
            string streamContent = "";
            string trackTime = "";
            int counter = 0;
            XNamespace soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace avt = "urn:schemas-upnp-org:service:AVTransport:1";
            XNamespace dlite = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            XNamespace upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
            XNamespace r = "urn:schemas-rinconnetworks-com:metadata-1-0/";
            try
            {
                counter = 1;
                XElement root = XElement.Parse(data);
                counter = 2;
                if (root != null)
                {
                    counter = 3;
                    var body = root.Element(soapNS + "Body");
                    counter = 4;
                    if (body != null)
                    {
                        counter = 5;
                        var getPositionInfoResponse = body.Element(avt + "GetPositionInfoResponse");
                        counter = 6;
                        if (getPositionInfoResponse != null)
                        {
                            counter = 7;
                            if (getPositionInfoResponse.Element("TrackMetaData") != null)
                            {
                                counter = 8;
                                string xmlData = getPositionInfoResponse.Element("TrackMetaData").Value ?? "";
                                counter = 9;
                                // Empty text and the value NOT_IMPLEMENTED both skip parsing of
                                // the track metadata.
                                if (xmlData.Length > 0 && !xmlData.Equals("NOT_IMPLEMENTED", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    counter = 10;
                                    var xmlRoot = XElement.Parse(xmlData);
                                    counter = 11;
                                    if (xmlRoot != null)
                                    {
                                        counter = 12;
                                        var item = xmlRoot.Element(dlite + "item");
                                        counter = 13;
                                        if (item != null)
                                        {
                                            counter = 14;
                                            if (item.Element(r + "streamContent") != null)
                                            {
                                                counter = 14001;
                                                streamContent = (string)item.Element(r + "streamContent") ?? "";
                                                counter = 14002;
                                            }

                                            // Buffering and connecting placeholders skip the
                                            // creator and album updates, so transient text does
                                            // not replace the current names.
                                            if (!title.Equals("ZPSTR_BUFFERING", StringComparison.CurrentCultureIgnoreCase) && !streamContent.Equals("ZPSTR_BUFFERING", StringComparison.CurrentCultureIgnoreCase) &&
                                                !title.Equals("ZPSTR_CONNECTING", StringComparison.CurrentCultureIgnoreCase) && !streamContent.Equals("ZPSTR_CONNECTING", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                counter = 15;
                                                if (!NowPlayingProviderName.Equals("Pandora", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    if (NowPlayingTrackName == null || NowPlayingTrackName.Length == 0)
                                                        NowPlayingTrackName = title;
                                                }

                                                counter = 16;
                                                if (item.Element(dc + "creator") != null)
                                                    NowPlayingArtist = (string)item.Element(dc + "creator") ?? "";
                                                else
                                                    NowPlayingArtist = "";

                                                if (item.Element(upnp + "album") != null)
                                                    NowPlayingAlbum = (string)item.Element(upnp + "album") ?? "";
                                                else
                                                    NowPlayingAlbum = "";
                                            }

                                            counter = 17;
                                            // streamContent holds pipe-separated sections; when
                                            // neither marker is present, the whole string goes to
                                            // NowPlayingArtist.
                                            if (streamContent.Length > 0)
                                            {
                                                counter = 17001;
                                                int from;
                                                int to;
                                                if (streamContent.Contains("|TITLE"))
                                                {
                                                    // 6 is the length of |TITLE, so from starts just
                                                    // after the marker and to is the next pipe or the
                                                    // end of the string. For |TITLE Song|ARTIST Band,
                                                    // the substring is " Song", which is trimmed to
                                                    // Song. The ARTIST block below uses 7 in the same
                                                    // way.
                                                    from = streamContent.IndexOf("|TITLE") + 6;
                                                    to = streamContent.IndexOf('|', from);
                                                    if (to < 0)
                                                        to = streamContent.Length;
                                                    string temp = streamContent.Substring(from, to - from);
                                                    temp = temp.Trim();
                                                    NowPlayingArtist = temp;
                                                }
                                                if (streamContent.Contains("|ARTIST"))
                                                {
                                                    from = streamContent.IndexOf("|ARTIST") + 7;
                                                    to = streamContent.IndexOf('|', from);
                                                    if (to < 0)
                                                        to = streamContent.Length;
                                                    string temp = streamContent.Substring(from, to - from);
                                                    temp = temp.Trim();
                                                    NowPlayingAlbum = temp;
                                                }
                                                if (!streamContent.Contains("|TITLE") && !streamContent.Contains("|ARTIST"))
                                                {
                                                    NowPlayingArtist = streamContent;
                                                }
                                                counter = 17002;
                                            }

                                            counter = 18;
                                            if (getPositionInfoResponse.Element("TrackDuration") != null && !((string)getPositionInfoResponse.Element("TrackDuration")).Equals("NOT_IMPLEMENTED", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                counter = 19;
                                                trackTime = (string)getPositionInfoResponse.Element("TrackDuration") ?? "0:00:00";
                                                if (trackTime != null && trackTime.Length > 0)
                                                {
                                                    // TrackDuration is parsed as H:mm:ss with the
                                                    // invariant culture and converted to milliseconds,
                                                    // so 0:03:25 gives (0*3600 + 3*60 + 25) * 1000 =
                                                    // 205000. A duration of 24 hours or more does not
                                                    // fit the hour field and throws, which ends in the
                                                    // catch block.
                                                    var tempTime = DateTime.ParseExact(trackTime, "H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                                    NowPlayingTrackLengthMilliseconds = (tempTime.Hour * 3600 + tempTime.Minute * 60 + tempTime.Second) * 1000;
                                                }
                                            }

                                            if (SystemManager.LoggingEnabled)
                                            {
                                                CrestronConsole.PrintLine(GroupName + " - ParseGetPositionInfoMessage");
                                                CrestronConsole.PrintLine(GroupName + " - containerName: " + NowPlayingContainerName);
                                                CrestronConsole.PrintLine(GroupName + " - providerName: " + NowPlayingProviderName);
                                                CrestronConsole.PrintLine(GroupName + " - currentTrackName: " + NowPlayingTrackName);
                                                CrestronConsole.PrintLine(GroupName + " - currentTrackArtist: " + NowPlayingArtist);
                                                CrestronConsole.PrintLine(GroupName + " - currentTrackLength: " + NowPlayingTrackLengthMilliseconds);
                                                CrestronConsole.PrintLine(GroupName + " - currentTrackAlbum: " + NowPlayingAlbum);
                                                CrestronConsole.PrintLine(GroupName + " - currentTrackImageURL: " + NowPlayingImageURL);
                                                CrestronConsole.PrintLine(GroupName + " - nextTrackName: " + NextItemTrackName);
                                                CrestronConsole.PrintLine(GroupName + " - nextTrackArtist: " + NextItemArtist);
                                                CrestronConsole.PrintLine(GroupName + " - nextTrackAlbum: " + NextItemAlbum);
                                                CrestronConsole.PrintLine(GroupName + " - nextTrackImageURL: " + NextItemImageURL);
                                                CrestronConsole.PrintLine(GroupName + " - MetaData Updated.");
                                            }
                                            counter = 100;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Raised after any parse that did not throw, including replies that had no usable
                // metadata.
                TriggerPlaybackMetaDataChangeEvent(true);
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception occured when parsing the UPNP metadata", e);
                CrestronConsole.PrintLine("Exception Data: " + data);
                ErrorLog.Error("Exception Data: Counter: " + counter);
            }

        }

        /// <summary>
        /// Takes the title from CurrentURIMetaData in a GetMediaInfo reply and decides what it
        /// stands for: a TV input that clears the other fields, a station name stored as
        /// NowPlayingGenre for one provider's streams, or otherwise the track name. When the
        /// response element is found and nothing throws, GetPositionInfo follows as the next step
        /// of the refresh.
        /// </summary>
        internal void ParseGetMediaInfoMessage(string data)
        {
            bool pandora = false;
            // The provider check searches the whole raw reply text, not a parsed field.
            if (data.Contains("pndrradio"))
                pandora = true;
            XNamespace soapNS = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace avt = "urn:schemas-upnp-org:service:AVTransport:1";
            XNamespace dlite = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            XNamespace upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
            XNamespace r = "urn:schemas-rinconnetworks-com:metadata-1-0/";
            try
            {
                XElement root = XElement.Parse(data);
                if (root != null)
                {
                    var body = root.Element(soapNS + "Body");
                    var getMediaInfoResponse = body.Element(avt + "GetMediaInfoResponse");
                    if (getMediaInfoResponse != null)
                    {
                        string currentURI = getMediaInfoResponse.Element("CurrentURI").Value ?? "";
                        string currentURIMetaData = "";
                        if (getMediaInfoResponse.Element("CurrentURIMetaData") != null)
                            currentURIMetaData = getMediaInfoResponse.Element("CurrentURIMetaData").Value ?? "";
                        if (currentURIMetaData.Length > 0 && !currentURIMetaData.Equals("NOT_IMPLEMENTED", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var xmlRoot = XElement.Parse(currentURIMetaData);
                            var item = xmlRoot.Element(dlite + "item");
                            if (item != null)
                            {
                                if (item.Element(dc + "title") != null)
                                {
                                    var temp = (string)item.Element(dc + "title") ?? "";
                                    // A title containing this marker is shown as TV, with default
                                    // artwork and all other text cleared.
                                    if (temp.Contains("RINCON"))
                                    {
                                        NowPlayingTrackName = "TV";
                                        NowPlayingArtist = "";
                                        NowPlayingAlbum = "";
                                        NowPlayingGenre = "";
                                        NowPlayingContainerName = "";
                                        NowPlayingImageURL = "http://" + SystemManager.ControllerIpAddress + "/Default_Cover_Art.jpg";
                                    }
                                    else if (pandora)
                                    {
                                        NowPlayingGenre = temp;
                                    }
                                    else
                                    {
                                        NowPlayingTrackName = temp;
                                        NowPlayingGenre = "";
                                    }

                                }
                            }
                        }
                        GetPositionInfo();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception occured when parsing the UPNP metadata", e);
                CrestronConsole.PrintLine("Data: " + data);
            }
        }

        /// <summary>
        /// Reads the title from the external service's getMediaMetadataResult into
        /// NowPlayingTrackName and then chains GetPositionInfo, like the GetMediaInfo parser. The
        /// name is cleared when the title is absent, but it changes only when the full chain of
        /// expected elements exists.
        /// </summary>
        internal void ParseGetMediaMetadataInfoMessage(string data)
        {
            string title = "";
            string imageURL = "";
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace sns = "http://www.welratra.com/Services/1.1";
            XNamespace av = "urn:schemas-upnp-org:service:AVTransport:1";
            XNamespace dlite = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            XNamespace upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
            XNamespace r = "urn:schemas-rinconnetworks-com:metadata-1-0/";
            try
            {
                XElement root = XElement.Parse(data);
                if (root != null)
                {
                    var body = root.Element(soap + "Body");
                    if (body != null)
                    {
                        var getMediaMetadataResponse = body.Element(sns + "getMediaMetadataResponse");
                        if (getMediaMetadataResponse != null)
                        {
                            var getMediaMetadataResult = getMediaMetadataResponse.Element(sns + "getMediaMetadataResult");
                            if (getMediaMetadataResult != null)
                            {
                                if (getMediaMetadataResult.Element(sns + "title") != null)
                                    title = (string)getMediaMetadataResult.Element(sns + "title") ?? "";
                                var streamMetadata = getMediaMetadataResult.Element(sns + "streamMetadata");
                                if (streamMetadata != null)
                                {
                                    if (streamMetadata.Element(sns + "logo") != null)
                                        imageURL = (string)streamMetadata.Element(sns + "logo") ?? "";
                                }
                                if (title.Length > 0)
                                    NowPlayingTrackName = title;
                                else
                                    NowPlayingTrackName = "";

                                if (SystemManager.LoggingEnabled)
                                {
                                    CrestronConsole.PrintLine(GroupName + " - ParseGetMediaMetadataInfoMessage");
                                    CrestronConsole.PrintLine(GroupName + " - containerName: " + NowPlayingContainerName);
                                    CrestronConsole.PrintLine(GroupName + " - providerName: " + NowPlayingProviderName);
                                    CrestronConsole.PrintLine(GroupName + " - currentTrackName: " + NowPlayingTrackName);
                                    CrestronConsole.PrintLine(GroupName + " - currentTrackArtist: " + NowPlayingArtist);
                                    CrestronConsole.PrintLine(GroupName + " - currentTrackLength: " + NowPlayingTrackLengthMilliseconds);
                                    CrestronConsole.PrintLine(GroupName + " - currentTrackAlbum: " + NowPlayingAlbum);
                                    CrestronConsole.PrintLine(GroupName + " - currentTrackImageURL: " + NowPlayingImageURL);
                                    CrestronConsole.PrintLine(GroupName + " - nextTrackName: " + NextItemTrackName);
                                    CrestronConsole.PrintLine(GroupName + " - nextTrackArtist: " + NextItemArtist);
                                    CrestronConsole.PrintLine(GroupName + " - nextTrackAlbum: " + NextItemAlbum);
                                    CrestronConsole.PrintLine(GroupName + " - nextTrackImageURL: " + NextItemImageURL);
                                    CrestronConsole.PrintLine(GroupName + " - MetaData Updated.");
                                }
                            }
                        }
                    }
                }
                GetPositionInfo();
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception occured when parsing the UPNP metadata", e);
                CrestronConsole.PrintLine("Data: " + data);
            }
        }

        //LOCAL METHODS 
        //////////////////////////////////////////////////////////////////////

        public static string HtmlEncode(string s)
        {
            // Escapes text for XML element content: &, <, > and double quotes become named
            // entities, and every character above 159 becomes a decimal reference, so é (233)
            // becomes &#233;. Characters up to 159, including the apostrophe, pass through
            // unchanged, and null returns null.
            if (s == null)
                return null;

            StringBuilder output = new StringBuilder();

            foreach (char c in s)
            {
                switch (c)
                {
                    // Working one character at a time means an existing &amp; becomes &amp;amp;,
                    // so input must not already be escaped.
                    case '&':
                        output.Append("&amp;");
                        break;
                    case '>':
                        output.Append("&gt;");
                        break;
                    case '<':
                        output.Append("&lt;");
                        break;
                    case '"':
                        output.Append("&quot;");
                        break;
                    default:
                        // The comparison is made per UTF-16 code unit, so a character outside the
                        // basic plane becomes two references, one for each surrogate.
                        if (c > 159)
                        {
                            output.Append("&#");
                            output.Append(((int)c).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            output.Append(";");
                        }
                        else
                        {
                            output.Append(c);
                        }
                        break;
                }
            }
            return output.ToString();
        }
    }
}
