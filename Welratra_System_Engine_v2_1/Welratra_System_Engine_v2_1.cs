/*
 * Connects the SIMPL program's digital joins to one CallaTo.SystemDriver. Five digital inputs each
 * call a single driver method when pushed: two switch its logger on or off, and three print
 * diagnostics. The driver calls back UPDATEBUSYSTATUS through its PlayerBusyUpdate delegate, and
 * that method copies four string flags from the driver onto four digital outputs. The host must
 * call LogosSplusInitialize to build the signals and handlers, then LogosSimplSharpInitialize to
 * create the driver, then FunctionMain, which registers the callback and starts the driver; the
 * driver field is null until the second step, so a push or FunctionMain before it would fail.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron; 			
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using CallaTo;  

namespace CrestronModule_WELRATRA_SYSTEM_ENGINE_V2_1
{
    public class CrestronModuleClass_WELRATRA_SYSTEM_ENGINE_V2_1 : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        
        DigitalInput DEBUG_ON;
        DigitalInput DEBUG_OFF;
        DigitalInput PRINT_DISCOVERY_INFO;
        DigitalInput PRINT_GROUP_TOPOLOGY;
        DigitalInput PRINT_PLAYER_LIST;
        DigitalOutput BUSY_FB;
        DigitalOutput DISCOVERINGGROUPS_FB;
        DigitalOutput GETTINGFAVORITES_FB;
        DigitalOutput SYSTEMCOMPLETE_FB;
        /// <summary>
        /// Created in LogosSimplSharpInitialize and used by every handler and by the callback; null
        /// before that call.
        /// </summary>
        CallaTo.SystemDriver SIMPLSHARPSYSTEMDRIVER;
        /// <summary>
        /// Runs once per rising edge of DEBUG_ON, because it is added to OnDigitalPush; releasing
        /// the input does nothing. Any exception from the driver goes to ObjectCatchHandler, and
        /// ObjectFinallyHandler runs whether or not the call failed.
        /// </summary>
        object DEBUG_ON_OnPush_0 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                __context__.SourceCodeLine = 60;
                SIMPLSHARPSYSTEMDRIVER.EnableLogger ( ) ; 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    /// <summary>
    /// Same pattern as the DEBUG_ON handler, but it switches the driver's logger off; pushing ON
    /// and then OFF leaves logging disabled.
    /// </summary>
    object DEBUG_OFF_OnPush_1 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            __context__.SourceCodeLine = 65;
            SIMPLSHARPSYSTEMDRIVER.DisableLogger ( ) ; 
            
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Asks the driver to print its discovery information; the module itself keeps no copy of that
/// data.
/// </summary>
object PRINT_DISCOVERY_INFO_OnPush_2 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 70;
        SIMPLSHARPSYSTEMDRIVER.PrintDiscoveryInfo ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Asks the driver to print its group topology; nothing is written to the outputs here.
/// </summary>
object PRINT_GROUP_TOPOLOGY_OnPush_3 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 75;
        SIMPLSHARPSYSTEMDRIVER.PrintGroupTopology ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Asks the driver to print its player list; like the other print handlers, it only triggers output
/// from the driver.
/// </summary>
object PRINT_PLAYER_LIST_OnPush_4 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 80;
        SIMPLSHARPSYSTEMDRIVER.PrintPlayerList ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

             /// <summary>
             /// Plain assignment replaces any delegate already on PlayerBusyUpdate, so this module
             /// must be the only one relying on that callback for this driver instance.
             /// </summary>
             private void REGISTERDELEGATES( SplusExecutionContext __context__ )
    {
        __context__.SourceCodeLine = 40;
        SIMPLSHARPSYSTEMDRIVER.PlayerBusyUpdate = new CallaTo.SystemDriver.DelegateFn( UPDATEBUSYSTATUS ) ; 
        
    }
    
/// <summary>
/// Invoked by the driver on its own thread, so it opens a delegate context instead of a signal
/// context. It reads all four flags on every call, so one callback refreshes every output even when
/// only one flag changed. There is no catch block: an exception while reading a flag propagates
/// back to the driver after ObjectFinallyHandler runs.
/// </summary>
public void UPDATEBUSYSTATUS ( )
    {
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 45;
            // Exact, case-sensitive string comparison. Only "true" sets the output to 1; "True",
            // "1", an empty string or null all give 0, and null does not throw.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPSYSTEMDRIVER.BusyStatus == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 46;
                BUSY_FB.Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 48;
                BUSY_FB.Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 49;
            // Same rule as BusyStatus: DiscoveringGroups must be exactly "true" for
            // DISCOVERINGGROUPS_FB to be 1.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPSYSTEMDRIVER.DiscoveringGroups == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 50;
                DISCOVERINGGROUPS_FB.Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 52;
                DISCOVERINGGROUPS_FB.Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 53;
            // Same rule for GettingFavorites and GETTINGFAVORITES_FB.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPSYSTEMDRIVER.GettingFavorites == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 54;
                GETTINGFAVORITES_FB.Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 56;
                GETTINGFAVORITES_FB.Value = (ushort) ( 0 ) ; 
                } 
            
            __context__.SourceCodeLine = 57;
            // Same rule for SystemDriverComplete; SYSTEMCOMPLETE_FB goes back to 0 if the driver
            // later reports any other value.
            if  ( Functions.TestForTrue  ( ( Functions.BoolToInt (SIMPLSHARPSYSTEMDRIVER.SystemDriverComplete == "true"))  ) ) 
                { 
                __context__.SourceCodeLine = 58;
                SYSTEMCOMPLETE_FB.Value = (ushort) ( 1 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 60;
                SYSTEMCOMPLETE_FB.Value = (ushort) ( 0 ) ; 
                } 
            
            
        }
        finally { ObjectFinallyHandler( ); }
        
    }
    
/// <summary>
/// The callback is registered before Initialize, so status changes the driver reports while
/// starting up already reach the outputs. Initialize is called only after
/// WaitForInitializationComplete returns.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        __context__.SourceCodeLine = 88;
        REGISTERDELEGATES  (  __context__  ) ; 
        __context__.SourceCodeLine = 89;
        WaitForInitializationComplete ( ) ; 
        __context__.SourceCodeLine = 90;
        SIMPLSHARPSYSTEMDRIVER.Initialize ( ) ; 
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( ); }
    return __obj__;
    }
    
/// <summary>
/// Builds each signal with its index constant and registers it in the module's input or output list
/// under that index. Handlers are attached only after all signals exist, and NVRAM is set up last.
/// </summary>
public override void LogosSplusInitialize()
{
    _SplusNVRAM = new SplusNVRAM( this );
    
    DEBUG_ON = new DigitalInput( DEBUG_ON__DigitalInput__, this );
    m_DigitalInputList.Add( DEBUG_ON__DigitalInput__, DEBUG_ON );
    
    DEBUG_OFF = new DigitalInput( DEBUG_OFF__DigitalInput__, this );
    m_DigitalInputList.Add( DEBUG_OFF__DigitalInput__, DEBUG_OFF );
    
    PRINT_DISCOVERY_INFO = new DigitalInput( PRINT_DISCOVERY_INFO__DigitalInput__, this );
    m_DigitalInputList.Add( PRINT_DISCOVERY_INFO__DigitalInput__, PRINT_DISCOVERY_INFO );
    
    PRINT_GROUP_TOPOLOGY = new DigitalInput( PRINT_GROUP_TOPOLOGY__DigitalInput__, this );
    m_DigitalInputList.Add( PRINT_GROUP_TOPOLOGY__DigitalInput__, PRINT_GROUP_TOPOLOGY );
    
    PRINT_PLAYER_LIST = new DigitalInput( PRINT_PLAYER_LIST__DigitalInput__, this );
    m_DigitalInputList.Add( PRINT_PLAYER_LIST__DigitalInput__, PRINT_PLAYER_LIST );
    
    BUSY_FB = new DigitalOutput( BUSY_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( BUSY_FB__DigitalOutput__, BUSY_FB );
    
    DISCOVERINGGROUPS_FB = new DigitalOutput( DISCOVERINGGROUPS_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( DISCOVERINGGROUPS_FB__DigitalOutput__, DISCOVERINGGROUPS_FB );
    
    GETTINGFAVORITES_FB = new DigitalOutput( GETTINGFAVORITES_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( GETTINGFAVORITES_FB__DigitalOutput__, GETTINGFAVORITES_FB );
    
    SYSTEMCOMPLETE_FB = new DigitalOutput( SYSTEMCOMPLETE_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( SYSTEMCOMPLETE_FB__DigitalOutput__, SYSTEMCOMPLETE_FB );
    
    
    // Each handler is attached to the push event only. For example, a host that sets DEBUG_ON to 1
    // and then to 0 triggers exactly one call to EnableLogger.
    DEBUG_ON.OnDigitalPush.Add( new InputChangeHandlerWrapper( DEBUG_ON_OnPush_0, false ) );
    DEBUG_OFF.OnDigitalPush.Add( new InputChangeHandlerWrapper( DEBUG_OFF_OnPush_1, false ) );
    PRINT_DISCOVERY_INFO.OnDigitalPush.Add( new InputChangeHandlerWrapper( PRINT_DISCOVERY_INFO_OnPush_2, false ) );
    PRINT_GROUP_TOPOLOGY.OnDigitalPush.Add( new InputChangeHandlerWrapper( PRINT_GROUP_TOPOLOGY_OnPush_3, false ) );
    PRINT_PLAYER_LIST.OnDigitalPush.Add( new InputChangeHandlerWrapper( PRINT_PLAYER_LIST_OnPush_4, false ) );
    
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
}

/// <summary>
/// Only the driver is created here. Its callback is attached later, in FunctionMain, so the driver
/// cannot reach the outputs before that.
/// </summary>
public override void LogosSimplSharpInitialize()
{
    SIMPLSHARPSYSTEMDRIVER = new CallaTo.SystemDriver();
    
    
}

public CrestronModuleClass_WELRATRA_SYSTEM_ENGINE_V2_1 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}




/// <summary>
/// Inputs and outputs are numbered separately, from 0, and these indices key the two signal lists.
/// Inputs run 0 to 4 and outputs 0 to 3, so each index must be unique within its own list.
/// </summary>
const uint DEBUG_ON__DigitalInput__ = 0;
const uint DEBUG_OFF__DigitalInput__ = 1;
const uint PRINT_DISCOVERY_INFO__DigitalInput__ = 2;
const uint PRINT_GROUP_TOPOLOGY__DigitalInput__ = 3;
const uint PRINT_PLAYER_LIST__DigitalInput__ = 4;
const uint BUSY_FB__DigitalOutput__ = 0;
const uint DISCOVERINGGROUPS_FB__DigitalOutput__ = 1;
const uint GETTINGFAVORITES_FB__DigitalOutput__ = 2;
const uint SYSTEMCOMPLETE_FB__DigitalOutput__ = 3;

SplusNVRAM _SplusNVRAM = null;

/// <summary>
/// Gives 1 for null and 0 otherwise, an integer result in the S+ style rather than a bool.
/// </summary>
public int IsNull( object obj ){ return (obj == null) ? 1 : 0; }


/// <summary>
/// Has no fields, so this module keeps no nonvolatile values; an instance is created in
/// LogosSplusInitialize and assigned to NVRAM.
/// </summary>
[SplusStructAttribute(-1, true, false)]
public class SplusNVRAM : SplusStructureBase
{

    public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
    
    
};

}
}
