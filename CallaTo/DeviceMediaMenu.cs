/*
 * Exposes a media player's menu tree to a CRPC client as a browsable list. InitializeMenu binds
 * the menu to a DeviceMediaPlayer and pushes its root menu ID. Select and Back push and pop menu
 * IDs on menuStack, and GetData and Find read rows of the menu on top of that stack from
 * MP.Data.myMenu. Changes to Title, Subtitle, Level, ItemCnt and ListSpecificFunctions are
 * collected in menuDictionary under a lock and sent together as one StateChanged event.
 * InitializeMenu must run before the navigation and data members, since they all read MP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.CRPC;
using Crestron.CRPC.Common;
using Crestron.SimplSharp;


namespace CallaTo
{
    [CrpcObject("1ABE04BE-2BD0-4d29-BCC5-672DC80F79B3")]
    public class DeviceMediaMenu : IMenu, ITouchscreen
    {
        /// <summary>
        /// Instance label such as "MediaMenu-000", fixed once in the constructor.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Shared by all instances and advanced once per construction under _sync, so the first
        /// menu is 000, the next 001, and so on.
        /// </summary>
        private static int _nameGenerator;

        /// <summary>
        /// Static lock guarding _nameGenerator; the instance locks below are per menu.
        /// </summary>
        private static readonly XLockObject _sync = new XLockObject();
        private readonly XLockObject _menuDictionarySync = new XLockObject();
        private readonly XLockObject _listSync = new XLockObject();

        private string _title;
        private string _subtitle;
        private int _itemCnt;
        private int _level;
        private int _maxreqItems;
        private bool _listItemIcons;

        /// <summary>
        /// Pending state changes keyed by CRPC member name. The property setters and
        /// SetListSpecificFunctions fill it, and TriggerStateChangedEvent empties it. Every access
        /// holds _menuDictionarySync.
        /// </summary>
        Dictionary<string, object> menuDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Menu IDs from the root to the current menu. Peek gives the menu whose rows Select,
        /// GetData and Find use, and Back never pops the last (root) entry.
        /// </summary>
        public Stack<int> menuStack = new Stack<int>();
        public int popUpID = 0;
        public int currentItem = 0;

        private DeviceMediaPlayer MP;

        private string tempListTitleMenu = "";
        private string tempListSubTitle = "";

        private int MenuID = 0;

        Dictionary<int, MenuClass> menuReturned = new Dictionary<int, MenuClass>();

        private DeviceDriver deviceDriverInstance;

        public DeviceMediaMenu()
        {
            using (new XLock(_sync))
                {
                // {0:000} pads the counter to three digits: 7 becomes "MediaMenu-007".
                Name = string.Format("MediaMenu-{0:000}", _nameGenerator++);
            }

            // Defaults a client can read through the CRPC members before InitializeMenu runs.
            MaxReqItems = 100;

            ListItemIcons = true;

            FindSupported = new string[3];
            FindSupported[0] = "start";
            FindAvailable = true;

            // Busy starts off with no timeout; TriggerBusyEvent updates these two fields.
            Busy = new MenuBusy();
            Busy.on = false;
            Busy.timeoutSec = 0;
        }

        /// <summary>
        /// Binds the menu to a player and driver and shows the root menu. The order matters: Level
        /// = 1 raises StateChanged with Level alone, Title and Subtitle only queue, and setting
        /// ItemCnt raises StateChanged carrying Title, Subtitle and ItemCnt together.
        /// </summary>
        public void InitializeMenu(DeviceMediaPlayer mediaPlayer, DeviceDriver deviceDriver)
        {
            deviceDriverInstance = deviceDriver;

            MP = mediaPlayer;

            mediaPlayer.UpdateFavoritesMenu(false);

            Level = 1;
            menuStack.Push(MP.Data.IDofRootMenu);
            // If the root ID has no entry, only a notice is logged and Title, Subtitle and ItemCnt
            // keep their previous values.
            if (MP.Data.myMenu != null && MP.Data.myMenu.ContainsKey(menuStack.Peek()))
            {
                Title = MP.Data.myMenu[menuStack.Peek()].MenuTitle;
                Subtitle = MP.Data.myMenu[menuStack.Peek()].MenuSubtitle;
                ItemCnt = MP.Data.myMenu[menuStack.Peek()].myList.Count;
            }
            else
            {
                Crestron.SimplSharp.ErrorLog.Notice("Could not find Menu");
            }

            // The root list gets prefix search and the single QuickList function;
            // SetListSpecificFunctions raises StateChanged itself.
            FindSupported = new String[] { "start" };
            FindDesired = "start";
            string[] functions = new string[1];
            functions[0] = "QuickList";
            SetListSpecificFunctions(functions);
        }

        /// <summary>
        /// Stores the function names and replaces any queued ListSpecificFunctions entry, so only
        /// the latest array is sent. It then raises StateChanged at once.
        /// </summary>
        public void SetListSpecificFunctions(string[] functions)
        {
            // save off the array

            ListSpecificFunctions = functions;

            using (new XLock(_menuDictionarySync))
            {
                if (menuDictionary.ContainsKey("ListSpecificFunctions"))
                    menuDictionary.Remove("ListSpecificFunctions");
                menuDictionary.Add("ListSpecificFunctions", ListSpecificFunctions);
            }
            TriggerStateChangedEvent();
        }

        /// <summary>
        /// Re-queues the current item count without raising StateChanged; the count goes out with
        /// the next TriggerStateChangedEvent call.
        /// </summary>
        public void SetListUpdateProperties()
        {
            using (new XLock(_menuDictionarySync))
            {
                if (menuDictionary.Keys.Contains("ItemCnt"))
                {
                    menuDictionary.Remove("ItemCnt");
                }

                menuDictionary.Add("ItemCnt", _itemCnt);
            }
        }

        /// <summary>
        /// Sends all queued changes as one event. The dictionary is cleared only when a handler is
        /// attached. Changes made with no subscriber stay queued and are delivered with the first
        /// event after one subscribes.
        /// </summary>
        public void TriggerStateChangedEvent()
        {
            using (new XLock(_menuDictionarySync))
            {
                if (StateChanged != null)
                {
                    var args = new MenuStateChangedEventArgs(menuDictionary);

                    StateChanged(this, args);

                    menuDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// A state of 1 turns busy on and any other value turns it off. Busy is updated only when a
        /// BusyChanged handler exists. Example: TriggerBusyEvent(0, 10) sets Busy.on to false and
        /// Busy.timeoutSec to 10.
        /// </summary>
        public void TriggerBusyEvent(int state, int timeoutval)
        {
            if (this.BusyChanged != null)
            {
                bool myState = state == 1 ? true : false;
                var args = new MenuBusyEventArgs(myState, timeoutval);
                Busy.on = myState;
                Busy.timeoutSec = timeoutval;

                BusyChanged(this, args);
            }
        }

        /// <summary>
        /// Reports count rows, starting at the 1-based item, as changed.
        /// </summary>
        public void TriggerUpdateEvent(int item, int count)
        {
            if (this.ListChanged != null)
            {
                var args = new MenuUpdateEventArgs(item, count);

                ListChanged(this, args);
            }
        }

        public void TriggerClearEvent()
        {
            if (this.ClearChanged != null)
            {
                var args = new MenuClearEventArgs();

                ClearChanged(this, args);
            }
        }

        /// <summary>
        /// Copies each field of menuStatusMsg into the event args; nothing is raised when no
        /// handler is attached.
        /// </summary>
        public void TriggerStatusMsgMenuChangedEvent(MenuStatusMsg menuStatusMsg)
        {
            if (this.StatusMsgMenuChanged != null)
            {
                // create the args

                var args = new MenuStatusMsgEventArgs(menuStatusMsg.text,
                    menuStatusMsg.timeoutSec,
                    menuStatusMsg.userInputRequired,
                    menuStatusMsg.initialUserInput,
                    menuStatusMsg.show,
                    menuStatusMsg.textForItems,
                    menuStatusMsg.localExit);

                // trigger the event

                StatusMsgMenuChanged(this, args);
            }
        }

        [CrpcMember("BackToTop")]
        public bool BackToTop()
        {
            return false;
        }

        [CrpcMember("Advanced")]
        public bool Advanced()
        {
            return false;
        }

        [CrpcMember("Reset")]
        public bool Reset()
        {
            // Returns the display to a clean state. It stops the player's buffering timer and
            // clears the player's busy and stream state. It then turns busy off, clears the list,
            // flushes queued state and announces rows 1 through ItemCnt as changed.
            MP.BufferingMessageTimer.Stop();

            MP.TriggerClearBusyEvent("");
            MP.StreamState = "";
            TriggerBusyEvent(0, 10);
            TriggerClearEvent();
            TriggerStateChangedEvent();
            TriggerUpdateEvent(1, ItemCnt);

            return true;
        }

        [CrpcMember("Select")]
        public bool Select(int item)
        {
            // item is 1-based: item 3 reads index 2 of the current menu, while 0 or anything past
            // the end of the list returns false.
            int currentMenuId = menuStack.Peek();
            int SelectedItem = item - 1;
            if (SelectedItem < 0 || SelectedItem >= MP.Data.myMenu[currentMenuId].myList.Count)
                return false;
            int NewMenuId = 0;
            NewMenuId = MP.Data.myMenu[currentMenuId].myList[SelectedItem].GoToMenuID;
            TextLinesClass SelectedElement = MP.Data.myMenu[currentMenuId].myList[SelectedItem];
            // A GoToMenuID of 0 marks a playable row; any other value names a submenu to open.
            if (NewMenuId == 0)
            {
                // play the touched item
                MP.PlayFavorite(item);

                switch (SelectedElement.Type)
                {
                    case (eTrackType.AudioTrack):
                        {
                            break;
                        }
                    // For a broadcast, the player records which row and menu is now playing and
                    // sets track length, elapsed time and the device's track length to 0.
                    case (eTrackType.AudioBroadcast):
                        {
                            MP.CurrentNowPlayingItem = SelectedItem;
                            MP.CurrentNowPlayingMenu = currentMenuId;
                            MP.TrackSec = 0;
                            MP.ElapsedSec = 0;

                            MP.DeviceInstance.NowPlayingTrackLengthMilliseconds = 0;

                                break;
                            
                        }
                    case (eTrackType.Playlist):
                        {
                            break;
                        }
                    case (eTrackType.AudioBook):
                        {
                            break;
                        }
                }

                
            }
            else
            {
                // Entering a submenu: Level raises StateChanged, Title and Subtitle queue, and
                // ItemCnt raises it again with them.
                menuStack.Push(NewMenuId);
                Level = Level + 1;
                Title = MP.Data.myMenu[menuStack.Peek()].MenuTitle;
                Subtitle = MP.Data.myMenu[menuStack.Peek()].MenuSubtitle;
                ItemCnt = MP.Data.myMenu[menuStack.Peek()].myList.Count;

                List<string> tempSupportedFunctions = new List<string>();

                // Menu flags are the exact string "True"; any other text, including "true", counts
                // as off. Each flag adds one name; for example, Searchable and PlayAll set gives
                // ["Find", "PlayAll"].
                if (MP.Data.myMenu[menuStack.Peek()].Searchable == "True") tempSupportedFunctions.Add("Find");
                if (MP.Data.myMenu[menuStack.Peek()].Searchable == "True") FindAvailable = true; else FindAvailable = false;
                if (MP.Data.myMenu[menuStack.Peek()].Editable == "True") tempSupportedFunctions.Add("Create");
                if (MP.Data.myMenu[menuStack.Peek()].PlayAll == "True") tempSupportedFunctions.Add("PlayAll");

                SetListSpecificFunctions(tempSupportedFunctions.ToArray());
                TriggerStateChangedEvent();
            }
            return true;
        }

        [CrpcMember("PressAndHold")]
        public bool PressAndHold(int item)
        {
            return true;
        }

        [CrpcMember("Back")]
        public bool Back()
        {
            // The root ID stays on the stack, so Back at the top level returns false and changes
            // nothing.
            if (menuStack.Count > 1)
            {

                menuStack.Pop();
                // As in Select, Level raises StateChanged and the ItemCnt setter raises it again
                // with the new Title and Subtitle.
                Level = Level - 1;
                Title = MP.Data.myMenu[menuStack.Peek()].MenuTitle;
                Subtitle = MP.Data.myMenu[menuStack.Peek()].MenuSubtitle;
                ItemCnt = MP.Data.myMenu[menuStack.Peek()].myList.Count;

                TriggerStateChangedEvent();

                return true;
            }
            return false;
        }

        [CrpcMember("GetData")]
        public MenuItem[] GetData(int count, int item)
        {
            int currentMenuId = menuStack.Peek();
            // item is 1-based and the range is clipped to the list. Example: with 100 rows, count
            // 10 and item 95 give StartIndex 94 and LastIndex 104, capped to 100, so 6 rows
            // (indexes 94 to 99) are returned.
            int StartIndex = item - 1;
            int LastIndex = StartIndex + count;
            if (LastIndex > MP.Data.myMenu[currentMenuId].myList.Count) LastIndex = MP.Data.myMenu[currentMenuId].myList.Count;
            if (StartIndex < 0) StartIndex = 0;
            var items = new List<MenuItem>();

            for (int i = StartIndex; i < LastIndex; i++)
            {
                var menuItem = new MenuItem();
                menuItem.L1 = MP.Data.myMenu[currentMenuId].myList[i].L1;
                menuItem.L2 = MP.Data.myMenu[currentMenuId].myList[i].L2;
                // The row's icon is sent as the item's URL.
                menuItem.URL = MP.Data.myMenu[currentMenuId].myList[i].icon;
                items.Add(menuItem);
            }

            // For requests of more than one row, TriggerBusyEvent(0, 0) is registered as CRPC
            // post-processing to turn busy off.
            if (count > 1)
            {
                CrpcService.AddPostProcessing(new Action<int, int>(this.TriggerBusyEvent), 0, 0);
            }
            return items.ToArray();
        }

        [CrpcMember("Find")]
        public Dictionary<string, int> Find(string query)
        {
            int currentMenuId = menuStack.Peek();
            Dictionary<string, int> tempDict = new Dictionary<string, int>();

            int Item = 0;

            // FindDesired "start" matches L1 prefixes and "substring" matches anywhere, both
            // case-sensitive. Any other value leaves Item at 0, so the reply is item 1.
            if (FindDesired == "start") Item = MP.Data.myMenu[currentMenuId].myList.FindIndex(x => x.L1.StartsWith(query));
            else if (FindDesired == "substring") Item = MP.Data.myMenu[currentMenuId].myList.FindIndex(x => x.L1.Contains(query));

            // The reply is 1-based under the key "item", or -1 when nothing matches. Example: rows
            // "Apple" and "Banana" with query "Ba" give index 1, so item 2.
            if (Item < 0) tempDict.Add("item", -1); else tempDict.Add("item", Item + 1);

            return tempDict;
        }

        [CrpcMember("Create")]
        public bool Create()
        {
            return true;
        }

        [CrpcMember("Search")]
        public bool Search()
        {
            return true;
        }

        [CrpcMember("PlayAll")]
        public bool PlayAll()
        {
            int currentMenuId = menuStack.Peek();
            int SelectedItem = 0;

            TextLinesClass SelectedElement = MP.Data.myMenu[currentMenuId].myList[SelectedItem];
            MP.TriggerStateChangedEvent();

            return true;
        }

        [CrpcMember("Edit")]
        public bool Edit()
        {
            return true;
        }

        [CrpcMember("StatusMsgResponse")]
        public bool StatusMsgResponse(int id, string userInput, bool localexit)
        {
            return true;
        }

        [CrpcMember("QuickList")]
        public bool QuickList()
        {
            // Delegates to SystemManager.GetFavorites and returns true.
            SystemManager.GetFavorites();
            return true;
        }


        [CrpcMember("Version")]
        public int Version { get; set; }

        [CrpcMember("Language")]
        public string Language { get; set; }

        [CrpcMember("Instance")]
        public int Instance { get; set; }

        [CrpcMember("TransactionId")]
        public int TransactionId { get; set; }

        [CrpcMember("Title")]
        public string Title
        {
            get { return _title; }
            // Setting Title only queues it; it reaches the client with the next StateChanged, for
            // example when ItemCnt or Level is set.
            set
            {
                _title = value;

                using (new XLock(_menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("Title"))
                    {
                        menuDictionary.Remove("Title");
                    }

                    menuDictionary.Add("Title", _title);
                }
            }
        }

        [CrpcMember("Subtitle")]
        public string Subtitle
        {
            get { return _subtitle; }
            // Queued like Title, without raising StateChanged.
            set
            {
                _subtitle = value;

                using (new XLock(_menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("Subtitle"))
                    {
                        menuDictionary.Remove("Subtitle");
                    }

                    menuDictionary.Add("Subtitle", _subtitle);
                }
            }
        }

        [CrpcMember("ItemCnt")]
        public int ItemCnt
        {
            get { return _itemCnt; }
            // Unlike Title and Subtitle, setting ItemCnt raises StateChanged at once, carrying
            // everything queued so far.
            set
            {
                _itemCnt = value;

                using (new XLock(_menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("ItemCnt"))
                    {
                        menuDictionary.Remove("ItemCnt");
                    }

                    menuDictionary.Add("ItemCnt", _itemCnt);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("FindDesired")]
        public string FindDesired { get; set; }

        [CrpcMember("FindSupported")]
        public string[] FindSupported { get; set; }

        [CrpcMember("FindAvailable")]
        public bool FindAvailable { get; set; }

        [CrpcMember("Level")]
        public int Level
        {
            get { return _level; }
            // Also raises StateChanged at once. Select and Back set it before Title and Subtitle,
            // so that first event carries Level alone.
            set
            {
                _level = value;

                using (new XLock(_menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("Level"))
                    {
                        menuDictionary.Remove("Level");
                    }

                    menuDictionary.Add("Level", _level);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("Sorted")]
        public string Sorted { get; set; }

        [CrpcMember("MaxReqItems")]
        public int MaxReqItems
        {
            get { return _maxreqItems; }
            set
            { 
                _maxreqItems = value;
            }
        }

        [CrpcMember("ListSpecificFunctions")]
        public string[] ListSpecificFunctions { get; set; }

        [CrpcMember("ActionsAvailable")]
        public string[] ActionsAvailable { get; set; }

        [CrpcMember("ActionsSupported")]
        public string[] ActionsSupported { get; set; }

        [CrpcMember("Busy")]
        public MenuBusy Busy { get; set; }

        [CrpcMember("StatusMsgMenu")]
        public MenuStatusMsg StatusMsgMenu { get; set; }

        [CrpcMember("EditMode")]
        public bool EditMode { get; set; }

        [CrpcMember("ListItemIcons")]
        public bool ListItemIcons
        {
            get { return _listItemIcons; }
            set
            {

                _listItemIcons = value;
            }
        }

        [CrpcMember("ListChanged")]
        public event CrpcEventHandler<MenuUpdateEventArgs> ListChanged;

        [CrpcMember("ClearChanged")]
        public event CrpcEventHandler<MenuClearEventArgs> ClearChanged;

        [CrpcMember("BusyChanged")]
        public event CrpcEventHandler<MenuBusyEventArgs> BusyChanged;

        [CrpcMember("StateChanged")]
        public event CrpcEventHandler<MenuStateChangedEventArgs> StateChanged;

        [CrpcMember("StatusMsgMenuChanged")]
        public event CrpcEventHandler<MenuStatusMsgEventArgs> StatusMsgMenuChanged;

        /// <summary>
        /// Browse lists returned through ITouchscreen are ignored by this menu.
        /// </summary>
        void ITouchscreen.ReturnedBrowseList(UIBrowseList returnedMenu)
        {
        }

        void ITouchscreen.ReturnedBrowseListContainer(UIBrowseList returnedMenu)
        {

        }
    }
}
