/*
 * Manages one group's secure WebSocket to a speaker device. Connect sets the URL, subprotocol and
 * extra headers, opens the socket, starts async receiving and, when a driver is attached, asks it
 * for volume, playback and metadata subscriptions. Each received frame is decoded and handed to
 * DataManager, and the next receive is then armed. A close frame raises the failure event, starts
 * the five-second subscribe timer and disconnects. When that timer fires, another static group's
 * URL is passed to SystemManager for a new subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Crestron.SimplSharp;

using Crestron.SimplSharp.CrestronWebSocketClient;            // For Client
using Newtonsoft.Json.Linq;

namespace CallaTo
{
    /// <summary>
    /// One instance serves one group, named by GroupName, which prefixes its log lines and is
    /// excluded when another coordinator is chosen.
    /// </summary>
    public class WebSocketConnection
    {
        public WebSocketClient WebSocket;
        /// <summary>
        /// Must be set before the first frame arrives, because ReceiveCallback passes every
        /// non-close message to it.
        /// </summary>
        public DeviceDataManager DataManager;
        public string GroupName;

        /// <summary>
        /// Both timers are built with Timeout.Infinite, so neither fires until Reset gives it a due
        /// time.
        /// </summary>
        CTimer _reconnectTimer;
        CTimer _subscribeTimer;

        internal event EventHandler WebsockectConnectionFailedEvent ;

        /// <summary>
        /// Only Send changes this counter, and only on the SOCKET_SEND_FAILED result; the code
        /// shown never resets it.
        /// </summary>
        private int ReceivedErrorsCount = 0;

        /// <summary>
        /// If this is null, Connect still opens the socket but sends no subscription requests.
        /// </summary>
        internal DeviceDriver AssociatedDeviceDriver = null;

        public WebSocketConnection()
        {
            WebSocket = new WebSocketClient();
            WebSocket.ReceiveCallBack = this.ReceiveCallback;
            WebSocket.SSL = true;

            _reconnectTimer = new CTimer(this.ReconnectTimerCallback, Timeout.Infinite);
            _subscribeTimer = new CTimer(this.SubscribeTimerCallback, Timeout.Infinite);
        }


        internal void DisconnectAsync()
        {
            if (WebSocket == null)
                return;
            // Sends the disconnect request without waiting; the result code is only logged.
            WebSocketClient.WEBSOCKET_RESULT_CODES returncode = WebSocket.DisconnectAsync("notUsed");

            Logger.PrintLine("DisconnectAsync return code: " + returncode);

        }

        public bool Connect(string url)
        {

            bool returnValue = false;

            try
            {
                // A null or empty URL leaves the socket untouched and Connect returns false.
                if (!String.IsNullOrEmpty(url))
                {
                    Logger.PrintLine(GroupName + " - Connecting...");
                    //We want to set the URL of our socket client to the given URL
                    WebSocket.URL = url;


                    //Determine if the web socket should be kept alive on the server side.
                    WebSocket.KeepAlive = false;

                    // The web socket secure protocol is the name of the application protocol layered above the Web socket layer. This makes it so
                    // Endpoints understand what type of subprotocol is being sent via Websocket packets. Both endpoints should understand this subprotocol otherwise 
                    // It won't work.
                    WebSocket.Protocol = "v1.api.smartspeaker.audio";

                    // Two header lines are joined with CRLF and appended to the handshake request.
                    WebSocket.AddOnHeader = "Sec-WebSocket-Extensions: permessage-deflate; client_max_window_bits\r\n" + "X-Welratra-Api-Key: YOUR_API_KEY";

                    Logger.PrintLine(GroupName + " - Websocket URL: "+WebSocket.URL);

                    //We want to connect to the Endpoint Specified.
                    WebSocketClient.WEBSOCKET_RESULT_CODES connectionResult = WebSocket.ConnectEx();

                    Logger.PrintLine(GroupName + " - Connect result: " + connectionResult);

                    // ALREADY_CONNECTED counts as success, so calling Connect again re-arms
                    // receive and sends the subscriptions again.
                    if ((connectionResult == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS) || (connectionResult == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ALREADY_CONNECTED))
                    {
                        // Receive is armed before subscribing so that replies to the subscription
                        // requests reach ReceiveCallback.
                        WebSocket.ReceiveAsync();

                        if (AssociatedDeviceDriver != null)
                        {
                            AssociatedDeviceDriver.SubscribeToGroupVolume();
                            AssociatedDeviceDriver.SubscribeToPlayback();
                            AssociatedDeviceDriver.SubscribeToPlaybackMetadata();
                        }

                        returnValue = true;

                    }
                    if (connectionResult == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_CONNECTION_FAILED)
                    {
                        Logger.PrintLine("Connect Method - Connection failed");
                    }
                }
                else
                {
                    Logger.PrintLine(GroupName + " - Please Enter URL.");

                }
            }
            catch (ArgumentException e)
            {
                CrestronConsole.PrintLine(GroupName + " - Argument Exception: " + e.Message);
            }
            catch (Exception exc)
            {
                ErrorLog.Exception("Error Log \r\n" , exc);
            }
            // Returns false on an empty URL, on any other connect result, or after a caught
            // exception.
            return returnValue;
        }

        public void Send(string message)
        {
            WebSocketClient.WEBSOCKET_RESULT_CODES returncode;
            WebSocketClient.WEBSOCKET_PACKET_TYPES MessageType = WebSocketClient.WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_TEXT;

        
            // Uses the platform default encoding; the length passed to Send is the byte count, not
            // the character count.
            byte[] bytesToSend = System.Text.Encoding.Default.GetBytes(message);
            returncode = WebSocket.Send(bytesToSend, (uint)bytesToSend.Length, MessageType);

            // Other failure codes are not counted; they only appear in the log line below.
            if (returncode == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_SEND_FAILED)
            {
                ReceivedErrorsCount++;
                if (ReceivedErrorsCount > 3)
                {

                }
            }

            Logger.PrintLine(GroupName + " - Send Result: " + returncode + " - Error Count: " + ReceivedErrorsCount);
        }

        /// <summary>
        /// Invoked by the client once per armed receive, with the frame's bytes and type.
        /// </summary>
        public int ReceiveCallback(byte[] data, uint datalen, WebSocketClient.WEBSOCKET_PACKET_TYPES opcode, WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {

            if (opcode != WebSocketClient.WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_CLOSE)
            {
                // Decodes the whole buffer as UTF-8 before the text is parsed by DataManager.
                string encodedReceivedBuffer = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                DataManager.HandleIncomingMessage(encodedReceivedBuffer);
                // Each armed receive delivers one frame, so without re-arming here no further
                // messages would arrive.
                WebSocketClient.WEBSOCKET_RESULT_CODES returnCode = WebSocket.ReceiveAsync();



                return 0;
            }

            else if (opcode == WebSocketClient.WEBSOCKET_PACKET_TYPES.WEBSOCKET_PACKET_TYPE_CLOSE)
            {
                CrestronConsole.PrintLine(GroupName + " - Welratra Device Closed Connection. Attempt To Reconnect After 5 Seconds.");
                ErrorLog.Error(GroupName + " - Welratra Device Closed Connection.");
                // The null check skips raising the event when nothing has subscribed to it.
                if (WebsockectConnectionFailedEvent != null)
                    WebsockectConnectionFailedEvent(this, new EventArgs());

                // Resetting with 5000 ms runs SubscribeTimerCallback once after five seconds; the
                // reconnect timer is not started here.
                _subscribeTimer.Reset(5000);
                // Disconnects only after the event is raised and the timer is armed.
                DisconnectAsync();


                return 0;
            }

            else
            {

                CrestronConsole.PrintLine(GroupName + " - Welratra Device Closed Connection. Attempt To Reconnect After 5 Seconds.");
                ErrorLog.Error(GroupName + " - Welratra Device Closed Connection.");
                if (WebsockectConnectionFailedEvent != null)
                    WebsockectConnectionFailedEvent(this, new EventArgs());

                _subscribeTimer.Reset(5000);
                return -18;
                
            }


        }

        void ReconnectTimerCallback(object notused)
        {
            Logger.PrintLine(GroupName + " - Attempting To Reconnect...");
            this.Connect(WebSocket.URL);
        }

        void SubscribeTimerCallback(object notused)
        {
            DeviceControl NewGroupCoordinator;

            Logger.PrintLine("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            Logger.PrintLine("+++++++++++++++++++++++++++SubscribeTimerCallback+++++++++++++++++++++++++++++++++++");
            Logger.PrintLine("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            // Starts from this group's own control and is replaced in the loop when another group
            // exists.
            NewGroupCoordinator = SystemManager.GetStaticGroupDeviceControl(this.GroupName);

            // Have to iterate through dictionary to get my new coordinator due to the structure of the of the dictionary.
            if (SystemManager.StaticGroupDictionary != null && SystemManager.StaticGroupDictionary.Count > 1)
            {
                // With three groups, the loop ends holding the last non-own entry in dictionary
                // enumeration order, and that entry becomes the new coordinator.
                foreach (KeyValuePair<string, DeviceControl> g in SystemManager.StaticGroupDictionary.Where(g => g.Key != GroupName))
                {
                    NewGroupCoordinator = g.Value;
                }


                Logger.PrintLine("Subscribing To Group Topolgy On: " + NewGroupCoordinator.deviceDriverInstance.GroupCoordinatorName);
                // The subscription uses the chosen group driver's WebSocket URL, not this
                // connection's URL.
                SystemManager.GetNewSubscription(NewGroupCoordinator.deviceDriverInstance.WebsocketUrl);
            }

        }






    }
}
