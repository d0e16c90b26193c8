// Stand-in for the SIMPL+ runtime of the Crestron processor (Crestron.Logos.SplusObjects and
// Crestron.Logos.SplusLibrary): the base class of compiled SIMPL+ modules and their signals. Setting an
// input runs its handlers at once (a digital input on its push, 0 to 1); an output keeps its value and tells
// the host (OutputSet) each time it is set.
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    public enum CrestronStringEncoding { eEncodingASCII = 1, eEncodingUTF16 = 2 }

    public class SplusExecutionContext
    {
        public int SourceCodeLine;
    }

    public class SignalEventArgs : EventArgs
    {
        public readonly Signal Signal;
        public SignalEventArgs(Signal signal) { Signal = signal; }
    }

    public class InputChangeHandlerWrapper
    {
        internal readonly Func<object, object> Handler;
        public InputChangeHandlerWrapper(Func<object, object> handler, bool isAnalogOrSerial) { Handler = handler; }
    }

    public class InputHandlerList : List<InputChangeHandlerWrapper>
    {
        internal void Run(Signal signal)
        {
            foreach (InputChangeHandlerWrapper wrapper in ToArray())
                wrapper.Handler(new SignalEventArgs(signal));
        }
    }

    public abstract class Signal
    {
        public readonly uint Number;
        internal readonly uint ArrayBase;
        protected readonly SplusObject Owner;

        protected Signal(uint number, uint arrayBase, SplusObject owner)
        {
            Number = number;
            ArrayBase = arrayBase;
            Owner = owner;
        }

        protected void Changed() { Owner.RaiseOutputSet(this); }
    }

    public class DigitalInput : Signal
    {
        public InputHandlerList OnDigitalPush = new InputHandlerList();
        public DigitalInput(uint number, SplusObject owner) : this(number, number, owner) { }
        public DigitalInput(uint number, uint arrayBase, SplusObject owner) : base(number, arrayBase, owner) { }
        public ushort Value { get; private set; }

        public void SetValue(ushort value)
        {
            bool push = Value == 0 && value != 0;
            Value = value;
            if (push) OnDigitalPush.Run(this);
        }
    }

    public class AnalogInput : Signal
    {
        public InputHandlerList OnAnalogChange = new InputHandlerList();
        public AnalogInput(uint number, SplusObject owner) : base(number, number, owner) { }
        public ushort UshortValue { get; private set; }
        public int IntValue { get { return UshortValue; } }
        public void SetValue(ushort value) { UshortValue = value; OnAnalogChange.Run(this); }
    }

    public class StringInput : Signal
    {
        private string _value = "";
        public InputHandlerList OnSerialChange = new InputHandlerList();
        /// <summary>
        /// maxLength is ignored in this stub, so SetValue keeps a string of any length whole,
        /// unlike the SIMPL+ runtime, which cuts a string input to its declared length.
        /// </summary>
        public StringInput(uint number, int maxLength, SplusObject owner) : base(number, number, owner) { }
        public void SetValue(string value) { _value = value ?? ""; OnSerialChange.Run(this); }
        public override string ToString() { return _value; }
    }

    public class DigitalOutput : Signal
    {
        private ushort _value;
        public DigitalOutput(uint number, SplusObject owner) : base(number, number, owner) { }
        public ushort Value { get { return _value; } set { _value = value; Changed(); } }
    }

    public class AnalogOutput : Signal
    {
        private ushort _value;
        public AnalogOutput(uint number, SplusObject owner) : base(number, number, owner) { }
        public ushort Value { get { return _value; } set { _value = value; Changed(); } }
    }

    public class StringOutput : Signal
    {
        public StringOutput(uint number, SplusObject owner) : base(number, number, owner) { }
        public string Value { get; private set; } = "";
        public void UpdateValue(string value) { Value = value ?? ""; Changed(); }
        public void UpdateValue(CrestronString value) { UpdateValue(ReferenceEquals(value, null) ? "" : value.ToString()); }
    }

    /// <summary>A SIMPL+ array of signals, indexed from 1.</summary>
    public class InOutArray<T> where T : class
    {
        private readonly T[] _items;
        public InOutArray(int size, SplusObject owner) { _items = new T[size]; }
        public int Count { get { return _items.Length; } }
        public T this[uint index] { get { return _items[index - 1]; } set { _items[index - 1] = value; } }
    }

    public class CrestronString
    {
        private string _value = "";
        /// <summary>
        /// The encoding and maxLength are ignored in this stub and the value starts empty, so
        /// UpdateValue keeps text of any length, whereas a SIMPL+ string holds at most its declared
        /// length.
        /// </summary>
        public CrestronString(CrestronStringEncoding encoding, int maxLength, SplusObject owner) { }
        private CrestronString(string value) { _value = value ?? ""; }
        public void UpdateValue(string value) { _value = value ?? ""; }
        public override string ToString() { return _value; }
        public static explicit operator CrestronString(string value) { return new CrestronString(value); }
        public static bool operator ==(CrestronString a, string b) { return (ReferenceEquals(a, null) ? null : a._value) == b; }
        public static bool operator !=(CrestronString a, string b) { return !(a == b); }
        public override bool Equals(object obj) { return obj != null && obj.ToString() == _value; }
        public override int GetHashCode() { return _value.GetHashCode(); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplusStructAttribute : Attribute
    {
        public SplusStructAttribute(int id, bool isNvram, bool isGlobal) { }
    }

    public class SplusStructureBase
    {
        public SplusStructureBase(SplusObject caller) { }
        public void PopulateCustomAttributeList(bool isNvram) { }
    }

    /// <summary>Base of a compiled SIMPL+ module.</summary>
    public abstract class SplusObject
    {
        protected Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
        protected Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
        protected Dictionary<uint, AnalogInput> m_AnalogInputList = new Dictionary<uint, AnalogInput>();
        protected Dictionary<uint, AnalogOutput> m_AnalogOutputList = new Dictionary<uint, AnalogOutput>();
        protected Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
        protected Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
        public readonly string InstanceName;
        protected CrestronStringEncoding InheritedStringEncoding;
        protected SplusStructureBase NVRAM;

        /// <summary>Raised each time one of the module's outputs is set.</summary>
        public event Action<Signal> OutputSet;

        protected SplusObject(string instanceName, string referenceId, CrestronStringEncoding encoding)
        {
            InstanceName = instanceName;
            InheritedStringEncoding = encoding;
        }

        internal void RaiseOutputSet(Signal signal)
        {
            Action<Signal> handler = OutputSet;
            if (handler != null) handler(signal);
        }

        public abstract object FunctionMain(object obj);
        public virtual void LogosSplusInitialize() { }
        public virtual void LogosSimplSharpInitialize() { }

        /// <summary>
        /// This returns at once in the stub, whereas the runtime's call waits until the program's
        /// initialization is complete.
        /// </summary>
        protected void WaitForInitializationComplete() { }
        protected SplusExecutionContext SplusFunctionMainStartCode() { return new SplusExecutionContext(); }
        protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs args) { return new SplusExecutionContext(); }
        protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode() { return new SplusExecutionContext(); }
        protected void ObjectFinallyHandler() { }
        protected void ObjectFinallyHandler(SignalEventArgs args) { }

        protected void ObjectCatchHandler(Exception ex)
        {
            ErrorLog.Error("Module " + InstanceName + " - " + ex.GetType().Name + ": " + ex.Message + " " + ex.StackTrace);
        }
    }
}

namespace Crestron.Logos.SplusLibrary
{
    using Crestron.Logos.SplusObjects;

    public static class Functions
    {
        public static bool TestForTrue(int value) { return value != 0; }
        public static int BoolToInt(bool value) { return value ? 1 : 0; }

        /// <summary>The place of the signal that raised the event in its array, from 1.</summary>
        public static int GetLastModifiedArrayIndex(SignalEventArgs args) { return (int)(args.Signal.Number - args.Signal.ArrayBase) + 1; }
    }
}
