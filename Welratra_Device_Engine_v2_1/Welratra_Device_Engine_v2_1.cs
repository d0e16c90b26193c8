/*
 * Connects a CallaTo DeviceMediaPlayer object to the module's signals in both directions. Pushes
 * and value changes on the inputs run event handlers, which range-check the value and then call
 * the player object. The player object calls back through delegate fields set in
 * REGISTERDELEGATES, and each callback copies the player's properties onto the digital, analog and
 * serial outputs. Raw message text also passes through: the player's MessageOut goes to
 * TO_MEDIA_PLAYER, and FROM_MEDIA_PLAYER feeds MessageIn. LogosSplusInitialize builds and wires
 * the signals, LogosSimplSharpInitialize creates the player object, and FunctionMain registers the
 * callbacks, which needs that object to exist already.
 */
using System;
using Crestron.SimplSharp;                          	// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       	// For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.CrestronThread;        	// For Threading
using Crestron.SimplSharpPro.Diagnostics;		    	// For System Monitor Access
using Crestron.SimplSharpPro.DeviceSupport;         	// For Generic Device Support
using CallaTo;

using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;

namespace CrestronModule_WELRATRA_DEVICE_ENGINE_V2_1
{
    /// <summary>
    /// The module class. The SplusObject base supplies the signal lists, the thread-start helpers
    /// and the catch and finally handlers that every handler and callback below uses.
    /// </summary>
    public class CrestronModuleClass_WELRATRA_DEVICE_ENGINE_V2_1 : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        
        /// <summary>
        /// Digital input indexes. The single buttons take 0 to 7. SELECTGROUP is an array base, so
        /// its 32 inputs fill 8 to 39, which is why SELECTFAVORITE starts at 40 (8 + 32) and runs
        /// to 71. Changing an array's size means shifting every base that follows it.
        /// </summary>
        const uint PLAY__DigitalInput__ = 0;
        const uint PAUSE__DigitalInput__ = 1;
        const uint NEXTTRACK__DigitalInput__ = 2;
        const uint PREVIOUSTRACK__DigitalInput__ = 3;
        const uint VOLUMEUP__DigitalInput__ = 4;
        const uint VOLUMEDOWN__DigitalInput__ = 5;
        const uint MUTE__DigitalInput__ = 6;
        const uint UNMUTE__DigitalInput__ = 7;
        const uint SELECTGROUP__DigitalInput__ = 8;
        const uint SELECTFAVORITE__DigitalInput__ = 40;
        /// <summary>
        /// Analog and serial inputs share one index space. The three analog inputs take 0 to 2 and
        /// the three serial inputs continue at 3 to 5, so a new input of either kind needs an index
        /// that neither group uses.
        /// </summary>
        const uint VOLUMELEVEL__AnalogSerialInput__ = 0;
        const uint GROUPSELECT__AnalogSerialInput__ = 1;
        const uint FAVORITESELECT__AnalogSerialInput__ = 2;
        const uint GROUPNAMESELECT__AnalogSerialInput__ = 3;
        const uint FAVORITENAMESELECT__AnalogSerialInput__ = 4;
        const uint FROM_MEDIA_PLAYER__AnalogSerialInput__ = 5;
        /// <summary>
        /// Digital output indexes. The single feedbacks take 0 to 11, GROUPSELECTED then fills 12
        /// to 43, and FAVORITESELECTED starts at 44 (12 + 32) and ends at 75.
        /// </summary>
        const uint BUSY_FB__DigitalOutput__ = 0;
        const uint DISCOVERINGGROUPS_FB__DigitalOutput__ = 1;
        const uint GETTINGFAVORITES_FB__DigitalOutput__ = 2;
        const uint ISPLAYING_FB__DigitalOutput__ = 3;
        const uint ISPAUSED_FB__DigitalOutput__ = 4;
        const uint ISBUFFERING_FB__DigitalOutput__ = 5;
        const uint ISIDLE_FB__DigitalOutput__ = 6;
        const uint NEXTTRACKAVAILABLE_FB__DigitalOutput__ = 7;
        const uint PREVIOUSTRACKAVAILABLE_FB__DigitalOutput__ = 8;
        const uint SHOWPROGRESS_FB__DigitalOutput__ = 9;
        const uint ISMUTED_FB__DigitalOutput__ = 10;
        const uint ISFIXED_FB__DigitalOutput__ = 11;
        const uint GROUPSELECTED__DigitalOutput__ = 12;
        const uint FAVORITESELECTED__DigitalOutput__ = 44;
        /// <summary>
        /// Analog and serial outputs also share one index space: the analog outputs take 0 to 7 and
        /// the serial outputs follow from 8 upward.
        /// </summary>
        const uint VOLUME_LEVEL_FB__AnalogSerialOutput__ = 0;
        const uint NOWPLAYINGLENGTHSECONDS__AnalogSerialOutput__ = 1;
        const uint NOWPLAYINGPOSITIONSECONDS__AnalogSerialOutput__ = 2;
        const uint NOWPLAYINGPOSITIONGAUGE__AnalogSerialOutput__ = 3;
        const uint SELECTEDGROUP_FB__AnalogSerialOutput__ = 4;
        const uint NUMBEROFGROUPS__AnalogSerialOutput__ = 5;
        const uint SELECTEDFAVORITE_FB__AnalogSerialOutput__ = 6;
        const uint NUMBEROFFAVORITES__AnalogSerialOutput__ = 7;
        const uint NOWPLAYINGSTATIONNAME__AnalogSerialOutput__ = 8;
        const uint NOWPLAYINGTRACKNAME__AnalogSerialOutput__ = 9;
        const uint NOWPLAYINGARTIST__AnalogSerialOutput__ = 10;
        const uint NOWPLAYINGALBUM__AnalogSerialOutput__ = 11;
        const uint NOWPLAYINGIMAGEURL__AnalogSerialOutput__ = 12;
        const uint NOWPLAYINGLENGTHSECONDS__DOLLAR____AnalogSerialOutput__ = 13;
        const uint NOWPLAYINGPOSITIONSECONDS__DOLLAR____AnalogSerialOutput__ = 14;
        const uint PLAYBACKERROR__AnalogSerialOutput__ = 15;
        const uint SELECTEDGROUPNAME__AnalogSerialOutput__ = 16;
        const uint SELECTEDFAVORITENAME__AnalogSerialOutput__ = 17;
        const uint SELECTEDFAVORITEDESCRIPTION__AnalogSerialOutput__ = 18;
        const uint SELECTEDFAVORITEIMAGEURL__AnalogSerialOutput__ = 19;
        const uint TO_MEDIA_PLAYER__AnalogSerialOutput__ = 20;
        /// <summary>
        /// Array bases. NOWPLAYINGINFO holds 5 outputs (21 to 25), so GROUPNAMES starts at 26. Each
        /// later array is 32 wide and starts 32 above the one before it (26, 58, 90, 122), so
        /// FAVORITESIMAGEURLS ends at 153.
        /// </summary>
        const uint NOWPLAYINGINFO__AnalogSerialOutput__ = 21;
        const uint GROUPNAMES__AnalogSerialOutput__ = 26;
        const uint FAVORITESNAMES__AnalogSerialOutput__ = 58;
        const uint FAVORITESDESCRIPTIONS__AnalogSerialOutput__ = 90;
        const uint FAVORITESIMAGEURLS__AnalogSerialOutput__ = 122;
        
        /// <summary>
        /// Signal objects. They stay null until LogosSplusInitialize creates them and registers
        /// each one under its index constant.
        /// </summary>
        private DigitalInput PLAY;
        private DigitalInput PAUSE;
        private DigitalInput NEXTTRACK;
        private DigitalInput PREVIOUSTRACK;
        private DigitalInput VOLUMEUP;
        private DigitalInput VOLUMEDOWN;
        private DigitalInput MUTE;
        private DigitalInput UNMUTE;
        /// <summary>
        /// One-based arrays of 32 push inputs. The position of the input that fires, not any value
        /// it carries, chooses the group or favorite.
        /// </summary>
        private InOutArray<DigitalInput> SELECTGROUP;
        private InOutArray<DigitalInput> SELECTFAVORITE;
        private AnalogInput VOLUMELEVEL;
        private AnalogInput GROUPSELECT;
        private AnalogInput FAVORITESELECT;
        /// <summary>
        /// Serial inputs. LogosSplusInitialize creates each one with a 255-character capacity.
        /// </summary>
        private StringInput GROUPNAMESELECT;
        private StringInput FAVORITENAMESELECT;
        private StringInput FROM_MEDIA_PLAYER;
        private DigitalOutput BUSY_FB;
        private DigitalOutput DISCOVERINGGROUPS_FB;
        private DigitalOutput GETTINGFAVORITES_FB;
        private DigitalOutput ISPLAYING_FB;
        private DigitalOutput ISPAUSED_FB;
        private DigitalOutput ISBUFFERING_FB;
        private DigitalOutput ISIDLE_FB;
        private DigitalOutput NEXTTRACKAVAILABLE_FB;
        private DigitalOutput PREVIOUSTRACKAVAILABLE_FB;
        private DigitalOutput SHOWPROGRESS_FB;
        private DigitalOutput ISMUTED_FB;
        private DigitalOutput ISFIXED_FB;
        /// <summary>
        /// 32-element digital output arrays, built in LogosSplusInitialize at indexes 12 and 44
        /// upward.
        /// </summary>
        private InOutArray<DigitalOutput> GROUPSELECTED;
        private InOutArray<DigitalOutput> FAVORITESELECTED;
        private AnalogOutput VOLUME_LEVEL_FB;
        private AnalogOutput NOWPLAYINGLENGTHSECONDS;
        private AnalogOutput NOWPLAYINGPOSITIONSECONDS;
        private AnalogOutput NOWPLAYINGPOSITIONGAUGE;
        private AnalogOutput SELECTEDGROUP_FB;
        /// <summary>
        /// NUMBEROFGROUPS and NUMBEROFFAVORITES do more than report counts. The selection handlers
        /// read their current values as the upper bound for an index, so while a count is 0, every
        /// group or favorite selection fails the check and nothing is forwarded.
        /// </summary>
        private AnalogOutput NUMBEROFGROUPS;
        private AnalogOutput SELECTEDFAVORITE_FB;
        private AnalogOutput NUMBEROFFAVORITES;
        private StringOutput NOWPLAYINGSTATIONNAME;
        private StringOutput NOWPLAYINGTRACKNAME;
        private StringOutput NOWPLAYINGARTIST;
        private StringOutput NOWPLAYINGALBUM;
        private StringOutput NOWPLAYINGIMAGEURL;
        private StringOutput NOWPLAYINGLENGTHSECONDS__DOLLAR__;
        private StringOutput NOWPLAYINGPOSITIONSECONDS__DOLLAR__;
        private StringOutput PLAYBACKERROR;
        private StringOutput SELECTEDGROUPNAME;
        private StringOutput SELECTEDFAVORITENAME;
        private StringOutput SELECTEDFAVORITEDESCRIPTION;
        private StringOutput SELECTEDFAVORITEIMAGEURL;
        private StringOutput TO_MEDIA_PLAYER;
        /// <summary>
        /// Five serial outputs, which UPDATENOWPLAYINGINFO fills in this order: track, artist,
        /// album, container name, provider name.
        /// </summary>
        private InOutArray<StringOutput> NOWPLAYINGINFO;
        /// <summary>
        /// 32-element arrays written by the list callbacks. Element N receives list entry N - 1,
        /// because the outputs are one-based and the player's lists are zero-based.
        /// </summary>
        private InOutArray<StringOutput> GROUPNAMES;
        private InOutArray<StringOutput> FAVORITESNAMES;
        private InOutArray<StringOutput> FAVORITESDESCRIPTIONS;
        private InOutArray<StringOutput> FAVORITESIMAGEURLS;
        /// <summary>
        /// The CallaTo player object. LogosSimplSharpInitialize creates it, REGISTERDELEGATES sets
        /// its delegate fields, and every handler and callback in this class calls it or reads from
        /// it.
        /// </summary>
        DeviceMediaPlayer SIMPLSHARPDEVICEUI;
        private CrestronString CONNECTIONSTATUSTEXT;
        /// <summary>
        /// NVRAM structure. It declares no members, and LogosSplusInitialize hands it to the base
        /// NVRAM property.
        /// </summary>
        private SplusNVRAM _SplusNVRAM = null;
        
        
        
        
        /// <summary>
        /// Points each callback field of the player object at a method of this class, so the player
        /// can push state changes into the outputs. It reads SIMPLSHARPDEVICEUI, so
        /// LogosSimplSharpInitialize must already have created it. Each assignment uses =, so it
        /// replaces whatever delegate the field held before rather than adding to it.
        /// </summary>
        private void REGISTERDELEGATES (SplusExecutionContext __context__) 
            { 
            __context__.SourceCodeLine = 131;
            SIMPLSHARPDEVICEUI.PlayerConnectionUpdate  =  new CallaTo.DelegateFn ( UPDATECONNECTIONSTATUS ) ; 
            __context__.SourceCodeLine = 132;
            SIMPLSHARPDEVICEUI.PlayerBusyUpdate  =  new CallaTo.DelegateFn ( UPDATEBUSYSTATUS ) ; 
            __context__.SourceCodeLine = 133;
            SIMPLSHARPDEVICEUI.BrowseListBusyUpdate  =  new CallaTo.DelegateFn ( UPDATEMENUBUSYSTATUS ) ; 
            __context__.SourceCodeLine = 134;
            SIMPLSHARPDEVICEUI.PlayersListUpdate  =  new CallaTo.DelegateFn ( UPDATEPLAYERLIST ) ; 
            __context__.SourceCodeLine = 135;
            SIMPLSHARPDEVICEUI.MusicSourcesListUpdate  =  new CallaTo.DelegateFn ( UPDATESOURCELIST ) ; 
            __context__.SourceCodeLine = 136;
            SIMPLSHARPDEVICEUI.DirectSourcesListUpdate  =  new CallaTo.DelegateFn ( UPDATEDIRECTSOURCESLIST ) ; 
            __context__.SourceCodeLine = 137;
            SIMPLSHARPDEVICEUI.GroupsListUpdate  =  new CallaTo.DelegateFn ( UPDATEGROUPSLIST ) ; 
            __context__.SourceCodeLine = 138;
            SIMPLSHARPDEVICEUI.FavoritesListUpdate  =  new CallaTo.DelegateFn ( UPDATEFAVORITESLIST ) ; 
            __context__.SourceCodeLine = 139;
            SIMPLSHARPDEVICEUI.PlayersAndGroupsListUpdate  =  new CallaTo.DelegateFn ( UPDATEPLAYERSANDGROUPSLIST ) ; 
            __context__.SourceCodeLine = 140;
            SIMPLSHARPDEVICEUI.PlayerInfoUpdate  =  new CallaTo.DelegateFn ( UPDATEPLAYERINFO ) ; 
            __context__.SourceCodeLine = 141;
            SIMPLSHARPDEVICEUI.FavoriteInfoUpdate  =  new CallaTo.DelegateFn ( UPDATEFAVORITEINFO ) ; 
            __context__.SourceCodeLine = 142;
            SIMPLSHARPDEVICEUI.PlayerStateUpdate  =  new CallaTo.DelegateFn ( UPDATEPLAYERSTATE ) ; 
            __context__.SourceCodeLine = 143;
            SIMPLSHARPDEVICEUI.PlayerNowPlayingInfoUpdate  =  new CallaTo.DelegateFn ( UPDATENOWPLAYINGINFO ) ; 
            __context__.SourceCodeLine = 144;
            SIMPLSHARPDEVICEUI.PlayerNowPlayingProgressUpdate  =  new CallaTo.DelegateFn ( UPDATENOWPLAYINGPROGRESS ) ; 
            __context__.SourceCodeLine = 145;
            SIMPLSHARPDEVICEUI.PlayerVolumeUpdate  =  new CallaTo.DelegateFn ( UPDATEPLAYERVOLUME ) ; 
            __context__.SourceCodeLine = 146;
            SIMPLSHARPDEVICEUI.PlayerPlaybackErrorUpdate  =  new CallaTo.DelegateFn ( UPDATEPLAYBACKERROR ) ; 
            __context__.SourceCodeLine = 147;
            SIMPLSHARPDEVICEUI.BrowseListUpdate  =  new CallaTo.DelegateFn ( UPDATEBROWSELIST ) ; 
            __context__.SourceCodeLine = 148;
            // MessageOut is the only callback here that takes an argument. It therefore uses
            // DelegateFnString and receives the outgoing text directly instead of reading a
            // property afterwards.
            SIMPLSHARPDEVICEUI.MessageOut  =  new CallaTo.DelegateFnString ( SENDSTREAM ) ; 
            
            
        }
        
    public void UPDATECONNECTIONSTATUS ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Copies three busy flags from the player's string properties onto digital outputs: busy,
    /// discovering groups and getting favorites. Each output is written on every call, either to 1
    /// or to 0, so the outputs always match the latest callback.
    /// </summary>
    public void UPDATEBUSYSTATUS ( ) 
        { 
        try 
        { 
            // Opens an execution context for a call that comes from the player object, not from a
            // signal event. The finally block closes it with ObjectFinallyHandler. The callbacks
            // have no catch block, so an exception thrown here propagates back to whatever raised
            // the callback in the player object.
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 182;
            // C# string == is ordinal and case-sensitive. Only the exact lowercase text "true"
            // sets the output; "True", an empty string or null all produce 0.
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.BusyStatus == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 183;
                BUSY_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 185;
                BUSY_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 187;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.DiscoveringGroups == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 188;
                DISCOVERINGGROUPS_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 190;
                DISCOVERINGGROUPS_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 192;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.GettingFavorites == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 193;
                GETTINGFAVORITES_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 195;
                GETTINGFAVORITES_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    public void UPDATEMENUBUSYSTATUS ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    public void UPDATEPLAYERLIST ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Publishes the group count and then the group names. The count written here is also the bound
    /// that GROUPSELECT_OnChange_9 and SELECTGROUP_OnPush_13 check against. With 3 groups,
    /// GROUPNAMES 1, 2 and 3 receive list entries 0, 1 and 2.
    /// </summary>
    public void UPDATEGROUPSLIST ( ) 
        { 
        ushort II = 0;
        
        
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 223;
            NUMBEROFGROUPS  .Value = (ushort) ( SIMPLSHARPDEVICEUI.NumberOfGroups ) ; 
            __context__.SourceCodeLine = 224;
            // The end value is read once, before the loop starts. The loop therefore uses the
            // count as it was at entry, even if the property changes while names are being copied.
            ushort __FN_FOREND_VAL__1 = (ushort)(SIMPLSHARPDEVICEUI.NumberOfGroups); 
            int __FN_FORSTEP_VAL__1 = (int)1; 
            // The step is the constant 1, so only the first branch of the condition is ever taken:
            // II >= 1 && II <= end. With a count of 0, the test 1 <= 0 fails at once and no name
            // is written. Names above the new count are not touched and keep their earlier text.
            for ( II  = (ushort) ( 1 ) ; (__FN_FORSTEP_VAL__1 > 0)  ? ( (II  >= 1) && (II  <= __FN_FOREND_VAL__1) ) : ( (II  <= 1) && (II  >= __FN_FOREND_VAL__1) ) ; II  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 226;
                GROUPNAMES [ II]  .UpdateValue ( SIMPLSHARPDEVICEUI . ListOfGroupNames [ (II - 1) ]  ) ; 
                __context__.SourceCodeLine = 224;
                } 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Follows the same pattern as the group list, but each index fills three outputs from three
    /// separate lists, all read at the same zero-based position II - 1. With 2 favorites, names,
    /// descriptions and image URLs 1 and 2 come from positions 0 and 1 of their lists.
    /// NUMBEROFFAVORITES is written first and serves as the selection bound.
    /// </summary>
    public void UPDATEFAVORITESLIST ( ) 
        { 
        ushort II = 0;
        
        
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 233;
            NUMBEROFFAVORITES  .Value = (ushort) ( SIMPLSHARPDEVICEUI.NumberOfFavorites ) ; 
            __context__.SourceCodeLine = 234;
            // As in the group loop, the count is read once. The same end value limits all three
            // lists, so each of them must hold at least that many entries.
            ushort __FN_FOREND_VAL__1 = (ushort)(SIMPLSHARPDEVICEUI.NumberOfFavorites); 
            int __FN_FORSTEP_VAL__1 = (int)1; 
            for ( II  = (ushort) ( 1 ) ; (__FN_FORSTEP_VAL__1 > 0)  ? ( (II  >= 1) && (II  <= __FN_FOREND_VAL__1) ) : ( (II  <= 1) && (II  >= __FN_FOREND_VAL__1) ) ; II  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 236;
                FAVORITESNAMES [ II]  .UpdateValue ( SIMPLSHARPDEVICEUI . ListOfFavorites [ (II - 1) ]  ) ; 
                __context__.SourceCodeLine = 237;
                FAVORITESDESCRIPTIONS [ II]  .UpdateValue ( SIMPLSHARPDEVICEUI . ListOfFavoritesDescriptions [ (II - 1) ]  ) ; 
                __context__.SourceCodeLine = 238;
                FAVORITESIMAGEURLS [ II]  .UpdateValue ( SIMPLSHARPDEVICEUI . ListOfFavoritesImageURLs [ (II - 1) ]  ) ; 
                __context__.SourceCodeLine = 234;
                } 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    public void UPDATEPLAYERSANDGROUPSLIST ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    public void UPDATEDIRECTSOURCESLIST ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    public void UPDATESOURCELIST ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Reports the group that the player says is selected, as a name and as a number.
    /// SELECTEDGROUP_FB comes from the player's SelectedGroup property, not from GROUPSELECT, so it
    /// changes only once the player confirms a selection.
    /// </summary>
    public void UPDATEPLAYERINFO ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 280;
            SELECTEDGROUPNAME  .UpdateValue ( SIMPLSHARPDEVICEUI . GroupName  ) ; 
            __context__.SourceCodeLine = 281;
            SELECTEDGROUP_FB  .Value = (ushort) ( SIMPLSHARPDEVICEUI.SelectedGroup ) ; 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Refreshes the selected favorite's name, description, image URL and number in one callback,
    /// so the four outputs change together.
    /// </summary>
    public void UPDATEFAVORITEINFO ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 286;
            SELECTEDFAVORITENAME  .UpdateValue ( SIMPLSHARPDEVICEUI . FavoriteName  ) ; 
            __context__.SourceCodeLine = 287;
            SELECTEDFAVORITEDESCRIPTION  .UpdateValue ( SIMPLSHARPDEVICEUI . FavoriteDescription  ) ; 
            __context__.SourceCodeLine = 288;
            SELECTEDFAVORITEIMAGEURL  .UpdateValue ( SIMPLSHARPDEVICEUI . FavoriteImageURL  ) ; 
            __context__.SourceCodeLine = 289;
            SELECTEDFAVORITE_FB  .Value = (ushort) ( SIMPLSHARPDEVICEUI.SelectedFavorite ) ; 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Turns seven string flags into 0/1 digital outputs, then copies the track position as a
    /// number and as text. Each flag becomes 1 only when its property is exactly "True", matched
    /// case-sensitively. This method does not write the position gauge; UPDATENOWPLAYINGPROGRESS
    /// writes it.
    /// </summary>
    public void UPDATEPLAYERSTATE ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 295;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.IsPlaying == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 296;
                ISPLAYING_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 298;
                ISPLAYING_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 300;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.IsPaused == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 301;
                ISPAUSED_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 303;
                ISPAUSED_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 305;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.IsBuffering == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 306;
                ISBUFFERING_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 308;
                ISBUFFERING_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 310;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.IsIdle == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 311;
                ISIDLE_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 313;
                ISIDLE_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            // The next-track, previous-track and show-progress flags are also written by
            // UPDATENOWPLAYINGINFO from the same properties, so whichever of the two callbacks
            // runs last decides the output.
            __context__.SourceCodeLine = 315;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.NextTrackAvailable == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 316;
                NEXTTRACKAVAILABLE_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 318;
                NEXTTRACKAVAILABLE_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 320;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.PreviousTrackAvailable == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 321;
                PREVIOUSTRACKAVAILABLE_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 323;
                PREVIOUSTRACKAVAILABLE_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 325;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.ShowTrackProgress == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 326;
                SHOWPROGRESS_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 328;
                SHOWPROGRESS_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 330;
            // The numeric position is cast to ushort to fit the analog output. The text form goes
            // out separately, unchanged.
            NOWPLAYINGPOSITIONSECONDS  .Value = (ushort) ( SIMPLSHARPDEVICEUI.NowPlayingTrackPositionSeconds ) ; 
            __context__.SourceCodeLine = 331;
            NOWPLAYINGPOSITIONSECONDS__DOLLAR__  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingTrackPositionString  ) ; 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Pushes the now-playing details to the single outputs and to the five-element NOWPLAYINGINFO
    /// array, then derives the next, previous and show-progress flags again from the player's
    /// current properties.
    /// </summary>
    public void UPDATENOWPLAYINGINFO ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 337;
            NOWPLAYINGSTATIONNAME  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingContainerName  ) ; 
            __context__.SourceCodeLine = 338;
            NOWPLAYINGTRACKNAME  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingTrackName  ) ; 
            __context__.SourceCodeLine = 339;
            NOWPLAYINGARTIST  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingArtist  ) ; 
            __context__.SourceCodeLine = 340;
            NOWPLAYINGALBUM  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingAlbum  ) ; 
            __context__.SourceCodeLine = 343;
            NOWPLAYINGIMAGEURL  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingImageURL  ) ; 
            __context__.SourceCodeLine = 344;
            NOWPLAYINGLENGTHSECONDS__DOLLAR__  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingTrackLengthString  ) ; 
            __context__.SourceCodeLine = 345;
            // The track length goes out both as text (above) and as a number (here); the two come
            // from separate player properties.
            NOWPLAYINGLENGTHSECONDS  .Value = (ushort) ( SIMPLSHARPDEVICEUI.NowPlayingTrackLengthSeconds ) ; 
            __context__.SourceCodeLine = 347;
            // The array order differs from the single outputs. Element 1 is the track, 2 the
            // artist, 3 the album, 4 the container name (the same text as NOWPLAYINGSTATIONNAME)
            // and 5 the provider, which has no single output of its own.
            NOWPLAYINGINFO [ 1]  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingTrackName  ) ; 
            __context__.SourceCodeLine = 348;
            NOWPLAYINGINFO [ 2]  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingArtist  ) ; 
            __context__.SourceCodeLine = 349;
            NOWPLAYINGINFO [ 3]  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingAlbum  ) ; 
            __context__.SourceCodeLine = 350;
            NOWPLAYINGINFO [ 4]  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingContainerName  ) ; 
            __context__.SourceCodeLine = 351;
            NOWPLAYINGINFO [ 5]  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingProviderName  ) ; 
            __context__.SourceCodeLine = 353;
            // Case-sensitive test for "True", as in UPDATEPLAYERSTATE.
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.NextTrackAvailable == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 354;
                NEXTTRACKAVAILABLE_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 356;
                NEXTTRACKAVAILABLE_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 358;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.PreviousTrackAvailable == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 359;
                PREVIOUSTRACKAVAILABLE_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 361;
                PREVIOUSTRACKAVAILABLE_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 363;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.ShowTrackProgress == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 364;
                SHOWPROGRESS_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 366;
                SHOWPROGRESS_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Updates only the position outputs: the number, the gauge and the text. It leaves the
    /// metadata and the state flags alone.
    /// </summary>
    public void UPDATENOWPLAYINGPROGRESS ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 379;
            NOWPLAYINGPOSITIONSECONDS  .Value = (ushort) ( SIMPLSHARPDEVICEUI.NowPlayingTrackPositionSeconds ) ; 
            __context__.SourceCodeLine = 380;
            NOWPLAYINGPOSITIONGAUGE  .Value = (ushort) ( SIMPLSHARPDEVICEUI.NowPlayingTrackPositionGauge ) ; 
            __context__.SourceCodeLine = 381;
            NOWPLAYINGPOSITIONSECONDS__DOLLAR__  .UpdateValue ( SIMPLSHARPDEVICEUI . NowPlayingTrackPositionString  ) ; 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Sends out the volume level together with the muted and fixed flags. Each flag becomes 1 only
    /// on the exact text "True".
    /// </summary>
    public void UPDATEPLAYERVOLUME ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 386;
            // VOLUME_LEVEL_FB is written only here, from the level the player reports. A change on
            // VOLUMELEVEL therefore shows on this output only after the player calls back.
            VOLUME_LEVEL_FB  .Value = (ushort) ( SIMPLSHARPDEVICEUI.VolumeLevel ) ; 
            __context__.SourceCodeLine = 388;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.IsMuted == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 389;
                ISMUTED_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 391;
                ISMUTED_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 393;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPDEVICEUI.VolumeIsFixed == "True"))  ) ) 
                { 
                __context__.SourceCodeLine = 394;
                ISFIXED_FB  .Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                {
                __context__.SourceCodeLine = 396;
                ISFIXED_FB  .Value = (ushort) ( 0 ) ; 
                } 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// The error text replaces the previous text. This output is written only in this callback, so
    /// it keeps the last reported text until the player reports a new one.
    /// </summary>
    public void UPDATEPLAYBACKERROR ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 402;
            PLAYBACKERROR  .UpdateValue ( SIMPLSHARPDEVICEUI . PlaybackError  ) ; 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    public void UPDATEBROWSELIST ( ) 
        { 
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Forwards text that the player produces through MessageOut to the TO_MEDIA_PLAYER serial
    /// output. Together with FROM_MEDIA_PLAYER_OnChange_15, which feeds MessageIn, this makes the
    /// module a relay: the player object builds and reads the messages, and the signals outside
    /// carry them.
    /// </summary>
    public void SENDSTREAM ( SimplSharpString STREAMOUT ) 
        { 
        // Local string declared with a 255-character capacity. The next step replaces it with the
        // converted incoming text.
        CrestronString _COMMAND__ = new CrestronString( InheritedStringEncoding, 255, this );
        
        
        try 
        { 
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 440;
            _COMMAND__  = (CrestronString) ( (STREAMOUT).ToString() ) ; 
            __context__.SourceCodeLine = 441;
            TO_MEDIA_PLAYER  .UpdateValue ( _COMMAND__  ) ; 
            
            
            }
        finally { ObjectFinallyHandler(); }
        
        }
        
    /// <summary>
    /// Handler for the play button. Like every push handler, it is attached to OnDigitalPush and
    /// makes one call on the player object. Unlike the callbacks, push handlers catch exceptions
    /// and pass them to ObjectCatchHandler, so a failing call does not escape the event.
    /// </summary>
    object PLAY_OnPush_0 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            // SplusThreadStartCode takes the event arguments, and the finally block passes the
            // same arguments to ObjectFinallyHandler, so the start and end of each event are
            // paired.
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 451;
            SIMPLSHARPDEVICEUI . UiPlay () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        // Returns this as the handler's object result; it carries no event data.
        return this;
        
    }
    
/// <summary>
/// Pause is a separate command from play, not a toggle; ISPAUSED_FB changes only when the player
/// reports its state.
/// </summary>
object PAUSE_OnPush_1 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 456;
            SIMPLSHARPDEVICEUI . UiPause () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// One skip forward per push. The player reports whether a next track exists through
/// NEXTTRACKAVAILABLE_FB, but this handler does not check that flag first.
/// </summary>
object NEXTTRACK_OnPush_2 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 461;
            SIMPLSHARPDEVICEUI . UiNextTrack () ; 
            __context__.SourceCodeLine = 461;
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// One skip back per push. PREVIOUSTRACKAVAILABLE_FB is not checked here either.
/// </summary>
object PREVIOUSTRACK_OnPush_3 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 466;
            SIMPLSHARPDEVICEUI . UiPreviousTrack () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// One volume step per push. Only the push event is handled, so holding the button sends nothing
/// more.
/// </summary>
object VOLUMEUP_OnPush_4 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 471;
            SIMPLSHARPDEVICEUI . VolumeUp () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// The same single step downward. The new level shows on VOLUME_LEVEL_FB only after
/// UPDATEPLAYERVOLUME runs.
/// </summary>
object VOLUMEDOWN_OnPush_5 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 476;
            SIMPLSHARPDEVICEUI . VolumeDown () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Mute and unmute are separate commands rather than a toggle, so each push states the result it
/// wants. ISMUTED_FB follows only once the player reports its volume.
/// </summary>
object MUTE_OnPush_6 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 481;
            SIMPLSHARPDEVICEUI . Mute () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Unmute counterpart of MUTE_OnPush_6.
/// </summary>
object UNMUTE_OnPush_7 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 487;
            SIMPLSHARPDEVICEUI . Unmute () ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Forwards a new level only when it is at most 100. For example, 65 is sent as SetVolumeLevel(65),
/// while 150 is dropped and VOLUME_LEVEL_FB keeps the level the player last reported.
/// </summary>
object VOLUMELEVEL_OnChange_8 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 492;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt( (VOLUMELEVEL  .UshortValue >= 0) && (VOLUMELEVEL  .UshortValue <= 100) ))  ) ) 
                { 
                __context__.SourceCodeLine = 494;
                SIMPLSHARPDEVICEUI . SetVolumeLevel ( (ushort) ( VOLUMELEVEL  .UshortValue ) ) ; 
                } 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Selects a group by number. 0, and any value above the current NUMBEROFGROUPS, is ignored. With 5
/// groups, 3 calls SetPlayer(3) and 6 does nothing. The number is one-based, the same as the
/// positions that SELECTGROUP pushes pass, so both paths give SetPlayer matching values.
/// </summary>
object GROUPSELECT_OnChange_9 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 500;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt( (GROUPSELECT  .UshortValue > 0) && (GROUPSELECT  .UshortValue <= NUMBEROFGROUPS  .Value) ))  ) ) 
                { 
                __context__.SourceCodeLine = 502;
                SIMPLSHARPDEVICEUI . SetPlayer ( GROUPSELECT  .IntValue ) ; 
                } 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Passes a group name to SetDefaultPlayerName only when the name is not empty; an empty string is
/// ignored.
/// </summary>
object GROUPNAMESELECT_OnChange_10 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 508;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt( GROUPNAMESELECT  .ToString() != ""))  ) ) 
                { 
                __context__.SourceCodeLine = 510;
                SIMPLSHARPDEVICEUI . SetDefaultPlayerName ( GROUPNAMESELECT  .ToString() ) ; 
                } 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Plays a favorite by number, using the same bounds check as group selection but against
/// NUMBEROFFAVORITES. With 4 favorites, 4 plays and 5 is dropped.
/// </summary>
object FAVORITESELECT_OnChange_11 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 516;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt( (FAVORITESELECT  .UshortValue > 0) && (FAVORITESELECT  .UshortValue <= NUMBEROFFAVORITES  .Value) ))  ) ) 
                { 
                __context__.SourceCodeLine = 518;
                SIMPLSHARPDEVICEUI . PlayFavorite ( FAVORITESELECT  .IntValue ) ; 
                } 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Plays a favorite by name. As with group names, an empty string is ignored.
/// </summary>
object FAVORITENAMESELECT_OnChange_12 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 524;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt( FAVORITENAMESELECT  .ToString() != ""))  ) ) 
                { 
                __context__.SourceCodeLine = 526;
                SIMPLSHARPDEVICEUI . PlayFavoriteByName ( FAVORITENAMESELECT  .ToString() ) ; 
                } 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// All 32 SELECTGROUP inputs share this handler. GetLastModifiedArrayIndex gives the one-based
/// position of the input that fired. Pushing the third input gives 3, which calls SetPlayer(3) only
/// if at least 3 groups are reported. With 10 groups, inputs 11 to 32 do nothing.
/// </summary>
object SELECTGROUP_OnPush_13 ( Object __EventInfo__ )
    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try 
    { 
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        ushort LASTPUSHED = 0;
        __context__.SourceCodeLine = 533;
        LASTPUSHED = (ushort) (Functions.GetLastModifiedArrayIndex( __SignalEventArg__ )); 
        __context__.SourceCodeLine = 535;
        if ( Functions.TestForTrue  ( ( Functions.BoolToInt( (LASTPUSHED > 0) && (LASTPUSHED <= NUMBEROFGROUPS  .Value) ))  ) ) 
            { 
            __context__.SourceCodeLine = 537;
            SIMPLSHARPDEVICEUI . SetPlayer ( (int) ( LASTPUSHED ) ) ; 
            } 
        
        
        }
        catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}
    
/// <summary>
/// The favorites version of SELECTGROUP_OnPush_13. The pushed position is checked against
/// NUMBEROFFAVORITES and then passed to PlayFavorite.
/// </summary>
object SELECTFAVORITE_OnPush_14 ( Object __EventInfo__ )
    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try 
    { 
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        ushort LASTPUSHED = 0;
        __context__.SourceCodeLine = 545;
        LASTPUSHED = (ushort) (Functions.GetLastModifiedArrayIndex( __SignalEventArg__ )); 
        __context__.SourceCodeLine = 547;
        if ( Functions.TestForTrue  ( ( Functions.BoolToInt( (LASTPUSHED > 0) && (LASTPUSHED <= NUMBEROFFAVORITES  .Value) ))  ) ) 
            { 
            __context__.SourceCodeLine = 549;
            SIMPLSHARPDEVICEUI . PlayFavorite ( (int) ( LASTPUSHED ) ) ; 
            } 
        
        
        }
        catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}
    
/// <summary>
/// Hands every change on FROM_MEDIA_PLAYER to the player's MessageIn without checking it, so an
/// empty string is passed on as well.
/// </summary>
object FROM_MEDIA_PLAYER_OnChange_15 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try 
        { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 557;
            SIMPLSHARPDEVICEUI . MessageIn ( FROM_MEDIA_PLAYER  .ToString() ) ; 
            
            
            }
            catch(System.Exception ErrorInEventHandler ) { ObjectCatchHandler(ErrorInEventHandler);}
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
     /// <summary>
     /// Startup entry point. It registers the callbacks first and then waits for initialization to
     /// complete. REGISTERDELEGATES reads SIMPLSHARPDEVICEUI, so the player object must already
     /// exist. An exception here goes to ObjectCatchHandler.
     /// </summary>
     public override object FunctionMain (  object __obj__ ) 
        { 
        try
        {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        __context__.SourceCodeLine = 568;
        REGISTERDELEGATES (  __context__  ) ; 
        __context__.SourceCodeLine = 569;
        WaitForInitializationComplete ( ) ; 
        
        
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler(); }
        return __obj__;
        }
        
    /// <summary>
    /// Creates every signal object and registers it in the base class's list under its index
    /// constant, then attaches the input handlers. Each signal must exist before a handler can be
    /// attached to it, so the attach calls come after all the creation steps.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        _SplusNVRAM = new SplusNVRAM( this );
        
        CONNECTIONSTATUSTEXT  = new CrestronString( InheritedStringEncoding, 40, this );
        
        PLAY = new DigitalInput( PLAY__DigitalInput__, this );
        m_DigitalInputList.Add( PLAY__DigitalInput__, PLAY );
        
        PAUSE = new DigitalInput( PAUSE__DigitalInput__, this );
        m_DigitalInputList.Add( PAUSE__DigitalInput__, PAUSE );
        
        NEXTTRACK = new DigitalInput( NEXTTRACK__DigitalInput__, this );
        m_DigitalInputList.Add( NEXTTRACK__DigitalInput__, NEXTTRACK );
        
        PREVIOUSTRACK = new DigitalInput( PREVIOUSTRACK__DigitalInput__, this );
        m_DigitalInputList.Add( PREVIOUSTRACK__DigitalInput__, PREVIOUSTRACK );
        
        VOLUMEUP = new DigitalInput( VOLUMEUP__DigitalInput__, this );
        m_DigitalInputList.Add( VOLUMEUP__DigitalInput__, VOLUMEUP );
        
        VOLUMEDOWN = new DigitalInput( VOLUMEDOWN__DigitalInput__, this );
        m_DigitalInputList.Add( VOLUMEDOWN__DigitalInput__, VOLUMEDOWN );
        
        MUTE = new DigitalInput( MUTE__DigitalInput__, this );
        m_DigitalInputList.Add( MUTE__DigitalInput__, MUTE );
        
        UNMUTE = new DigitalInput( UNMUTE__DigitalInput__, this );
        m_DigitalInputList.Add( UNMUTE__DigitalInput__, UNMUTE );
        
        // SELECTGROUP[i + 1] gets index 8 + i, so element 1 is index 8 and element 32 is index 39.
        // The array base is passed as well as the element's own index.
        SELECTGROUP = new InOutArray<DigitalInput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            SELECTGROUP[i+1] = new DigitalInput( SELECTGROUP__DigitalInput__ + i, SELECTGROUP__DigitalInput__, this );
            m_DigitalInputList.Add( SELECTGROUP__DigitalInput__ + i, SELECTGROUP[i+1] );
        }
        
        // Element 1 is index 40 and element 32 is index 71.
        SELECTFAVORITE = new InOutArray<DigitalInput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            SELECTFAVORITE[i+1] = new DigitalInput( SELECTFAVORITE__DigitalInput__ + i, SELECTFAVORITE__DigitalInput__, this );
            m_DigitalInputList.Add( SELECTFAVORITE__DigitalInput__ + i, SELECTFAVORITE[i+1] );
        }
        
        BUSY_FB = new DigitalOutput( BUSY_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( BUSY_FB__DigitalOutput__, BUSY_FB );
        
        DISCOVERINGGROUPS_FB = new DigitalOutput( DISCOVERINGGROUPS_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( DISCOVERINGGROUPS_FB__DigitalOutput__, DISCOVERINGGROUPS_FB );
        
        GETTINGFAVORITES_FB = new DigitalOutput( GETTINGFAVORITES_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( GETTINGFAVORITES_FB__DigitalOutput__, GETTINGFAVORITES_FB );
        
        ISPLAYING_FB = new DigitalOutput( ISPLAYING_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ISPLAYING_FB__DigitalOutput__, ISPLAYING_FB );
        
        ISPAUSED_FB = new DigitalOutput( ISPAUSED_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ISPAUSED_FB__DigitalOutput__, ISPAUSED_FB );
        
        ISBUFFERING_FB = new DigitalOutput( ISBUFFERING_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ISBUFFERING_FB__DigitalOutput__, ISBUFFERING_FB );
        
        ISIDLE_FB = new DigitalOutput( ISIDLE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ISIDLE_FB__DigitalOutput__, ISIDLE_FB );
        
        NEXTTRACKAVAILABLE_FB = new DigitalOutput( NEXTTRACKAVAILABLE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( NEXTTRACKAVAILABLE_FB__DigitalOutput__, NEXTTRACKAVAILABLE_FB );
        
        PREVIOUSTRACKAVAILABLE_FB = new DigitalOutput( PREVIOUSTRACKAVAILABLE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( PREVIOUSTRACKAVAILABLE_FB__DigitalOutput__, PREVIOUSTRACKAVAILABLE_FB );
        
        SHOWPROGRESS_FB = new DigitalOutput( SHOWPROGRESS_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( SHOWPROGRESS_FB__DigitalOutput__, SHOWPROGRESS_FB );
        
        ISMUTED_FB = new DigitalOutput( ISMUTED_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ISMUTED_FB__DigitalOutput__, ISMUTED_FB );
        
        ISFIXED_FB = new DigitalOutput( ISFIXED_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ISFIXED_FB__DigitalOutput__, ISFIXED_FB );
        
        // Output arrays use the same layout: 12 to 43 here and 44 to 75 for FAVORITESELECTED.
        GROUPSELECTED = new InOutArray<DigitalOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            GROUPSELECTED[i+1] = new DigitalOutput( GROUPSELECTED__DigitalOutput__ + i, this );
            m_DigitalOutputList.Add( GROUPSELECTED__DigitalOutput__ + i, GROUPSELECTED[i+1] );
        }
        
        FAVORITESELECTED = new InOutArray<DigitalOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            FAVORITESELECTED[i+1] = new DigitalOutput( FAVORITESELECTED__DigitalOutput__ + i, this );
            m_DigitalOutputList.Add( FAVORITESELECTED__DigitalOutput__ + i, FAVORITESELECTED[i+1] );
        }
        
        // Analog inputs take indexes 0 to 2 of the shared analog and serial input space.
        VOLUMELEVEL = new AnalogInput( VOLUMELEVEL__AnalogSerialInput__, this );
        m_AnalogInputList.Add( VOLUMELEVEL__AnalogSerialInput__, VOLUMELEVEL );
        
        GROUPSELECT = new AnalogInput( GROUPSELECT__AnalogSerialInput__, this );
        m_AnalogInputList.Add( GROUPSELECT__AnalogSerialInput__, GROUPSELECT );
        
        FAVORITESELECT = new AnalogInput( FAVORITESELECT__AnalogSerialInput__, this );
        m_AnalogInputList.Add( FAVORITESELECT__AnalogSerialInput__, FAVORITESELECT );
        
        // Analog outputs take indexes 0 to 7; the string outputs continue from 8.
        VOLUME_LEVEL_FB = new AnalogOutput( VOLUME_LEVEL_FB__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( VOLUME_LEVEL_FB__AnalogSerialOutput__, VOLUME_LEVEL_FB );
        
        NOWPLAYINGLENGTHSECONDS = new AnalogOutput( NOWPLAYINGLENGTHSECONDS__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( NOWPLAYINGLENGTHSECONDS__AnalogSerialOutput__, NOWPLAYINGLENGTHSECONDS );
        
        NOWPLAYINGPOSITIONSECONDS = new AnalogOutput( NOWPLAYINGPOSITIONSECONDS__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( NOWPLAYINGPOSITIONSECONDS__AnalogSerialOutput__, NOWPLAYINGPOSITIONSECONDS );
        
        NOWPLAYINGPOSITIONGAUGE = new AnalogOutput( NOWPLAYINGPOSITIONGAUGE__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( NOWPLAYINGPOSITIONGAUGE__AnalogSerialOutput__, NOWPLAYINGPOSITIONGAUGE );
        
        SELECTEDGROUP_FB = new AnalogOutput( SELECTEDGROUP_FB__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( SELECTEDGROUP_FB__AnalogSerialOutput__, SELECTEDGROUP_FB );
        
        NUMBEROFGROUPS = new AnalogOutput( NUMBEROFGROUPS__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( NUMBEROFGROUPS__AnalogSerialOutput__, NUMBEROFGROUPS );
        
        SELECTEDFAVORITE_FB = new AnalogOutput( SELECTEDFAVORITE_FB__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( SELECTEDFAVORITE_FB__AnalogSerialOutput__, SELECTEDFAVORITE_FB );
        
        NUMBEROFFAVORITES = new AnalogOutput( NUMBEROFFAVORITES__AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( NUMBEROFFAVORITES__AnalogSerialOutput__, NUMBEROFFAVORITES );
        
        // Serial inputs take indexes 3 to 5, after the three analog inputs, and each holds up to
        // 255 characters.
        GROUPNAMESELECT = new StringInput( GROUPNAMESELECT__AnalogSerialInput__, 255, this );
        m_StringInputList.Add( GROUPNAMESELECT__AnalogSerialInput__, GROUPNAMESELECT );
        
        FAVORITENAMESELECT = new StringInput( FAVORITENAMESELECT__AnalogSerialInput__, 255, this );
        m_StringInputList.Add( FAVORITENAMESELECT__AnalogSerialInput__, FAVORITENAMESELECT );
        
        FROM_MEDIA_PLAYER = new StringInput( FROM_MEDIA_PLAYER__AnalogSerialInput__, 255, this );
        m_StringInputList.Add( FROM_MEDIA_PLAYER__AnalogSerialInput__, FROM_MEDIA_PLAYER );
        
        NOWPLAYINGSTATIONNAME = new StringOutput( NOWPLAYINGSTATIONNAME__AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGSTATIONNAME__AnalogSerialOutput__, NOWPLAYINGSTATIONNAME );
        
        NOWPLAYINGTRACKNAME = new StringOutput( NOWPLAYINGTRACKNAME__AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGTRACKNAME__AnalogSerialOutput__, NOWPLAYINGTRACKNAME );
        
        NOWPLAYINGARTIST = new StringOutput( NOWPLAYINGARTIST__AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGARTIST__AnalogSerialOutput__, NOWPLAYINGARTIST );
        
        NOWPLAYINGALBUM = new StringOutput( NOWPLAYINGALBUM__AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGALBUM__AnalogSerialOutput__, NOWPLAYINGALBUM );
        
        NOWPLAYINGIMAGEURL = new StringOutput( NOWPLAYINGIMAGEURL__AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGIMAGEURL__AnalogSerialOutput__, NOWPLAYINGIMAGEURL );
        
        NOWPLAYINGLENGTHSECONDS__DOLLAR__ = new StringOutput( NOWPLAYINGLENGTHSECONDS__DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGLENGTHSECONDS__DOLLAR____AnalogSerialOutput__, NOWPLAYINGLENGTHSECONDS__DOLLAR__ );
        
        NOWPLAYINGPOSITIONSECONDS__DOLLAR__ = new StringOutput( NOWPLAYINGPOSITIONSECONDS__DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( NOWPLAYINGPOSITIONSECONDS__DOLLAR____AnalogSerialOutput__, NOWPLAYINGPOSITIONSECONDS__DOLLAR__ );
        
        PLAYBACKERROR = new StringOutput( PLAYBACKERROR__AnalogSerialOutput__, this );
        m_StringOutputList.Add( PLAYBACKERROR__AnalogSerialOutput__, PLAYBACKERROR );
        
        SELECTEDGROUPNAME = new StringOutput( SELECTEDGROUPNAME__AnalogSerialOutput__, this );
        m_StringOutputList.Add( SELECTEDGROUPNAME__AnalogSerialOutput__, SELECTEDGROUPNAME );
        
        SELECTEDFAVORITENAME = new StringOutput( SELECTEDFAVORITENAME__AnalogSerialOutput__, this );
        m_StringOutputList.Add( SELECTEDFAVORITENAME__AnalogSerialOutput__, SELECTEDFAVORITENAME );
        
        SELECTEDFAVORITEDESCRIPTION = new StringOutput( SELECTEDFAVORITEDESCRIPTION__AnalogSerialOutput__, this );
        m_StringOutputList.Add( SELECTEDFAVORITEDESCRIPTION__AnalogSerialOutput__, SELECTEDFAVORITEDESCRIPTION );
        
        SELECTEDFAVORITEIMAGEURL = new StringOutput( SELECTEDFAVORITEIMAGEURL__AnalogSerialOutput__, this );
        m_StringOutputList.Add( SELECTEDFAVORITEIMAGEURL__AnalogSerialOutput__, SELECTEDFAVORITEIMAGEURL );
        
        TO_MEDIA_PLAYER = new StringOutput( TO_MEDIA_PLAYER__AnalogSerialOutput__, this );
        m_StringOutputList.Add( TO_MEDIA_PLAYER__AnalogSerialOutput__, TO_MEDIA_PLAYER );
        
        // Indexes 21 to 25, element 1 at 21.
        NOWPLAYINGINFO = new InOutArray<StringOutput>( 5, this );
        for( uint i = 0; i < 5; i++ )
        {
            NOWPLAYINGINFO[i+1] = new StringOutput( NOWPLAYINGINFO__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( NOWPLAYINGINFO__AnalogSerialOutput__ + i, NOWPLAYINGINFO[i+1] );
        }
        
        // Indexes 26 to 57. The favorites arrays that follow take 58 to 89, 90 to 121 and 122 to
        // 153.
        GROUPNAMES = new InOutArray<StringOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            GROUPNAMES[i+1] = new StringOutput( GROUPNAMES__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( GROUPNAMES__AnalogSerialOutput__ + i, GROUPNAMES[i+1] );
        }
        
        FAVORITESNAMES = new InOutArray<StringOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            FAVORITESNAMES[i+1] = new StringOutput( FAVORITESNAMES__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( FAVORITESNAMES__AnalogSerialOutput__ + i, FAVORITESNAMES[i+1] );
        }
        
        FAVORITESDESCRIPTIONS = new InOutArray<StringOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            FAVORITESDESCRIPTIONS[i+1] = new StringOutput( FAVORITESDESCRIPTIONS__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( FAVORITESDESCRIPTIONS__AnalogSerialOutput__ + i, FAVORITESDESCRIPTIONS[i+1] );
        }
        
        FAVORITESIMAGEURLS = new InOutArray<StringOutput>( 32, this );
        for( uint i = 0; i < 32; i++ )
        {
            FAVORITESIMAGEURLS[i+1] = new StringOutput( FAVORITESIMAGEURLS__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( FAVORITESIMAGEURLS__AnalogSerialOutput__ + i, FAVORITESIMAGEURLS[i+1] );
        }
        
        
        // The buttons react to pushes only; releases have no handler.
        PLAY.OnDigitalPush.Add( new InputChangeHandlerWrapper( PLAY_OnPush_0, false ) );
        PAUSE.OnDigitalPush.Add( new InputChangeHandlerWrapper( PAUSE_OnPush_1, false ) );
        NEXTTRACK.OnDigitalPush.Add( new InputChangeHandlerWrapper( NEXTTRACK_OnPush_2, false ) );
        PREVIOUSTRACK.OnDigitalPush.Add( new InputChangeHandlerWrapper( PREVIOUSTRACK_OnPush_3, false ) );
        VOLUMEUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( VOLUMEUP_OnPush_4, false ) );
        VOLUMEDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( VOLUMEDOWN_OnPush_5, false ) );
        MUTE.OnDigitalPush.Add( new InputChangeHandlerWrapper( MUTE_OnPush_6, false ) );
        UNMUTE.OnDigitalPush.Add( new InputChangeHandlerWrapper( UNMUTE_OnPush_7, false ) );
        // Every element of an array gets the same handler, which uses GetLastModifiedArrayIndex to
        // find out which element fired.
        for( uint i = 0; i < 32; i++ )
            SELECTGROUP[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SELECTGROUP_OnPush_13, false ) );
            
        for( uint i = 0; i < 32; i++ )
            SELECTFAVORITE[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SELECTFAVORITE_OnPush_14, false ) );
            
        // Analog and serial inputs run their handler on each value change.
        VOLUMELEVEL.OnAnalogChange.Add( new InputChangeHandlerWrapper( VOLUMELEVEL_OnChange_8, true ) );
        GROUPSELECT.OnAnalogChange.Add( new InputChangeHandlerWrapper( GROUPSELECT_OnChange_9, true ) );
        GROUPNAMESELECT.OnSerialChange.Add( new InputChangeHandlerWrapper( GROUPNAMESELECT_OnChange_10, true ) );
        FAVORITESELECT.OnAnalogChange.Add( new InputChangeHandlerWrapper( FAVORITESELECT_OnChange_11, true ) );
        FAVORITENAMESELECT.OnSerialChange.Add( new InputChangeHandlerWrapper( FAVORITENAMESELECT_OnChange_12, true ) );
        FROM_MEDIA_PLAYER.OnSerialChange.Add( new InputChangeHandlerWrapper( FROM_MEDIA_PLAYER_OnChange_15, false ) );
        // Fills the NVRAM structure's attribute list and then hands the structure to the base
        // class.
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
        
    }
    
    /// <summary>
    /// Creates the player object that REGISTERDELEGATES and every handler and callback use. Until
    /// this runs, SIMPLSHARPDEVICEUI is null.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        SIMPLSHARPDEVICEUI = new CallaTo.DeviceMediaPlayer();
        
    }
    
    /// <summary>
    /// Passes the instance name, reference ID and string encoding to the SplusObject base; all
    /// setup happens in the two initialize methods.
    /// </summary>
    public CrestronModuleClass_WELRATRA_DEVICE_ENGINE_V2_1 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    
    /// <summary>
    /// Returns 1 for null and 0 otherwise, as an int rather than a bool.
    /// </summary>
    public int IsNull ( object obj )
    { 
        return (obj == null) ? 1 : 0;
    } 
    
    /// <summary>
    /// NVRAM structure with no fields; its attribute marks it as a structure for the framework.
    /// </summary>
    [SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
        
    
    }
    
    /// <summary>
    /// Wraps CEvent so that every bool result becomes 1 for true and 0 for false. Wait passes its
    /// timeout in milliseconds straight to the base.
    /// </summary>
    public class __CEvent__ : CEvent
    {
        public __CEvent__() {}
        public void Close() { base.Close(); }
        public int Reset() { return base.Reset() ? 1 : 0; }
        public int Set() { return base.Set() ? 1 : 0; }
        public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
    
    }
    
    /// <summary>
    /// Wraps CMutex in the same way. WaitForMutex returns 1 when the mutex is acquired and 0
    /// otherwise, and ReleaseMutex and Close call through unchanged.
    /// </summary>
    public class __CMutex__ : CMutex
    {
        public __CMutex__() {}
        public void Close() { base.Close(); }
        public void ReleaseMutex() { base.ReleaseMutex(); }
        public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
    
    }
    
}

}
