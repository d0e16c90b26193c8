// Stand-in for Crestron's CRPC media-player protocol (Crestron.CRPC, CRPCConnectionHelper): the touch panel's
// JSON-RPC 2.0 link carried on a serial join. CRPCConnection dispatches requests to the objects registered
// with it, by their [CrpcMember] names, and forwards their [CrpcMember] events as notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.CRPC;
using Crestron.CRPC.Common;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Crestron.CRPC
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class CrpcMemberAttribute : Attribute
    {
        public readonly string Name;
        public CrpcMemberAttribute(string name) { Name = name; }
    }

    public delegate void CrpcEventHandler<T>(object sender, T args);

    public static class CrpcService
    {
        [ThreadStatic] private static List<Action> _postProcessing;

        /// <summary>Runs the action after the reply to the current request has been sent.</summary>
        public static void AddPostProcessing<T1, T2>(Action<T1, T2> action, T1 a, T2 b)
        {
            if (_postProcessing == null) _postProcessing = new List<Action>();
            _postProcessing.Add(() => action(a, b));
        }

        internal static List<Action> TakePostProcessing()
        {
            List<Action> actions = _postProcessing ?? new List<Action>();
            _postProcessing = null;
            return actions;
        }
    }
}

namespace Crestron.CRPC.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CrpcObjectAttribute : Attribute
    {
        public CrpcObjectAttribute(string guid) { }
    }

    public interface IMediaPlayer { }
    public interface IMenu { }

    public class MediaPlayerBusy { public bool on; public int timeoutSec; }
    public class MenuBusy { public bool on; public int timeoutSec; }
    public class MediaPlayerRating { public int current; }
    public class MenuItem { public string L1; public string L2; public string URL; }

    public class MediaPlayerStatusMsg
    {
        public string text; public int timeoutSec; public string userInputRequired; public string initialUserInput;
        public bool show; public string[] textForItems; public bool localExit;
    }

    public class MenuStatusMsg : MediaPlayerStatusMsg { }

    public class MediaPlayerStatusMsgEventArgs : MediaPlayerStatusMsg
    {
        public MediaPlayerStatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput, bool show, string[] textForItems, bool localExit)
        {
            this.text = text; this.timeoutSec = timeoutSec; this.userInputRequired = userInputRequired; this.initialUserInput = initialUserInput;
            this.show = show; this.textForItems = textForItems; this.localExit = localExit;
        }
    }

    public class MenuStatusMsgEventArgs : MediaPlayerStatusMsgEventArgs
    {
        public MenuStatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput, bool show, string[] textForItems, bool localExit)
            : base(text, timeoutSec, userInputRequired, initialUserInput, show, textForItems, localExit) { }
    }

    public class MediaPlayerBusyEventArgs : MediaPlayerBusy
    {
        public MediaPlayerBusyEventArgs(bool on, int timeoutSec) { this.on = on; this.timeoutSec = timeoutSec; }
    }

    public class MenuBusyEventArgs : MediaPlayerBusyEventArgs
    {
        public MenuBusyEventArgs(bool on, int timeoutSec) : base(on, timeoutSec) { }
    }

    /// <summary>The changed properties, by name (a copy: the sender clears its own after raising).</summary>
    public class MediaPlayerStateChangedEventArgs : Dictionary<string, object>
    {
        public MediaPlayerStateChangedEventArgs(IDictionary<string, object> changed) : base(changed) { }
    }

    public class MenuStateChangedEventArgs : MediaPlayerStateChangedEventArgs
    {
        public MenuStateChangedEventArgs(IDictionary<string, object> changed) : base(changed) { }
    }

    public class MediaPlayerStateChangedByBrowseContextEventArgs : MediaPlayerStateChangedEventArgs
    {
        public MediaPlayerStateChangedByBrowseContextEventArgs(IDictionary<string, object> changed) : base(changed) { }
    }

    public class MenuUpdateEventArgs
    {
        public int item; public int count;
        public MenuUpdateEventArgs(int item, int count) { this.item = item; this.count = count; }
    }

    public class MenuClearEventArgs { }
}

namespace CRPCConnectionHelper
{
    public delegate void simplsharpstringcallback(string stream);

    public class CRPCConnection
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();
        private simplsharpstringcallback _send;

        public void Initialize(simplsharpstringcallback send, bool debug) { _send = send; }

        /// <summary>The TCP port is the processor's own transport; here the serial join carries the messages.</summary>
        public void Initialize(simplsharpstringcallback send, ushort port, ushort adapterId, bool debug, bool secure) { _send = send; }

        public void AddObject<T>(T obj, string name, bool forwardEvents)
        {
            lock (_objects) _objects[name] = obj;
            foreach (EventInfo evt in typeof(T).GetEvents())
            {
                var member = evt.GetCustomAttribute<CrpcMemberAttribute>();
                if (member == null) continue;
                var forwarder = new EventForwarder { Connection = this, Method = name + "." + member.Name };
                MethodInfo handle = typeof(EventForwarder).GetMethod("Handle").MakeGenericMethod(evt.EventHandlerType.GetGenericArguments()[0]);
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, forwarder, handle));
            }
        }

        public void AddChildObject<T>(T obj, string name, string parentName, bool forwardEvents) { AddObject(obj, name, forwardEvents); }

        /// <summary>One JSON-RPC 2.0 request from the panel.</summary>
        public void OnJoinData(string data)
        {
            JObject request;
            try { request = JObject.Parse(data); }
            catch (JsonReaderException)
            {
                Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = null, ["error"] = new JObject { ["code"] = -32700, ["message"] = "Parse error" } });
                return;
            }
            JToken id = request["id"];
            var reply = new JObject { ["jsonrpc"] = "2.0", ["id"] = id };
            string method = (string)request["method"] ?? "";
            int dot = method.LastIndexOf('.');
            object target = null;
            if (dot > 0) lock (_objects) _objects.TryGetValue(method.Substring(0, dot), out target);
            MemberInfo member = target == null ? null : target.GetType().GetMembers()
                .FirstOrDefault(m => !(m is EventInfo) && m.GetCustomAttribute<CrpcMemberAttribute>() != null && m.GetCustomAttribute<CrpcMemberAttribute>().Name == method.Substring(dot + 1));
            if (member == null)
                reply["error"] = new JObject { ["code"] = -32601, ["message"] = "Method not found: " + method };
            else
            {
                try { reply["result"] = JToken.FromObject(Invoke(target, member, request["params"]) ?? JValue.CreateNull()); }
                catch (Exception ex)
                {
                    reply["error"] = new JObject { ["code"] = -32603, ["message"] = (ex.InnerException ?? ex).Message };
                }
            }
            List<Action> after = CrpcService.TakePostProcessing();
            if (id != null) Send(reply);
            foreach (Action action in after) action();
        }

        private static object Invoke(object target, MemberInfo member, JToken parameters)
        {
            var property = member as PropertyInfo;
            if (property != null) return property.GetValue(target);
            var method = (MethodInfo)member;
            ParameterInfo[] declared = method.GetParameters();
            var values = new object[declared.Length];
            for (int i = 0; i < declared.Length; i++)
            {
                JToken value = parameters is JArray ? (i < parameters.Count() ? parameters[i] : null) : parameters == null ? null : parameters[declared[i].Name];
                Type type = declared[i].ParameterType;
                values[i] = value != null ? value.ToObject(type) : (type.IsValueType ? Activator.CreateInstance(type) : null);
            }
            return method.Invoke(target, values);
        }

        internal void Send(JObject message)
        {
            simplsharpstringcallback send = _send;
            if (send != null) send(message.ToString(Formatting.None));
        }

        private class EventForwarder
        {
            public CRPCConnection Connection;
            public string Method;

            public void Handle<T>(object sender, T args)
            {
                Connection.Send(new JObject { ["jsonrpc"] = "2.0", ["method"] = Method, ["params"] = args == null ? new JObject() : JToken.FromObject(args) });
            }
        }
    }
}
