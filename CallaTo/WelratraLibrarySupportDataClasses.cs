using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CallaTo
{
    /// <summary>
    /// Uri - Track location
    /// MetaData - Track Metadata
    /// trackType = 0 (Audio Track), 1 (Audio Broadcast), 2 (Audiobook), 3 (Playlist).
    /// </summary>
    public class WelratraTrack
    {
        private string _itemUri;
        private string _itemMetaData;
        private eTrackType _itemType;

        public string Uri
        {
            get { return _itemUri; }
            set { _itemUri = value; }
        }

        public string MetaData
        {
            get { return _itemMetaData; }
            set { _itemMetaData = value; }
        }

        public eTrackType TrackType
        {
            get { return _itemType; }
            set { _itemType = value; }
        }
    }

    /// <summary>
    /// Title, Artist, Album, Description and AlbumArtURI of a favorite, as its DIDL-Lite metadata gives them.
    /// </summary>
    public class WelratraDIDL
    {
        private string _title;
        private string _artist;
        private string _album;
        private string _description;
        private string _albumArtURI;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }

        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string AlbumArtURI
        {
            get { return _albumArtURI; }
            set { _albumArtURI = value; }
        }
    }

    public class DeviceDataManager
    {
        public string GroupName;
        public WebSocketConnection Connection;
        public DeviceDriver DeviceInstance;

        public Queue<MessageRequestStructure> SendQueue = new Queue<MessageRequestStructure>();
        private DelegateResponseCallback ResponseCallback;
        private CCriticalSection _sendQueueLock = new CCriticalSection();
        private CTimer _queueTimer;
        private bool resend = false;

        public void SetConnection(WebSocketConnection connection)
        {
            Connection = connection;
            _queueTimer = new CTimer(QueueTimerCallback, Timeout.Infinite);
        }

        //After one-half second without a response, resend the first item of the message queue once.
        //If it expires again, drop that item and send the next one, if any.
        private void QueueTimerCallback(object notused)
        {
            Logger.PrintLine(GroupName + " - DataManager. Timer Expired. Send Next Message From Queue.");

            //Lets attempt to go through with a resend anytime we expire, instead of dropping the message. keep one copy in queue, and ask for resend

            if (resend)
            {
                try
                {
                    _sendQueueLock.Enter();
                    if (SendQueue.Count > 0)
                        SendQueue.Dequeue();
                    resend = false;
                }
                finally
                {
                    _sendQueueLock.Leave();
                }
            }
            else
                resend = true;

            QueueHandler(resend);
        }
        //When requested, let's clear out the whole Device Queue and start new
        internal void ClearCommandQueue()
        {
            try
            {
                _sendQueueLock.Enter();
                SendQueue.Clear();
            }
            finally
            {
                _sendQueueLock.Leave();
            }
        }

        //Handles the outgoing Request Queue.
        public void QueueHandler(bool paramResend)
        {
            bool send = false;
            MessageRequestStructure withdrawn = null;

            try
            {
                _sendQueueLock.Enter();
                if (SendQueue.Count > 0)
                {
                    withdrawn = SendQueue.Peek();
                    ResponseCallback = withdrawn.ResponseCallback;
                    send = true;
                }
            }
            finally
            {
                _sendQueueLock.Leave();
            }

            try
            {
                if (send && withdrawn != null) //checking to see if withdrawn is empty here makes sure we do not enqueue an empty response callback when there is nothing in the queue to send
                {
                    if (!paramResend)
                        resend = false;

                    _queueTimer.Reset(500); //some wait time, then if there is no timely response - worry about the next command in the queue
                    Connection.Send(withdrawn.Command);
                    Logger.PrintLine(GroupName + " - DataManager. Sent Message From Queue.");
                }
            }
            catch (Exception e)
            {
                ErrorLog.Notice(GroupName + " - Did Not Send Message From Queue. Error: " + e);
            }
        }
        //Any command arriving at this point puts a command into the outgoing queue. if it is the only command in the queue, it attempts to send immediately by calling the queuehandler
        public void HandleOutgoingMessage(MessageRequestStructure outgoing)
        {
            Logger.PrintLine(GroupName + " - DataManager. Adding Message To Queue.");

            try
            {
                _sendQueueLock.Enter();
                if (SendQueue.Count < 1)
                {
                    SendQueue.Enqueue(outgoing);
                    QueueHandler(false); //this will send the first item in the queue if it is the only one
                }
                else
                {
                    SendQueue.Enqueue(outgoing); //drop the whole thing into the queue for later processing
                }
            }
            finally
            {
                _sendQueueLock.Leave();
            }

        }
        //Handles incoming messages and feeds them to the appropriate auditor
        public void HandleIncomingMessage(string incoming)
        {
            int Counter = 0;
            try
            {
                Logger.PrintLine(GroupName + " - DataManager. Handling Incoming Message...");
                var parsedArray = JArray.Parse(incoming);
                Counter = 1;
                var parsedObject = JObject.Parse(parsedArray[0].ToString());

                Counter = 2;
                var response = parsedObject["response"];
                Counter = 3;
                var type = parsedObject["type"];
                Counter = 4;

                if (response != null && type != null){ //this is definitely a command received in direct response to a message sent with a valid commandID
                    Logger.PrintLine(GroupName + " - DataManager. Incoming Message Was A Repsonse.");
                    Counter = 5;
                    _queueTimer.Stop(); //the device responded to the request - so cancel the timer that we are supposed to workl next command in the queue, and let the queue handler do that after we finish parsing this response
                    //then - check if the "type" is a globalerror, if it is - call global error handler - else, proceed:
                    if (type.ToString() == "globalError")
                    {
                        if ((DeviceInstance != null))
                            DeviceInstance.ResponseHandler(incoming);
                    }
                    else{
                        Counter = 8;
                        ResponseCallback(incoming);
                    }
                    Counter = 9;
                    try
                    {
                        _sendQueueLock.Enter();
                        if (SendQueue.Count > 0)
                        {
                            SendQueue.Dequeue();
                            //We just ate a response for *something* aka. we have to get rid of the ABILITY to receive that response from the system, so we have to dequeue it first, and then we can handle the response
                            QueueHandler(false); //after the current response is handled, lets go send off the next command in the queue
                        }
                    }
                    finally
                    {
                        _sendQueueLock.Leave();
                    }
                    Counter = 10;
                }else{
                    Logger.PrintLine(GroupName + " - DataManager. Incoming Message Was An Event.");
                    Logger.PrintLine(GroupName + " - DataManager. Incoming: GroupName: " + GroupName + "," + SystemManager.ContainsStaticGroupName(GroupName));               
                    Counter = 11;
                    if (DeviceInstance != null)
                        DeviceInstance.ResponseHandler(incoming);
                }
                Counter = 14;
            }
            catch (Exception e)
            {
                ErrorLog.Exception("Exception received when parsing API event data", e);
                Logger.PrintLine(GroupName + "Counter: " + Counter + "Ex:\n" + incoming);
            }
        }
      }
}
