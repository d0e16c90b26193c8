/*
 * Keeps the program's process-wide shared state in one static class: the single SystemDriver, a
 * static and a dynamic table of DeviceControl objects keyed by name, a list of WelratraGroup
 * objects, and a counter that hands out server ports. Each collection has its own
 * CCriticalSection, and the add, get and clear methods enter it inside try and leave it in
 * finally, so each check-then-act runs as one step with respect to other threads. The driver is
 * registered through SetSystemDriverInstance, which then raises
 * SystemDriverInitializationCompleteEvent. Code that asks for the driver before then can pass a
 * callback that is subscribed to that event. Some methods forward requests to the driver when it
 * exists, and PrintGroupStuctures dumps the tables to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

using Crestron.SimplSharp.CrestronIO;
using CallaTo;

namespace CallaTo
{
    /// <summary>
    /// Being static, all state lives as long as the program and is shared by every caller. Within
    /// this class only the dynamic table and the group list can be emptied, and
    /// SetSystemDriverInstance cannot replace a driver once one is set.
    /// </summary>
    public static class SystemManager
    {
        // static variables
        #region Static Variables
        public static SystemDriver SystemDriverInstance;

        public static Dictionary<string, WelratraGroup> DiscoveryList = new Dictionary<string, WelratraGroup>();
        public static List<WelratraGroup> GroupList = new List<WelratraGroup>();
        public static List<WelratraPlayer> PlayerList = new List<WelratraPlayer>();

        // a list of static welratra group indexed by the member's name
        public static Dictionary<string, DeviceControl> StaticGroupDictionary = new Dictionary<string, DeviceControl>();  
        
        // a list of dynamic welratra group indexed by the member's name
        public static Dictionary<string, DeviceControl> DynamicGroupDictionary = new Dictionary<string, DeviceControl>();

        
        /// <summary>
        /// Evaluated once, when the class is first used, from adapter 0's current address. A later
        /// address change is not picked up.
        /// </summary>
        public static string ControllerIpAddress = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
        public static bool LoggingEnabled = false;

        public static IList<WelratraItem> FavoritesList;
        public static string HouseholdId;

        #region Locks
        /// <summary>
        /// One lock per collection, so work on the group list never waits on the static or dynamic
        /// tables. No method in this class holds two of these at once.
        /// </summary>
        private static CCriticalSection GroupListLock = new CCriticalSection();
        private static CCriticalSection StaticGroupDictionaryLock = new CCriticalSection();
        private static CCriticalSection DynamicGroupDictionaryLock = new CCriticalSection();
        private static CCriticalSection FavoritesListLock = new CCriticalSection();

        // Helper lock to make this thread safe
        private static CCriticalSection _serverPortLock = new CCriticalSection();
        #endregion   Locks

        /// <summary>
        /// Seed value only. GetServerPort increments before returning, so 3399 itself is never
        /// handed out.
        /// </summary>
        private static int _currentServerPort = 3399;

        /// <summary>
        /// Guards SystemDriverInstance. GetSystemDriverInstance with a callback holds it while
        /// subscribing to the event, which takes the event lock inside it, so this lock is always
        /// entered before the event lock.
        /// </summary>
        static CCriticalSection _systemDriverInstanceLock = new CCriticalSection(); // Helper lock to make this thread safe

        /// <summary>
        /// Guards the backing delegate of SystemDriverInitializationCompleteEvent in the add and
        /// remove accessors, because += and -= on a delegate read and write the field in separate
        /// steps.
        /// </summary>
        static CCriticalSection _SystemDriverInitializationCompleteEventLock = new CCriticalSection();     // Helper lock to make this thread safe

       #endregion   Static Variables

        /// <summary>
        /// Gives each caller the next number in sequence: the first call returns 3400, the next
        /// 3401, and so on. The lock keeps two threads from incrementing together and getting the
        /// same port.
        /// </summary>
        public static int GetServerPort()
        {
            try
            {
                _serverPortLock.Enter();

                ++_currentServerPort;
                return _currentServerPort;
            }
            finally
            {
                _serverPortLock.Leave();
            }
        }

        #region Welratra Group List Control Methods
        /// <summary>
        /// Adds only when the key is new. A duplicate key returns false and keeps the existing
        /// entry. A null key makes ContainsKey throw ArgumentNullException, and the finally block
        /// still releases the lock.
        /// </summary>
        public static bool AddStaticGroup(string paramKey, DeviceControl paramValue)
        {
            bool result = false;

            try
            {
                StaticGroupDictionaryLock.Enter();

                if (!StaticGroupDictionary.ContainsKey(paramKey))
                {
                    StaticGroupDictionary.Add(paramKey, paramValue);
                    result = true;
                }

            }
            finally
            {
                StaticGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// When the key is absent, TryGetValue sets result to null, so callers get null rather than
        /// an exception.
        /// </summary>
        public static DeviceControl GetStaticGroupDeviceControl(string paramKey)
        {
            DeviceControl result = null;

            try
            {
                StaticGroupDictionaryLock.Enter();

                StaticGroupDictionary.TryGetValue(paramKey, out result);

            }
            finally
            {
                StaticGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Returns null for an empty table. First() follows Dictionary enumeration order, which the
        /// library does not define as insertion order, so "first" means whichever entry enumerates
        /// first.
        /// </summary>
        public static string GetFirstStaticGroupName()
        {
            string result = null; ;

            try
            {
                StaticGroupDictionaryLock.Enter();

                if (StaticGroupDictionary.Count > 0)
                    result = StaticGroupDictionary.First().Key;
            }
            finally
            {
                StaticGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Same choice of entry as GetFirstStaticGroupName, but returns the value instead of the
        /// key, and null when empty.
        /// </summary>
        public static DeviceControl GetFirstStaticGroupDeviceControl()
        {
            DeviceControl result = null;

            try
            {
                StaticGroupDictionaryLock.Enter();

                if (StaticGroupDictionary.Count > 0)
                    result = StaticGroupDictionary.First().Value;

            }
            finally
            {
                StaticGroupDictionaryLock.Leave();
            }

            return result;
        }

        public static bool ContainsStaticGroups()
        {
            bool result = false;

            try
            {
                StaticGroupDictionaryLock.Enter();

                result = StaticGroupDictionary.Count > 0;
            }
            finally
            {
                StaticGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// A null name makes ContainsKey throw, and the lock is still released by finally.
        /// </summary>
        public static bool ContainsStaticGroupName(string paramName)
        {
            bool result = false;

            try
            {
                StaticGroupDictionaryLock.Enter();

                result = StaticGroupDictionary.ContainsKey(paramName) ;
            }
            finally
            {
                StaticGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Mirrors AddStaticGroup on the dynamic table: returns true only when the key was not
        /// present, and never overwrites an existing entry.
        /// </summary>
        public static bool AddDynamicGroup(string paramKey, DeviceControl paramValue)
        {
            bool result = false;

            try
            {
                DynamicGroupDictionaryLock.Enter();

                if (!DynamicGroupDictionary.ContainsKey(paramKey))
                {
                    DynamicGroupDictionary.Add(paramKey, paramValue);

                    result = true;
                }
            }
            finally
            {
                DynamicGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Returns null when the key is missing, because TryGetValue writes default into result.
        /// </summary>
        public static DeviceControl GetDynamicGroupDeviceControl(string paramKey)
        {
            DeviceControl result = null;

            try
            {
                DynamicGroupDictionaryLock.Enter();

                DynamicGroupDictionary.TryGetValue(paramKey, out result);

            }
            finally
            {
                DynamicGroupDictionaryLock.Leave();
            }

            return result;
        }

        public static bool ContainsDynamicGroups()
        {
            bool result = false;

            try
            {
                DynamicGroupDictionaryLock.Enter();

                result = DynamicGroupDictionary.Count > 0;
            }
            finally
            {
                DynamicGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Picks whichever entry the dictionary enumerates first, or null when the table is empty.
        /// </summary>
        public static DeviceControl GetFirstDynamicGroupDeviceControl()
        {
            DeviceControl result = null;

            try
            {
                DynamicGroupDictionaryLock.Enter();

                if (DynamicGroupDictionary.Count > 0)
                    result = DynamicGroupDictionary.First().Value;

            }
            finally
            {
                DynamicGroupDictionaryLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Empties only the dynamic table. The static table has no clear method here, so its
        /// entries remain for the life of the program.
        /// </summary>
        public static void ClearDynamicGroups()
        {
            try
            {
                DynamicGroupDictionaryLock.Enter();

                DynamicGroupDictionary.Clear();
            }
            finally
            {
                DynamicGroupDictionaryLock.Leave();
            }
        }

        /// <summary>
        /// Duplicates are judged by List.Contains, which uses WelratraGroup's Equals. Returns false
        /// and leaves the list unchanged when an equal group is already present.
        /// </summary>
        public static bool AddWelratraGroup(WelratraGroup paramGroup)
        {
            bool result = false;

            try
            {
                GroupListLock.Enter();

                if (!GroupList.Contains(paramGroup))
                {
                    GroupList.Add(paramGroup);
                    result = true;
                }

            }
            finally
            {
                GroupListLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Returns null for an index at or past the end, for example index 3 with three groups. A
        /// negative index passes the Count check and makes the list indexer throw, so callers must
        /// pass zero or more.
        /// </summary>
        public static WelratraGroup GetWelratraGroup(int paramIndex)
        {
            WelratraGroup result = null;

            try
            {
                GroupListLock.Enter();

                if (GroupList.Count > paramIndex)
                    result = GroupList[paramIndex];

            }
            finally
            {
                GroupListLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Empties the list under its lock. Later GetWelratraGroup calls return null until groups
        /// are added again.
        /// </summary>
        public static void ClearWelratraGroups()
        {
            try
            {
                GroupListLock.Enter();

                GroupList.Clear();

            }
            finally
            {
                GroupListLock.Leave();
            }
        }

        public static bool ContainsWelratraGroups()
        {
            bool result = false;

            try
            {
                GroupListLock.Enter();

                result = GroupList.Count > 0;
            }
            finally
            {
                GroupListLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// The Count check already rules out an empty list, so FirstOrDefault here always yields
        /// element 0.
        /// </summary>
        public static WelratraGroup GetFirstWelratraGroup()
        {
            WelratraGroup result = null;

            try
            {
                GroupListLock.Enter();

                if (GroupList.Count > 0)
                    result = GroupList.FirstOrDefault();

            }
            finally
            {
                GroupListLock.Leave();
            }

            return result;
        }
        #endregion

        public static void AddGroupName(int index, string name)
        {

        }

        /// <summary>
        /// Forwards the URL to the driver's SubscribeToGroupTopology. Before a driver is registered
        /// the call does nothing and reports nothing.
        /// </summary>
        public static void GetNewSubscription(string websocketurl)
        {
            if (SystemDriverInstance != null)
                SystemDriverInstance.SubscribeToGroupTopology(websocketurl);
        }

        /// <summary>
        /// Prints three sections, each numbered from 1, showing an empty notice when a collection
        /// has no entries. It reads the collections directly rather than through their accessors.
        /// </summary>
        public static void PrintGroupStuctures()
        {
            int index = 1;

            //Print the static group dictionary
            CrestronConsole.PrintLine("---------------------------------------------------------");
            CrestronConsole.PrintLine("StaticGroupDictionary:");
            if (StaticGroupDictionary.Count > 0)
            {
                foreach (KeyValuePair<string, DeviceControl> staticItem in StaticGroupDictionary)
                {
                    // Each DeviceControl value and its deviceDriverInstance must be non-null here,
                    // or this line throws NullReferenceException.
                    CrestronConsole.PrintLine(index + ". " + staticItem.Key + ", GroupID:" + staticItem.Value.deviceDriverInstance.GroupId +
                                                     ", GroupName: " + staticItem.Value.deviceDriverInstance.GroupName +
                                                     ", Coordinator: " + staticItem.Value.deviceDriverInstance.GroupCoordinatorName);
                    index++;
                }
            }
            else
            {
                CrestronConsole.PrintLine("StaticGroupDictionary is empty");
            }
            CrestronConsole.PrintLine("---------------------------------------------------------");


            //Print the dynamic group dictionary
            index = 1;
            CrestronConsole.PrintLine("---------------------------------------------------------");
            CrestronConsole.PrintLine("DynamicGroupDictionary:");
            if (DynamicGroupDictionary.Count > 0)
            {
                foreach (KeyValuePair<string, DeviceControl> dynamicItem in DynamicGroupDictionary)
                {
                    CrestronConsole.PrintLine(index + ". " + dynamicItem.Key + ", GroupID:" + dynamicItem.Value.deviceDriverInstance.GroupId +
                                                     ", GroupName: " + dynamicItem.Value.deviceDriverInstance.GroupName +
                                                     ", Coordinator: " + dynamicItem.Value.deviceDriverInstance.GroupCoordinatorName);
                    index++;
                }
            }
            else
            {
                CrestronConsole.PrintLine("DynamicGroupDictionary is empty");
            }
            CrestronConsole.PrintLine("---------------------------------------------------------");

            //Print the group list
            index = 1;
            CrestronConsole.PrintLine("---------------------------------------------------------");
            CrestronConsole.PrintLine("GroupList:");
            if (GroupList.Count > 0)
            {
                foreach (WelratraGroup group in GroupList)
                {
                    CrestronConsole.PrintLine(index + ". GroupName: " + group.GroupName + ", GroupID: " + group.GroupId);
                    index++;
                }

            }
            else
            {
                CrestronConsole.PrintLine("GroupList is empty");
            }
            CrestronConsole.PrintLine("---------------------------------------------------------");
        }
        /// <summary>
        /// Asks the driver to fetch favorites when one is registered; otherwise does nothing.
        /// </summary>
        public static void GetFavorites()
        {
            if (SystemDriverInstance != null)
                SystemDriverInstance.GetFavorites();
        }

        #region SystemDriver Instance 
        /// <summary>
        /// This method gets the  SystemDriver instance and assigns the callback method to the SystemDriverInitializationComplteEvent event.
        /// If the SystemDriver instance has been initialized, the subscribed event handler method will be executed from within this method.
        /// 
        /// This method is to be used in all cases other than when the SystemDriver is being created in any control system module.
        /// This method replaces the need to make direct references to SystemManager.SystemDriverInstance without creating the library object first.
        /// 
        /// </summary>
        /// <param name="paramCallback"></param>
        /// <returns></returns>
        public static SystemDriver GetSystemDriverInstance(SystemDriverInitializationCompleteEventHandler paramCallback)
        {
            SystemDriver result = null;

            try
            {
                // Because SetSystemDriverInstance assigns under this same lock, the null check and
                // the subscription cannot interleave with the assignment. Either this call sees
                // the driver, or the callback is subscribed before the driver is set and is raised
                // by the trigger that follows.
                _systemDriverInstanceLock.Enter();

                result = SystemDriverInstance;

                // When a driver already exists, the callback is neither subscribed nor invoked;
                // the caller uses the returned instance instead.
                if (result == null)
                    SystemDriverInitializationCompleteEvent += paramCallback;
            }
            finally
            {
                _systemDriverInstanceLock.Leave();
            }

            return result;
        }

        /// <summary>
        /// Plain read under the lock, with no subscription. Returns null until
        /// SetSystemDriverInstance succeeds.
        /// </summary>
        public static SystemDriver GetSystemDriverInstance()
        {
            SystemDriver result = null;

            try
            {
                _systemDriverInstanceLock.Enter();

                result = SystemDriverInstance;
            }
            finally
            {
                _systemDriverInstanceLock.Leave();
            }

            return result;
        }

        public static bool SetSystemDriverInstance(SystemDriver paramSystemDriverInstance)
        {
            bool result = false;

            try
            {
                _systemDriverInstanceLock.Enter();

                // Accepts only the first non-null driver. Later calls, or a null argument, return
                // false and leave the field unchanged, so the trigger below can fire from here
                // only once per registration.
                if (paramSystemDriverInstance != null && SystemDriverInstance == null)
                {
                    SystemDriverInstance = paramSystemDriverInstance;
                    result = true;
                }
            }
            finally
            {
                // The event is raised after the lock is released, so handlers run without holding
                // _systemDriverInstanceLock and can call GetSystemDriverInstance themselves.
                _systemDriverInstanceLock.Leave();
            }

            // Trigger the initialization complete event since we know it has been completed.
            if (result == true)
                TriggerSystemDriverInitializationCompleteEvent(SystemDriverInstance);

            return result;
        }

        #endregion

        #region Custom Events

        /// <summary>
        /// Backing delegate for the public event. Only
        /// TriggerSystemDriverInitializationCompleteEvent reads it directly.
        /// </summary>
        private static event SystemDriverInitializationCompleteEventHandler _SystemDriverInitializationCompleteEvent;

        /// <summary>
        /// Custom accessors route every subscribe and unsubscribe through
        /// _SystemDriverInitializationCompleteEventLock.
        /// </summary>
        public static event SystemDriverInitializationCompleteEventHandler SystemDriverInitializationCompleteEvent
        {
            add
            {
                try
                {
                    _SystemDriverInitializationCompleteEventLock.Enter();

                    _SystemDriverInitializationCompleteEvent += value;
                }
                finally
                {
                    _SystemDriverInitializationCompleteEventLock.Leave();
                }
            }
            remove
            {
                try
                {
                    _SystemDriverInitializationCompleteEventLock.Enter();

                    _SystemDriverInitializationCompleteEvent -= value;

                }
                finally
                {
                    _SystemDriverInitializationCompleteEventLock.Leave();
                }
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so the check and the invocation
        /// see the same handler list even if another thread unsubscribes in between. Handlers
        /// receive a null sender and the driver in args.status. Subscribed handlers are not removed
        /// after raising, so a later call invokes them again.
        /// </summary>
        public static void TriggerSystemDriverInitializationCompleteEvent(SystemDriver result)
        {
            // copy event variable to a local variable, but a better solution is to use lock() {} which is not part of this coding example.
            SystemDriverInitializationCompleteEventHandler evt = _SystemDriverInitializationCompleteEvent;

            // raise event if the event contains one or more callback methods
            if (evt != null)
            {
                // create event args
                SystemDriverInitializationCompleteEventArgs args = new SystemDriverInitializationCompleteEventArgs();
                // store the SystemDriver instance in the event argument
                // This is how passing data from an event works
                args.status = result;
                // trigger/fire/raise the event and send the argument
                evt(null, args);
            }
        }
        #endregion
    }
}
