/*
 * Defines the callback signatures and event argument types that carry status from the driver to
 * its subscribers. Three plain delegates pass nothing, a SimplSharpString or a raw response
 * string. The rest follow the sender-plus-arguments event pattern, each paired with its own
 * EventArgs subclass. Every argument class holds a single public field: a bool flag, a string
 * error or status, or the SystemDriver instance itself.
 */
using System;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CallaTo;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.CrestronIO;

namespace CallaTo
{
    #region EventHandling
public delegate void DelegateFn();
/// <summary>
/// SimplSharpString is the Crestron string wrapper, so this signature suits callbacks that hand
/// text across to SIMPL+ logic.
/// </summary>
public delegate void DelegateFnString(SimplSharpString myString);
/// <summary>
/// Receives the response as a plain string, and any parsing is left to the handler.
/// </summary>
public delegate void DelegateResponseCallback(string resp);
/// <summary>
/// Each handler below gets the raising object as sender and reads its result from the single field
/// of the matching argument class.
/// </summary>
public delegate void DiscoveryCompleteEventHandler(object sender, DiscoveryCompleteEventArgs e);
public delegate void DiscoveryStartedEventHandler(object sender,DiscoveryStartedEventArgs e);
public delegate void GettingFavoritesEventHandler(object sender,GettingFavoritesEventArgs e);
public delegate void FavoritesCompleteEventHandler(object sender,FavoritesCompleteEventArgs e);
public delegate void ConnectionCompletedEventHandler(object sender, ConnectionCompletedEventArgs e);
public delegate void GroupTopologyCompleteEventHandler(object sender, GroupTopologyCompleteEventArgs e);
public delegate void SystemDriverCompleteEventHandler(object sender, SystemDriverCompleteEventArgs e);
public delegate void SystemDriverInitializationCompleteEventHandler(object sender, SystemDriverInitializationCompleteEventArgs e);
public delegate void GroupTopologyStartedEventHandler(object sender, GroupTopologyStartedEventArgs e);
public delegate void GroupCoordinatorChangeEventHandler(object sender, GroupCoordinatorChangeEventArgs e);
public delegate void GroupVolumeChangeEventHandler(object sender, GroupVolumeChangeEventArgs e);
public delegate void PlaybackMetaDataChangeEventHandler(object sender, PlaybackMetaDataChangeEventArgs e);
public delegate void PlaybackStatusChangeEventHandler(object sender, PlaybackStatusChangeEventArgs e);
public delegate void PlaybackErrorEventHandler(object sender, PlaybackErrorEventArgs e);
public delegate void GlobalErrorEventHandler(object sender, GlobalErrorEventArgs e);
public delegate void BusyEventHandler(object sender, BusyEventArgs e);
public delegate void ClearBusyEventHandler(object sender, ClearBusyEventArgs e);
public delegate void OfflineStateChangedEventHandler(object sender, OfflineStateChangedEventArgs e);
    #endregion

public class SystemDriverInitializationCompleteEventArgs : EventArgs
{
    /// <summary>
    /// Carries the driver object itself rather than a flag, so a handler can use the initialized
    /// instance without holding its own reference to it.
    /// </summary>
    public SystemDriver status;
}

public class OfflineStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// This is a public field, not a property, so handlers can both read it and overwrite it.
    /// </summary>
    public bool status;
}

public class GroupTopologyStartedEventArgs : EventArgs
{
    public bool status;
}

public class GroupTopologyCompleteEventArgs : EventArgs
{
    public bool status;
}

public class DiscoveryStartedEventArgs : EventArgs
{
    public bool status;
}

public class DiscoveryCompleteEventArgs : EventArgs
{
    public bool status;
}

public class GettingFavoritesEventArgs : EventArgs
{
    public bool status;
}

public class FavoritesCompleteEventArgs : EventArgs
{
    public bool status;
}

public class SystemDriverCompleteEventArgs : EventArgs
{
    public bool status;
}

public class ConnectionCompletedEventArgs : EventArgs
{
    public bool status;
}

public class GroupCoordinatorChangeEventArgs : EventArgs
{
    public bool status;
}

public class GroupVolumeChangeEventArgs : EventArgs
{
    public bool status;
}

public class PlaybackMetaDataChangeEventArgs : EventArgs
{
    public bool status;
}

public class PlaybackErrorEventArgs : EventArgs
{
    /// <summary>
    /// The error travels as free text rather than as a code or an exception object.
    /// </summary>
    public string error;
}

public class PlaybackStatusChangeEventArgs : EventArgs
{
    public bool status;
}

public class GlobalErrorEventArgs : EventArgs
{
    public string error;
}

public class BusyEventArgs : EventArgs
{
    /// <summary>
    /// Unlike most arguments here, the busy state is a string, not a bool, so it carries text
    /// rather than a true or false flag.
    /// </summary>
    public string status;
}

public class ClearBusyEventArgs : EventArgs
{
    /// <summary>
    /// Mirrors BusyEventArgs with a string status of its own.
    /// </summary>
    public string status;
}
}
