/*
 * Connects a touch-panel style set of page buttons to a CallaTo.GroupingUI instance, passing user
 * actions one way and list and status updates the other. Push handlers on the digital inputs
 * change the GROUPINGPAGE_FB and PLAYERPAGE_FB feedback and call methods on the GroupingUI. The
 * GroupingUI's seven delegate fields are pointed at this module's UPDATE methods, which copy its
 * properties and lists onto numbered outputs. LogosSplusInitialize builds every signal and wires
 * the push handlers, LogosSimplSharpInitialize creates the GroupingUI, and FunctionMain registers
 * the callbacks, which needs that instance to exist already. The group and player counts written
 * by the callbacks are also the upper bounds the selection handlers check pushed indices against.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron; 			
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using CallaTo;  

namespace CrestronModule_WELRATRA_GROUPING_ENGINE_V2_1
{
    /// <summary>
    /// The base SplusObject keeps the m_DigitalInputList, m_DigitalOutputList, m_AnalogOutputList
    /// and m_StringOutputList maps that LogosSplusInitialize fills, keyed by the join constants at
    /// the end of the class.
    /// </summary>
    public class CrestronModuleClass_WELRATRA_GROUPING_ENGINE_V2_1 : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        
        DigitalInput SHOWGROUPINGPAGE;
        DigitalInput DONE;
        DigitalInput CANCEL;
        /// <summary>
        /// 32 inputs indexed 1 to 32, all sharing one push handler; the handler learns which one
        /// was pushed from the event rather than from a separate method per button.
        /// </summary>
        InOutArray<DigitalInput> SELECTGROUP;
        InOutArray<DigitalInput> SELECTPLAYER;
        DigitalOutput BUSY_FB;
        DigitalOutput DISCOVERINGGROUPS_FB;
        DigitalOutput GROUPINGPAGE_FB;
        DigitalOutput PLAYERPAGE_FB;
        InOutArray<DigitalOutput> GROUPISPLAYING;
        InOutArray<DigitalOutput> PLAYERSELECTED;
        /// <summary>
        /// Written by three of the callbacks from NumberOfGroups and read back by
        /// SELECTGROUP_OnPush_1 as the highest group number it accepts.
        /// </summary>
        AnalogOutput NUMBEROFGROUPS;
        /// <summary>
        /// Written by UPDATEPLAYERLIST and read back by SELECTPLAYER_OnPush_2 as the highest player
        /// number it accepts.
        /// </summary>
        AnalogOutput NUMBEROFPLAYERS;
        InOutArray<AnalogOutput> NUMBEROFPLAYERSINGROUP;
        StringOutput PLAYERPAGENOWPLAYINGIMAGEURL;
        /// <summary>
        /// Five slots filled in a fixed order by UPDATENOWPLAYINGINFO: track name, artist, album,
        /// container name, provider name.
        /// </summary>
        InOutArray<StringOutput> PLAYERPAGENOWPLAYINGINFO;
        InOutArray<StringOutput> GROUPNAME;
        /// <summary>
        /// PLAYER1NAME to PLAYER4NAME are parallel arrays indexed by group number, so element g of
        /// each holds one name for group g.
        /// </summary>
        InOutArray<StringOutput> PLAYER1NAME;
        InOutArray<StringOutput> PLAYER2NAME;
        InOutArray<StringOutput> PLAYER3NAME;
        InOutArray<StringOutput> PLAYER4NAME;
        InOutArray<StringOutput> GROUPNOWPLAYING;
        InOutArray<StringOutput> GROUPNOWPLAYINGIMAGEURL;
        InOutArray<StringOutput> PLAYERNAMES;
        /// <summary>
        /// Created in LogosSimplSharpInitialize; every push handler and every callback goes through
        /// this one instance.
        /// </summary>
        CallaTo.GroupingUI SIMPLSHARPGROUPINGUI;
        CrestronString CONNECTIONSTATUSTEXT;
        /// <summary>
        /// Toggles the grouping page. The current GROUPINGPAGE_FB value is the only record of
        /// whether the page is open, so the output doubles as state.
        /// </summary>
        object SHOWGROUPINGPAGE_OnPush_0 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            // Each push handler has the same frame: exceptions go to ObjectCatchHandler, and
            // ObjectFinallyHandler receives the same event arguments whether or not the body
            // threw.
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                __context__.SourceCodeLine = 226;
                if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (GROUPINGPAGE_FB.Value == 0))  ) ) 
                    { 
                    __context__.SourceCodeLine = 228;
                    GROUPINGPAGE_FB.Value = (ushort) ( 1 ) ; 
                    __context__.SourceCodeLine = 229;
                    // The page flag is raised before the grouping info is requested from the
                    // GroupingUI.
                    SIMPLSHARPGROUPINGUI.GetGroupingInfo ( ) ; 
                    } 
                
                else 
                    { 
                    __context__.SourceCodeLine = 233;
                    // Closing clears both page flags, so an open player page is closed along with
                    // the grouping page, and event subscriptions are then dropped.
                    GROUPINGPAGE_FB.Value = (ushort) ( 0 ) ; 
                    __context__.SourceCodeLine = 234;
                    PLAYERPAGE_FB.Value = (ushort) ( 0 ) ; 
                    __context__.SourceCodeLine = 235;
                    SIMPLSHARPGROUPINGUI.UnsubscribeToEvents ( ) ; 
                    } 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    /// <summary>
    /// Selects a group and opens the player page for it.
    /// </summary>
    object SELECTGROUP_OnPush_1 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            ushort VALUE = 0;
            
            
            __context__.SourceCodeLine = 242;
            // Gives the 1-based position of the pushed element, so SELECTGROUP[3] yields 3.
            VALUE = (ushort) ( Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ) ; 
            __context__.SourceCodeLine = 244;
            // Accepts only 1 to the current group count. With NUMBEROFGROUPS at 2, pushing
            // SELECTGROUP[3] gives 3 > 2 and SetGroup is skipped; a count of 0 rejects every push.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt ( Functions.TestForTrue ( Functions.BoolToInt( (VALUE > 0) ) ) && Functions.TestForTrue ( Functions.BoolToInt( (VALUE <= NUMBEROFGROUPS.Value) ) )))  ) ) 
                { 
                __context__.SourceCodeLine = 246;
                SIMPLSHARPGROUPINGUI.SetGroup ( (int)( VALUE )) ; 
                } 
            
            // Runs outside the range check, so the player page opens even when the pushed index
            // was rejected.
            __context__.SourceCodeLine = 249;
            PLAYERPAGE_FB.Value = (ushort) ( 1 ) ; 
            
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Passes a pushed player number to the GroupingUI. No PLAYERSELECTED output is set here; those
/// change only in UPDATEPLAYERSSELECTEDLIST.
/// </summary>
object SELECTPLAYER_OnPush_2 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        ushort VALUE = 0;
        
        
        __context__.SourceCodeLine = 255;
        VALUE = (ushort) ( Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ) ; 
        __context__.SourceCodeLine = 257;
        // Same bounds rule as group selection, with NUMBEROFPLAYERS as the limit; with 4 players a
        // push on element 5 is ignored.
        if  ( Functions.TestForTrue  ( ( Functions.BoolToInt ( Functions.TestForTrue ( Functions.BoolToInt( (VALUE > 0) ) ) && Functions.TestForTrue ( Functions.BoolToInt( (VALUE <= NUMBEROFPLAYERS.Value) ) )))  ) ) 
            { 
            __context__.SourceCodeLine = 259;
            SIMPLSHARPGROUPINGUI.UpdatePlayerSelectedFeedback ( (int)( VALUE )) ; 
            } 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Leaves the player page for the grouping page and asks the GroupingUI to apply the player
/// changes. Unlike CANCEL and the page toggle, it does not unsubscribe from events.
/// </summary>
object DONE_OnPush_3 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 266;
        PLAYERPAGE_FB.Value = (ushort) ( 0 ) ; 
        __context__.SourceCodeLine = 267;
        GROUPINGPAGE_FB.Value = (ushort) ( 1 ) ; 
        __context__.SourceCodeLine = 268;
        SIMPLSHARPGROUPINGUI.AddOrRemovePlayers ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Leaves the player page without AddOrRemovePlayers, asks for fresh now-playing and playback data,
/// and only after both requests unsubscribes from events.
/// </summary>
object CANCEL_OnPush_4 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 273;
        PLAYERPAGE_FB.Value = (ushort) ( 0 ) ; 
        __context__.SourceCodeLine = 274;
        GROUPINGPAGE_FB.Value = (ushort) ( 1 ) ; 
        __context__.SourceCodeLine = 275;
        SIMPLSHARPGROUPINGUI.GroupsNowPlayingInfoRefresh ( ) ; 
        __context__.SourceCodeLine = 276;
        SIMPLSHARPGROUPINGUI.GroupsPlaybackStatusRefresh ( ) ; 
        __context__.SourceCodeLine = 277;
        SIMPLSHARPGROUPINGUI.UnsubscribeToEvents ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

             /// <summary>
             /// Points each of the seven GroupingUI delegate fields at one UPDATE method.
             /// Assigning, not adding, means a second call replaces the earlier handlers instead of
             /// doubling them.
             /// </summary>
             private void REGISTERDELEGATES( SplusExecutionContext __context__ )
    {
        __context__.SourceCodeLine = 98;
        SIMPLSHARPGROUPINGUI.PlayerBusyUpdate = new DelegateFn( UPDATEBUSYSTATUS ) ; 
        __context__.SourceCodeLine = 99;
        SIMPLSHARPGROUPINGUI.PlayersListUpdate = new DelegateFn( UPDATEPLAYERLIST ) ; 
        __context__.SourceCodeLine = 100;
        SIMPLSHARPGROUPINGUI.PlayersSelectedUpdate = new DelegateFn( UPDATEPLAYERSSELECTEDLIST ) ; 
        __context__.SourceCodeLine = 101;
        SIMPLSHARPGROUPINGUI.GroupsListUpdate = new DelegateFn( UPDATEGROUPSLIST ) ; 
        __context__.SourceCodeLine = 102;
        SIMPLSHARPGROUPINGUI.GroupsNowPlayingUpdate = new DelegateFn( UPDATEGROUPSNOWPLAYINGINFO ) ; 
        __context__.SourceCodeLine = 103;
        SIMPLSHARPGROUPINGUI.GroupsPlaybackStatusUpdate = new DelegateFn( UPDATEGROUPSPLAYBACKSTATUS ) ; 
        __context__.SourceCodeLine = 104;
        SIMPLSHARPGROUPINGUI.NowPlayingInfoUpdate = new DelegateFn( UPDATENOWPLAYINGINFO ) ; 
        
    }
    
/// <summary>
/// Callback for PlayerBusyUpdate. It reads two string-valued flags from the GroupingUI and sets
/// BUSY_FB and DISCOVERINGGROUPS_FB to 1 or 0.
/// </summary>
public void UPDATEBUSYSTATUS ( )
    {
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 110;
            // Only a value equal to the lowercase text "true" raises BUSY_FB; any other value,
            // including an empty one, clears it.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPGROUPINGUI.BusyStatus == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 111;
                BUSY_FB.Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 113;
                BUSY_FB.Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 115;
            // While groups are being discovered, both pages are forced closed and events
            // unsubscribed, the same teardown the page toggle performs when closing.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPGROUPINGUI.DiscoveringGroups == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 117;
                DISCOVERINGGROUPS_FB.Value = (ushort) ( 1 ) ; 
                __context__.SourceCodeLine = 118;
                GROUPINGPAGE_FB.Value = (ushort) ( 0 ) ; 
                __context__.SourceCodeLine = 119;
                PLAYERPAGE_FB.Value = (ushort) ( 0 ) ; 
                __context__.SourceCodeLine = 120;
                SIMPLSHARPGROUPINGUI.UnsubscribeToEvents ( ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 123;
                DISCOVERINGGROUPS_FB.Value = (ushort) ( 0 ) ; 
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Callback for PlayersListUpdate: publishes the player count and copies each name into
/// PLAYERNAMES.
/// </summary>
public void UPDATEPLAYERLIST ( )
    {
        ushort IPINDEX = 0;
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 130;
            NUMBEROFPLAYERS.Value = (ushort) ( SIMPLSHARPGROUPINGUI.NumberOfPlayers ) ; 
            __context__.SourceCodeLine = 131;
            // The loop limit is read once, before the loop starts. The step is fixed at 1, so the
            // first branch of the loop condition is always the one tested.
            ushort __FN_FOREND_VAL__1 = (ushort)SIMPLSHARPGROUPINGUI.NumberOfPlayers; 
            ushort __FN_FORSTEP_VAL__1 = (ushort)1;
            for ( IPINDEX  = 1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (IPINDEX  >= 1) && (IPINDEX  <= __FN_FOREND_VAL__1) ) : ( (IPINDEX  <= 1) && (IPINDEX  >= __FN_FOREND_VAL__1) ) ; IPINDEX  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 133;
                // List index is output index minus one. With 3 players, ListOfPlayerNames[0..2] go
                // to PLAYERNAMES[1..3]; outputs 4 and above keep whatever they last held, and a
                // count of 0 writes nothing.
                PLAYERNAMES [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.ListOfPlayerNames [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 131;
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Callback for PlayersSelectedUpdate: turns each entry of ListOfSelectedFeedback into a 1 or 0 on
/// the matching PLAYERSELECTED output.
/// </summary>
public void UPDATEPLAYERSSELECTEDLIST ( )
    {
        ushort IPINDEX = 0;
        
        CrestronString SELECTEDSTATUS;
        // Ten characters is enough for "True" or "False", the texts the comparison below
        // distinguishes between.
        SELECTEDSTATUS  = new CrestronString( InheritedStringEncoding, 10, this );
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 142;
            ushort __FN_FOREND_VAL__1 = (ushort)SIMPLSHARPGROUPINGUI.NumberOfPlayers; 
            ushort __FN_FORSTEP_VAL__1 = (ushort)1;
            for ( IPINDEX  = 1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (IPINDEX  >= 1) && (IPINDEX  <= __FN_FOREND_VAL__1) ) : ( (IPINDEX  <= 1) && (IPINDEX  >= __FN_FOREND_VAL__1) ) ; IPINDEX  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 144;
                // Each entry is turned into text before the comparison, so the test is on its
                // string form rather than on its value.
                SELECTEDSTATUS  .UpdateValue ( SIMPLSHARPGROUPINGUI.ListOfSelectedFeedback [ (IPINDEX - 1) ] . ToString ( )  ) ; 
                __context__.SourceCodeLine = 146;
                // Compared against "True", the way .NET renders a boolean true, unlike the
                // lowercase "true" tested in UPDATEBUSYSTATUS. Any other text clears the output.
                if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SELECTEDSTATUS == "True"))  ) ) 
                    { 
                    __context__.SourceCodeLine = 148;
                    PLAYERSELECTED[ IPINDEX] . Value = (ushort) ( 1 ) ; 
                    } 
                
                else 
                    { 
                    __context__.SourceCodeLine = 151;
                    PLAYERSELECTED[ IPINDEX] . Value = (ushort) ( 0 ) ; 
                    } 
                
                __context__.SourceCodeLine = 142;
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Callback for GroupsListUpdate: publishes the group count and, for each group, up to four player
/// names from four parallel lists.
/// </summary>
public void UPDATEGROUPSLIST ( )
    {
        ushort IPINDEX = 0;
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 168;
            NUMBEROFGROUPS.Value = (ushort) ( SIMPLSHARPGROUPINGUI.NumberOfGroups ) ; 
            __context__.SourceCodeLine = 169;
            ushort __FN_FOREND_VAL__1 = (ushort)SIMPLSHARPGROUPINGUI.NumberOfGroups; 
            ushort __FN_FORSTEP_VAL__1 = (ushort)1;
            for ( IPINDEX  = 1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (IPINDEX  >= 1) && (IPINDEX  <= __FN_FOREND_VAL__1) ) : ( (IPINDEX  <= 1) && (IPINDEX  >= __FN_FOREND_VAL__1) ) ; IPINDEX  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 171;
                // For group g, entry g-1 of each of Player1Name to Player4Name goes to element g
                // of the matching output array; with 2 groups, elements 1 and 2 of each are
                // written.
                PLAYER1NAME [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.Player1Name [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 172;
                PLAYER2NAME [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.Player2Name [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 173;
                PLAYER3NAME [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.Player3Name [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 174;
                PLAYER4NAME [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.Player4Name [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 169;
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Callback for GroupsNowPlayingUpdate: copies each group's now-playing text and image URL onto the
/// group-indexed outputs.
/// </summary>
public void UPDATEGROUPSNOWPLAYINGINFO ( )
    {
        ushort IPINDEX = 0;
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 181;
            // The count is republished here as well, so NUMBEROFGROUPS matches the lists just
            // copied and the SELECTGROUP bound follows the latest data.
            NUMBEROFGROUPS.Value = (ushort) ( SIMPLSHARPGROUPINGUI.NumberOfGroups ) ; 
            __context__.SourceCodeLine = 182;
            ushort __FN_FOREND_VAL__1 = (ushort)SIMPLSHARPGROUPINGUI.NumberOfGroups; 
            ushort __FN_FORSTEP_VAL__1 = (ushort)1;
            for ( IPINDEX  = 1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (IPINDEX  >= 1) && (IPINDEX  <= __FN_FOREND_VAL__1) ) : ( (IPINDEX  <= 1) && (IPINDEX  >= __FN_FOREND_VAL__1) ) ; IPINDEX  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 184;
                GROUPNOWPLAYING [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.ListOfNowPlayingInfo [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 185;
                GROUPNOWPLAYINGIMAGEURL [ IPINDEX]  .UpdateValue ( SIMPLSHARPGROUPINGUI.ListOfNowPlayingImageURL [ (IPINDEX - 1) ]  ) ; 
                __context__.SourceCodeLine = 182;
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Callback for GroupsPlaybackStatusUpdate: turns each entry of ListOfPlaybackStatus into a 1 or 0
/// on GROUPISPLAYING, by the same "True" text test used for player selection.
/// </summary>
public void UPDATEGROUPSPLAYBACKSTATUS ( )
    {
        ushort IPINDEX = 0;
        
        CrestronString ISLISTENING;
        ISLISTENING  = new CrestronString( InheritedStringEncoding, 10, this );
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 193;
            NUMBEROFGROUPS.Value = (ushort) ( SIMPLSHARPGROUPINGUI.NumberOfGroups ) ; 
            __context__.SourceCodeLine = 194;
            ushort __FN_FOREND_VAL__1 = (ushort)SIMPLSHARPGROUPINGUI.NumberOfGroups; 
            ushort __FN_FORSTEP_VAL__1 = (ushort)1;
            for ( IPINDEX  = 1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (IPINDEX  >= 1) && (IPINDEX  <= __FN_FOREND_VAL__1) ) : ( (IPINDEX  <= 1) && (IPINDEX  >= __FN_FOREND_VAL__1) ) ; IPINDEX  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 196;
                // The ten-character string holds the text form of one entry at a time; it is
                // overwritten on every pass.
                ISLISTENING  .UpdateValue ( SIMPLSHARPGROUPINGUI.ListOfPlaybackStatus [ (IPINDEX - 1) ] . ToString ( )  ) ; 
                __context__.SourceCodeLine = 198;
                if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (ISLISTENING == "True"))  ) ) 
                    { 
                    __context__.SourceCodeLine = 200;
                    GROUPISPLAYING[ IPINDEX] . Value = (ushort) ( 1 ) ; 
                    } 
                
                else 
                    { 
                    __context__.SourceCodeLine = 203;
                    GROUPISPLAYING[ IPINDEX] . Value = (ushort) ( 0 ) ; 
                    } 
                
                __context__.SourceCodeLine = 194;
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Callback for NowPlayingInfoUpdate: copies five single values into the fixed
/// PLAYERPAGENOWPLAYINGINFO slots and the image URL into its own output, without looping or counts.
/// </summary>
public void UPDATENOWPLAYINGINFO ( )
    {
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 210;
            PLAYERPAGENOWPLAYINGINFO [ 1]  .UpdateValue ( SIMPLSHARPGROUPINGUI.NowPlayingTrackName  ) ; 
            __context__.SourceCodeLine = 211;
            PLAYERPAGENOWPLAYINGINFO [ 2]  .UpdateValue ( SIMPLSHARPGROUPINGUI.NowPlayingArtist  ) ; 
            __context__.SourceCodeLine = 212;
            PLAYERPAGENOWPLAYINGINFO [ 3]  .UpdateValue ( SIMPLSHARPGROUPINGUI.NowPlayingAlbum  ) ; 
            __context__.SourceCodeLine = 213;
            PLAYERPAGENOWPLAYINGINFO [ 4]  .UpdateValue ( SIMPLSHARPGROUPINGUI.NowPlayingContainerName  ) ; 
            __context__.SourceCodeLine = 214;
            PLAYERPAGENOWPLAYINGINFO [ 5]  .UpdateValue ( SIMPLSHARPGROUPINGUI.NowPlayingProviderName  ) ; 
            __context__.SourceCodeLine = 215;
            PLAYERPAGENOWPLAYINGIMAGEURL  .UpdateValue ( SIMPLSHARPGROUPINGUI.NowPlayingImageURL  ) ; 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// Registers the callbacks first and only then waits for initialization to complete, so the
/// delegates are in place by the time that wait returns.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        __context__.SourceCodeLine = 312;
        REGISTERDELEGATES  (  __context__  ) ; 
        __context__.SourceCodeLine = 313;
        WaitForInitializationComplete ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( ); }
    return __obj__;
    }
    
/// <summary>
/// Builds every input and output with its join number, records each in the base class map under
/// that number, then attaches the push handlers.
/// </summary>
public override void LogosSplusInitialize()
{
    _SplusNVRAM = new SplusNVRAM( this );
    
    // Forty-character string, not read or written by any shown method after this point.
    CONNECTIONSTATUSTEXT  = new CrestronString( InheritedStringEncoding, 40, this );
    
    SHOWGROUPINGPAGE = new DigitalInput( SHOWGROUPINGPAGE__DigitalInput__, this );
    m_DigitalInputList.Add( SHOWGROUPINGPAGE__DigitalInput__, SHOWGROUPINGPAGE );
    
    DONE = new DigitalInput( DONE__DigitalInput__, this );
    m_DigitalInputList.Add( DONE__DigitalInput__, DONE );
    
    CANCEL = new DigitalInput( CANCEL__DigitalInput__, this );
    m_DigitalInputList.Add( CANCEL__DigitalInput__, CANCEL );
    
    // Arrays are 1-based: element i+1 gets join base + i. SELECTGROUP[1] is join 3 and
    // SELECTGROUP[32] is join 34, which is why SELECTPLAYER starts at 35.
    SELECTGROUP = new InOutArray<DigitalInput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        SELECTGROUP[i+1] = new DigitalInput( SELECTGROUP__DigitalInput__ + i, SELECTGROUP__DigitalInput__, this );
        m_DigitalInputList.Add( SELECTGROUP__DigitalInput__ + i, SELECTGROUP[i+1] );
    }
    
    SELECTPLAYER = new InOutArray<DigitalInput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        SELECTPLAYER[i+1] = new DigitalInput( SELECTPLAYER__DigitalInput__ + i, SELECTPLAYER__DigitalInput__, this );
        m_DigitalInputList.Add( SELECTPLAYER__DigitalInput__ + i, SELECTPLAYER[i+1] );
    }
    
    BUSY_FB = new DigitalOutput( BUSY_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( BUSY_FB__DigitalOutput__, BUSY_FB );
    
    DISCOVERINGGROUPS_FB = new DigitalOutput( DISCOVERINGGROUPS_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( DISCOVERINGGROUPS_FB__DigitalOutput__, DISCOVERINGGROUPS_FB );
    
    GROUPINGPAGE_FB = new DigitalOutput( GROUPINGPAGE_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( GROUPINGPAGE_FB__DigitalOutput__, GROUPINGPAGE_FB );
    
    PLAYERPAGE_FB = new DigitalOutput( PLAYERPAGE_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( PLAYERPAGE_FB__DigitalOutput__, PLAYERPAGE_FB );
    
    // GROUPISPLAYING takes digital output joins 4 to 35, so PLAYERSELECTED begins at 36.
    GROUPISPLAYING = new InOutArray<DigitalOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        GROUPISPLAYING[i+1] = new DigitalOutput( GROUPISPLAYING__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( GROUPISPLAYING__DigitalOutput__ + i, GROUPISPLAYING[i+1] );
    }
    
    PLAYERSELECTED = new InOutArray<DigitalOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        PLAYERSELECTED[i+1] = new DigitalOutput( PLAYERSELECTED__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( PLAYERSELECTED__DigitalOutput__ + i, PLAYERSELECTED[i+1] );
    }
    
    // Analog and string outputs are numbered in one shared sequence: the two counts take 0 and 1,
    // the image URL 2, NUMBEROFPLAYERSINGROUP 3 to 34, and the five info slots 35 to 39.
    NUMBEROFGROUPS = new AnalogOutput( NUMBEROFGROUPS__AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( NUMBEROFGROUPS__AnalogSerialOutput__, NUMBEROFGROUPS );
    
    NUMBEROFPLAYERS = new AnalogOutput( NUMBEROFPLAYERS__AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( NUMBEROFPLAYERS__AnalogSerialOutput__, NUMBEROFPLAYERS );
    
    NUMBEROFPLAYERSINGROUP = new InOutArray<AnalogOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        NUMBEROFPLAYERSINGROUP[i+1] = new AnalogOutput( NUMBEROFPLAYERSINGROUP__AnalogSerialOutput__ + i, this );
        m_AnalogOutputList.Add( NUMBEROFPLAYERSINGROUP__AnalogSerialOutput__ + i, NUMBEROFPLAYERSINGROUP[i+1] );
    }
    
    PLAYERPAGENOWPLAYINGIMAGEURL = new StringOutput( PLAYERPAGENOWPLAYINGIMAGEURL__AnalogSerialOutput__, this );
    m_StringOutputList.Add( PLAYERPAGENOWPLAYINGIMAGEURL__AnalogSerialOutput__, PLAYERPAGENOWPLAYINGIMAGEURL );
    
    // Only five elements, unlike the 32 of the other arrays, matching the five fixed values
    // UPDATENOWPLAYINGINFO writes.
    PLAYERPAGENOWPLAYINGINFO = new InOutArray<StringOutput>( 5, this );
    for( uint i = 0; i < 5; i++ )
    {
        PLAYERPAGENOWPLAYINGINFO[i+1] = new StringOutput( PLAYERPAGENOWPLAYINGINFO__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( PLAYERPAGENOWPLAYINGINFO__AnalogSerialOutput__ + i, PLAYERPAGENOWPLAYINGINFO[i+1] );
    }
    
    // From here each 32-element string array takes the next block of 32 joins: GROUPNAME 40 to 71,
    // through PLAYERNAMES 264 to 295.
    GROUPNAME = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        GROUPNAME[i+1] = new StringOutput( GROUPNAME__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( GROUPNAME__AnalogSerialOutput__ + i, GROUPNAME[i+1] );
    }
    
    PLAYER1NAME = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        PLAYER1NAME[i+1] = new StringOutput( PLAYER1NAME__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( PLAYER1NAME__AnalogSerialOutput__ + i, PLAYER1NAME[i+1] );
    }
    
    PLAYER2NAME = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        PLAYER2NAME[i+1] = new StringOutput( PLAYER2NAME__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( PLAYER2NAME__AnalogSerialOutput__ + i, PLAYER2NAME[i+1] );
    }
    
    PLAYER3NAME = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        PLAYER3NAME[i+1] = new StringOutput( PLAYER3NAME__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( PLAYER3NAME__AnalogSerialOutput__ + i, PLAYER3NAME[i+1] );
    }
    
    PLAYER4NAME = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        PLAYER4NAME[i+1] = new StringOutput( PLAYER4NAME__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( PLAYER4NAME__AnalogSerialOutput__ + i, PLAYER4NAME[i+1] );
    }
    
    GROUPNOWPLAYING = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        GROUPNOWPLAYING[i+1] = new StringOutput( GROUPNOWPLAYING__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( GROUPNOWPLAYING__AnalogSerialOutput__ + i, GROUPNOWPLAYING[i+1] );
    }
    
    GROUPNOWPLAYINGIMAGEURL = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        GROUPNOWPLAYINGIMAGEURL[i+1] = new StringOutput( GROUPNOWPLAYINGIMAGEURL__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( GROUPNOWPLAYINGIMAGEURL__AnalogSerialOutput__ + i, GROUPNOWPLAYINGIMAGEURL[i+1] );
    }
    
    PLAYERNAMES = new InOutArray<StringOutput>( 32, this );
    for( uint i = 0; i < 32; i++ )
    {
        PLAYERNAMES[i+1] = new StringOutput( PLAYERNAMES__AnalogSerialOutput__ + i, this );
        m_StringOutputList.Add( PLAYERNAMES__AnalogSerialOutput__ + i, PLAYERNAMES[i+1] );
    }
    
    
    // Handlers are attached only after every signal exists. All 32 elements of each input array
    // share one handler, which tells them apart by the last modified array index.
    SHOWGROUPINGPAGE.OnDigitalPush.Add( new InputChangeHandlerWrapper( SHOWGROUPINGPAGE_OnPush_0, false ) );
    for( uint i = 0; i < 32; i++ )
        SELECTGROUP[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SELECTGROUP_OnPush_1, false ) );
        
    for( uint i = 0; i < 32; i++ )
        SELECTPLAYER[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SELECTPLAYER_OnPush_2, false ) );
        
    DONE.OnDigitalPush.Add( new InputChangeHandlerWrapper( DONE_OnPush_3, false ) );
    CANCEL.OnDigitalPush.Add( new InputChangeHandlerWrapper( CANCEL_OnPush_4, false ) );
    
    // The NVRAM structure declares no fields, so there is nothing in it to keep.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
}

/// <summary>
/// Creates the GroupingUI with its default constructor; no properties or callbacks are set here,
/// since REGISTERDELEGATES does that in FunctionMain.
/// </summary>
public override void LogosSimplSharpInitialize()
{
    SIMPLSHARPGROUPINGUI = new CallaTo.GroupingUI();
    
    
}

/// <summary>
/// Passes the instance name, reference ID and string encoding straight to SplusObject and does
/// nothing else.
/// </summary>
public CrestronModuleClass_WELRATRA_GROUPING_ENGINE_V2_1 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}




/// <summary>
/// Join numbers per signal kind. Each array constant is the previous block's start plus its size,
/// for example 3 + 32 = 35, so no two signals share a join.
/// </summary>
const uint SHOWGROUPINGPAGE__DigitalInput__ = 0;
const uint DONE__DigitalInput__ = 1;
const uint CANCEL__DigitalInput__ = 2;
const uint SELECTGROUP__DigitalInput__ = 3;
const uint SELECTPLAYER__DigitalInput__ = 35;
const uint BUSY_FB__DigitalOutput__ = 0;
const uint DISCOVERINGGROUPS_FB__DigitalOutput__ = 1;
const uint GROUPINGPAGE_FB__DigitalOutput__ = 2;
const uint PLAYERPAGE_FB__DigitalOutput__ = 3;
const uint GROUPISPLAYING__DigitalOutput__ = 4;
const uint PLAYERSELECTED__DigitalOutput__ = 36;
/// <summary>
/// Analog and string outputs share one numbering, so these values continue across both kinds
/// instead of restarting at 0.
/// </summary>
const uint NUMBEROFGROUPS__AnalogSerialOutput__ = 0;
const uint NUMBEROFPLAYERS__AnalogSerialOutput__ = 1;
const uint PLAYERPAGENOWPLAYINGIMAGEURL__AnalogSerialOutput__ = 2;
const uint NUMBEROFPLAYERSINGROUP__AnalogSerialOutput__ = 3;
const uint PLAYERPAGENOWPLAYINGINFO__AnalogSerialOutput__ = 35;
const uint GROUPNAME__AnalogSerialOutput__ = 40;
const uint PLAYER1NAME__AnalogSerialOutput__ = 72;
const uint PLAYER2NAME__AnalogSerialOutput__ = 104;
const uint PLAYER3NAME__AnalogSerialOutput__ = 136;
const uint PLAYER4NAME__AnalogSerialOutput__ = 168;
const uint GROUPNOWPLAYING__AnalogSerialOutput__ = 200;
const uint GROUPNOWPLAYINGIMAGEURL__AnalogSerialOutput__ = 232;
const uint PLAYERNAMES__AnalogSerialOutput__ = 264;

SplusNVRAM _SplusNVRAM = null;

/// <summary>
/// Returns 1 for null and 0 otherwise, giving an int rather than a bool.
/// </summary>
public int IsNull( object obj ){ return (obj == null) ? 1 : 0; }


/// <summary>
/// Empty structure handed to the base class through the NVRAM property at the end of
/// LogosSplusInitialize.
/// </summary>
[SplusStructAttribute(-1, true, false)]
public class SplusNVRAM : SplusStructureBase
{

    public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
    
    
};

/// <summary>
/// Wraps CEvent so Reset, Set and Wait return 1 or 0 instead of a bool. The members hide rather
/// than override, so a call through a CEvent reference reaches the base versions.
/// </summary>
public class __CEvent__ : CEvent
{
    public __CEvent__() : base() {}
    public new void Close() { base.Close();}
    public new int Reset() { return base.Reset() ? 1 : 0; }
    public new int Set() { return base.Set() ? 1 : 0; }
    public new int Wait(int timeOutInMs) { return base.Wait(timeOutInMs) ? 1 : 0; }
}
/// <summary>
/// Wraps CMutex in the same way, turning the bool result of WaitForMutex into 1 or 0 and hiding the
/// base members rather than overriding them.
/// </summary>
public class __CMutex__ : CMutex
{
    public __CMutex__() : base() {}
    public new void Close() { base.Close();}
    public new void ReleaseMutex() { base.ReleaseMutex();}
    public new int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
}
}
}
