// The SIMPL program's part, and no more: it loads one System Engine (SYSTEM), one Device Engine (DEVICE) and
// one Grouping Engine (GROUPING) the way the processor's runtime does, sets their inputs from lines such as
// "DEVICE PLAY" or "DEVICE SELECTGROUP[2]", and reports each output as it is set.
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.Logos.SplusObjects;
using CrestronModule_WELRATRA_DEVICE_ENGINE_V2_1;
using CrestronModule_WELRATRA_GROUPING_ENGINE_V2_1;
using CrestronModule_WELRATRA_SYSTEM_ENGINE_V2_1;

namespace Welratra.Example
{
    public class ControlSystem
    {
        private readonly Dictionary<string, Dictionary<string, Signal>> _signals = new Dictionary<string, Dictionary<string, Signal>>();
        private readonly Dictionary<Signal, string> _names = new Dictionary<Signal, string>();
        private readonly Action<string> _output;

        /// <summary>Loads the modules; output gets "MODULE.SIGNAL = value" each time an output is set.</summary>
        public ControlSystem(Action<string> output)
        {
            _output = output;
            Load("SYSTEM", new CrestronModuleClass_WELRATRA_SYSTEM_ENGINE_V2_1("SYSTEM", "S-1", CrestronStringEncoding.eEncodingASCII));
            Load("DEVICE", new CrestronModuleClass_WELRATRA_DEVICE_ENGINE_V2_1("DEVICE", "S-2", CrestronStringEncoding.eEncodingASCII));
            Load("GROUPING", new CrestronModuleClass_WELRATRA_GROUPING_ENGINE_V2_1("GROUPING", "S-3", CrestronStringEncoding.eEncodingASCII));
        }

        private void Load(string name, SplusObject module)
        {
            module.LogosSplusInitialize();
            var signals = new Dictionary<string, Signal>();
            foreach (FieldInfo field in module.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                object value = field.GetValue(module);
                if (value is Signal)
                    signals[field.Name] = (Signal)value;
                else if (value != null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(InOutArray<>))
                {
                    PropertyInfo item = field.FieldType.GetProperty("Item");
                    int count = (int)field.FieldType.GetProperty("Count").GetValue(value);
                    for (uint i = 1; i <= count; i++)
                        signals[field.Name + "[" + i + "]"] = (Signal)item.GetValue(value, new object[] { i });
                }
            }
            _signals[name] = signals;
            foreach (KeyValuePair<string, Signal> signal in signals) _names[signal.Value] = name + "." + signal.Key;
            module.OutputSet += Report;
            module.LogosSimplSharpInitialize();
            module.FunctionMain(null);
        }

        private void Report(Signal signal)
        {
            _output(_names[signal] + " = " + Value(signal));
        }

        private static string Value(Signal signal)
        {
            if (signal is DigitalOutput) return ((DigitalOutput)signal).Value.ToString();
            if (signal is AnalogOutput) return ((AnalogOutput)signal).Value.ToString();
            return "\"" + ((StringOutput)signal).Value + "\"";
        }

        /// <summary>The value of an output, as it is reported: 1, 42 or "text"; null for no such output.</summary>
        public string Value(string module, string signal)
        {
            Dictionary<string, Signal> signals;
            Signal found;
            if (!_signals.TryGetValue(module, out signals) || !signals.TryGetValue(signal, out found) || found is DigitalInput || found is AnalogInput || found is StringInput)
                return null;
            return Value(found);
        }

        /// <summary>Carries out one line: MODULE SIGNAL [value] or MODULE SIGNAL[i] [value]; answers an error, or null.</summary>
        public string Handle(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3);
            Dictionary<string, Signal> signals;
            Signal signal;
            if (!_signals.TryGetValue(words[0], out signals)) return "Unknown module " + words[0];
            if (words.Length < 2 || !signals.TryGetValue(words[1], out signal)) return "Unknown signal " + words[0] + "." + (words.Length < 2 ? "" : words[1]);
            string value = words.Length > 2 ? words[2] : "";
            if (signal is DigitalInput)
            {
                ((DigitalInput)signal).SetValue(1);
                ((DigitalInput)signal).SetValue(0);
            }
            else if (signal is AnalogInput)
            {
                ushort number;
                if (!ushort.TryParse(value, out number)) return "Not a number: " + value;
                ((AnalogInput)signal).SetValue(number);
            }
            else if (signal is StringInput)
                ((StringInput)signal).SetValue(value);
            else
                return "Not an input: " + words[0] + "." + words[1];
            return null;
        }
    }
}
