/*
 * Plain data holders shared across the program, plus one parser. DeviceControl bundles a driver, a
 * web socket connection and a data manager. MessageRequestStructure pairs a command string with a
 * response callback. WelratraItem.Parse turns a DIDL-Lite XML string into a list of items, each
 * holding a track (URI, raw metadata, track type) and its display fields. WelratraGroup collects
 * the details of a group and its players. MenuClass, TextLinesClass and MediaPlayerClass hold
 * menus of text lines keyed by integer ID.
 */
using System;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronXmlLinq;

namespace CallaTo
{
    public class SystemStorageStructures

    {
        public SystemStorageStructures() {
        }
    }
    #region DeviceConstructs

    /// <summary>
    /// Groups the three objects that together serve one device, so they can be passed around as a
    /// unit.
    /// </summary>
    public class DeviceControl
    {
        public DeviceDriver deviceDriverInstance;
        public WebSocketConnection deviceConnectionInstance;
        public  DeviceDataManager deviceDataManagerInstance;
    }

    /// <summary>
    /// Keeps the text of a command and the delegate for its reply together in one object.
    /// </summary>
    public class MessageRequestStructure
    {
        public DelegateResponseCallback ResponseCallback;
        public string Command;

        public MessageRequestStructure(DelegateResponseCallback callback, string request)
        {
            ResponseCallback = callback;
            Command = request;
        }
    }
    #endregion



    #region System General Constructs
    /// <summary>
    /// Pairs a browse command with the touchscreen that asked for it.
    /// </summary>
    public class browseRequest
    {
        public string command;
        public ITouchscreen requestor;
    }
    public class WelratraPlayer
    {
        private string _playerName;
        public string PlayerName
        {
            get { return _playerName; }

            set
            {
                _playerName = value;
            }
        }

        private string _uuid;

        public string UUID
        {
            get { return _uuid; }
            set
            {
                _uuid = value;
            }
        }

        private string _location;

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
            }
        }

        private string _coordinatorName;

        public string CoordinatorName
        {
            get { return _coordinatorName; }
            set
            {
                _coordinatorName = value;
            }
        }

    }

    public class WelratraItem
    {
        private WelratraTrack _track;

        public virtual WelratraTrack Track
        {
            get { return _track; }
            set { _track = value; }
        }

        private WelratraDIDL _DIDL;

        public virtual WelratraDIDL DIDL
        {
            get { return _DIDL; }
            set { _DIDL = value; }
        }


        /// <summary>
        /// The outer XML is parsed outside any try block, so malformed input throws to the caller.
        /// Only direct children of the root are scanned for item elements, and input with none
        /// yields an empty list rather than null.
        /// </summary>
        public static IList<WelratraItem> Parse(string xmlString)
        {
            XElement e = XElement.Parse(xmlString);

            XNamespace xmlns_didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
            XNamespace xmlns_dc = "http://purl.org/dc/elements/1.1/";
            XNamespace xmlns_upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
            XNamespace xmlns_r = "urn:schemas-rinconnetworks-com:metadata-1-0/";

        // Get the item elements

            IEnumerable<XElement> itemElements = e.Elements(xmlns_didl + "item");

            List<WelratraItem> listOfItems = new List<WelratraItem>();
            foreach (XElement elem in itemElements)
            {

                WelratraTrack track = new WelratraTrack();
            // The explicit string cast gives null for a missing element instead of throwing, so an
            // absent res or resMD leaves Uri or MetaData null.
            track.Uri = (string)elem.Element(xmlns_didl + "res");
            track.MetaData = (string)elem.Element(xmlns_r + "resMD");

                // Unescape the metadata
                try 
                {
                    // resMD carries a second XML document as text, which the string cast has
                    // already unescaped, so it is parsed here on its own. A null MetaData, a
                    // missing inner item or a missing class element all throw and end up in the
                    // catch below.
                    XElement metarootElem = XElement.Parse(track.MetaData);
                    XElement metaElem = metarootElem.Element(xmlns_didl + "item");

                    string strTrackClass = metaElem.Element(xmlns_upnp + "class").Value;
                    // Maps the class string to a track type. For example, a class ending in
                    // audioBroadcast gives AudioBroadcast, and playlistContainer gives Playlist.
                    // Any class not listed falls back to AudioTrack.
                    switch (strTrackClass)
                    {
                        case "object.item.audioItem.musicTrack":
                            track.TrackType = eTrackType.AudioTrack;
                            break;
                        case "object.item.audioItem.audioBroadcast":
                            track.TrackType = eTrackType.AudioBroadcast;
                            break;
                        case "object.container.playlistContainer":
                            track.TrackType = eTrackType.Playlist;
                            break;
                        case "object.item.audioItem.audioBook":
                            track.TrackType = eTrackType.AudioBook;
                            break;
                        default:
                            track.TrackType = eTrackType.AudioTrack;
                            break;
                    }

                }
                catch (Exception)
                {
                    ErrorLog.Error("Excpetion occured while parsing metadata");
                    // Don't do anything if we've failed to parse the metadata. Keep this contant as a 
                    // Generic empty track.
                }


                // The display fields are read from the outer item whether or not the metadata
                // parse succeeded, so every item element produces one entry in the list.
                WelratraDIDL didl = new WelratraDIDL();

                didl.AlbumArtURI = (string)elem.Element(xmlns_upnp + "albumArtURI");
                didl.Artist = (string)elem.Element(xmlns_dc + "creator");
                didl.Title = (string)elem.Element(xmlns_dc + "title");
                didl.Description = (string)elem.Element(xmlns_r + "description");

                listOfItems.Add(new WelratraItem { Track = track, DIDL = didl }); 


            }
            return listOfItems;
        }
    }
    
    public class WelratraGroup
    {
        public string GroupName;
        public string GroupId;
        public string HouseholdId;

        public string WebsocketUrl;

        public string BaseUrl;

        public string CoordinatorUUID;

        public string CoordinatorName;

        public bool IsNew;

        /// <summary>
        /// Starts as an empty list, so players can be added at once without a null check.
        /// </summary>
        public IList<WelratraPlayer> Players = new List<WelratraPlayer>();
    }

    #endregion

    #region System Media Player Build Constructs
    /// <summary>
    /// One menu screen: its lines in myList plus title and subtitle text. Searchable, Editable and
    /// PlayAll are stored as strings, not as flags.
    /// </summary>
    public class MenuClass
    {
        public List<TextLinesClass> myList;
        public string MenuTitle;
        public string MenuSubtitle;
        public int MenuID;
        public string Searchable;
        public string Editable;
        public string PlayAll; 

    }


    /// <summary>
    /// One line of a menu: the now-playing text, the list text, an icon and the routing IDs used
    /// when the line is chosen.
    /// </summary>
    public class TextLinesClass
    {
        public string NowPlayingL1;
        public string NowPlayingL2;
        public string NowPlayingL3;
        public string NowPlayingL4;
        public string NowPlayingL5;
        public int TrackLength;
        public string L1;
        public string L2;
        public string icon;  //file name for icon picture
        public int GoToMenuID;   // If greater than -1 then don't play track but just go to the specified menu
        public int PopUpID;    //  Used for popup screens.
        public eTrackType Type;  //  Logic for the type of track, e.g. Spotify, Radio, Song.  Used for passing parameters to the server.   

    }

    /// <summary>
    /// Holds every menu in a dictionary keyed by integer ID, together with the IDs of the root menu
    /// and the quick menu.
    /// </summary>
    public class MediaPlayerClass
    {
        public Dictionary<int, MenuClass> myMenu;
        public int IDofRootMenu;
        public int IDofQuickMenu;
    }
    #endregion
}
