// The example host: the SIMPL program's part, on standard input and output (see README).
using System;

namespace Welratra.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var system = new ControlSystem(Console.WriteLine);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                string error = system.Handle(line.TrimStart());
                if (error != null) Console.WriteLine(error);
            }
        }
    }
}
