using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welratra.Example;
using Welratra.Speaker;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Welratra.Tests
{
    /// <summary>One running system per test process: the speaker stand-in with the test household, and the three
    /// modules joined the way the example host joins them.</summary>
    public class SystemFixture : IDisposable
    {
        public readonly Household Household;
        public readonly ControlSystem System;
        public readonly CallaTo.JoinUI JoinUI;
        public readonly List<string> Outputs = new List<string>();
        public readonly List<string> StartupOutputs;
        private readonly StringWriter _console = new StringWriter();
        private readonly TextWriter _synchronizedConsole;

        public SystemFixture()
        {
            // The test thread and the stand-ins' blocking sends hold pool threads; on two cores the pool then adds
            // threads only about twice a second, and an answer held that long makes the library's 500 ms timer resend.
            ThreadPool.SetMinThreads(32, 32);
            Environment.SetEnvironmentVariable("CRESTRON_HOSTS", "legato.radiotime.com=127.0.0.1:1480");
            _synchronizedConsole = TextWriter.Synchronized(_console);
            Console.SetOut(_synchronizedConsole);
            Household = new Household(Path.Combine(AppContext.BaseDirectory, "household.json"));
            Household.Start();
            JoinUI = new CallaTo.JoinUI(); // a caller of the library's join-level interface, made before the system starts
            System = new ControlSystem(line => { lock (Outputs) Outputs.Add(line); });
            Assert.True(WaitFor(() => Out("SYSTEM", "SYSTEMCOMPLETE_FB") == "1", 40000), "the system did not complete its start-up");
            Assert.True(WaitFor(() => SystemManagerConnected(), 20000), "the groups did not connect");
            StartupOutputs = TakeOutputs();
        }

        private static bool SystemManagerConnected()
        {
            return CallaTo.SystemManager.StaticGroupDictionary.Values.ToList().All(c => c.deviceConnectionInstance.WebSocket.Connected);
        }

        /// <summary>Polls the condition until it holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public string Out(string module, string signal) { return System.Value(module, signal); }

        public void In(string line) { Assert.Null(System.Handle(line)); }

        /// <summary>What the library printed on the console since the last call.</summary>
        public string TakeConsole()
        {
            lock (_synchronizedConsole)
            {
                string text = _console.ToString();
                _console.GetStringBuilder().Clear();
                return text;
            }
        }

        public List<string> TakeOutputs()
        {
            lock (Outputs)
            {
                List<string> taken = Outputs.ToList();
                Outputs.Clear();
                return taken;
            }
        }

        public void Dispose() { Household.Stop(); }
    }

    [CollectionDefinition("System")]
    public class SystemCollection : ICollectionFixture<SystemFixture> { }

    /// <summary>Runs each class's tests in the order they are written.</summary>
    public class DeclarationOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }
}
