// Stand-in for the Welratra speakers (see README): runs the household of a JSON file until stopped.
using System;
using System.Threading;

namespace Welratra.Speaker
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var household = new Household(args.Length > 0 ? args[0] : "stubs/Speaker/speakers.json");
            household.Start();
            Console.WriteLine("Speaker stand-in: household " + household.Config.householdId + ", " + household.Players.Count + " speakers, SSDP on " + household.Config.ssdp);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
