// Stand-in for the Crestron SDK (Crestron.SimplSharp) and the processor it runs on: timers, locks,
// console and error log, environment. Each member hands the work on to .NET.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>A one-shot timer; -1 (Timeout.Infinite) leaves it stopped. Callback exceptions go to the error log.</summary>
    public class CTimer
    {
        private readonly System.Threading.Timer _timer;
        private readonly long _dueTime;

        public CTimer(CTimerCallbackFunction callback, long dueTime) : this(callback, null, dueTime) { }

        public CTimer(CTimerCallbackFunction callback, object userSpecific, long dueTime)
        {
            _dueTime = dueTime;
            _timer = new System.Threading.Timer(state => ErrorLog.Guard(() => callback(userSpecific)), null, dueTime, Timeout.Infinite);
        }

        public void Reset() { Reset(_dueTime); }
        public void Reset(long dueTime) { _timer.Change(dueTime, Timeout.Infinite); }
        public void Stop() { _timer.Change(Timeout.Infinite, Timeout.Infinite); }
    }

    public static class Timeout
    {
        public const int Infinite = System.Threading.Timeout.Infinite;
    }

    /// <summary>Re-entrant critical section.</summary>
    public class CCriticalSection
    {
        private readonly object _sync = new object();
        public void Enter() { Monitor.Enter(_sync); }
        public void Leave() { Monitor.Exit(_sync); }
    }

    public class XLockObject
    {
        internal readonly object Sync = new object();
    }

    public sealed class XLock : IDisposable
    {
        private readonly XLockObject _lock;
        public XLock(XLockObject lockObject) { _lock = lockObject; Monitor.Enter(_lock.Sync); }
        public void Dispose() { Monitor.Exit(_lock.Sync); }
    }

    public class CEvent
    {
        private readonly ManualResetEvent _event = new ManualResetEvent(false);
        public void Close() { _event.Close(); }
        public bool Reset() { return _event.Reset(); }
        public bool Set() { return _event.Set(); }
        public bool Wait(int timeOutInMs) { return _event.WaitOne(timeOutInMs); }
    }

    public class CMutex
    {
        private readonly Mutex _mutex = new Mutex();
        public void Close() { _mutex.Close(); }
        public void ReleaseMutex() { _mutex.ReleaseMutex(); }
        public bool WaitForMutex() { return _mutex.WaitOne(); }
    }

    public static class CrestronConsole
    {
        private static readonly object Sync = new object();
        public static void PrintLine(string message, params object[] args)
        {
            lock (Sync) Console.Out.WriteLine(args.Length > 0 ? string.Format(message, args) : message);
        }
    }

    /// <summary>The processor's error log: one line each on standard error, with its level.</summary>
    public static class ErrorLog
    {
        public static void Error(string message) { Write("Error", message); }
        public static void Notice(string message) { Write("Notice", message); }
        public static void Exception(string message, System.Exception ex) { Write("Exception", message + " " + ex.GetType().Name + ": " + ex.Message); }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(level + ": " + message.Replace("\r", " ").Replace("\n", " "));
        }

        /// <summary>Runs a callback as the processor does: an exception is logged and the program goes on.</summary>
        internal static void Guard(Action callback)
        {
            try { callback(); }
            catch (System.Exception ex) { Exception("Unhandled exception in callback:", ex); }
        }
    }

    public static class CrestronEnvironment
    {
        public static void Sleep(int milliseconds) { Thread.Sleep(milliseconds); }

        /// <summary>A setting of this machine: an environment variable, or the default.</summary>
        internal static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_CURRENT_IP_ADDRESS }

        /// <summary>The processor's own address: the setting CRESTRON_IP_ADDRESS, default 127.0.0.1.</summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            return CrestronEnvironment.Setting("CRESTRON_IP_ADDRESS", "127.0.0.1");
        }
    }

    public class SimplSharpString
    {
        private readonly string _value;
        public SimplSharpString(string value) { _value = value; }
        public override string ToString() { return _value; }
    }

    public class StringCollection : List<string>
    {
        public StringCollection(int capacity) : base(capacity) { }
    }
}
