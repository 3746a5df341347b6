/*
 * Command-line entry that builds one of two circuits from the arguments, gives it and an output
 * file name to a Simulator and runs it. "analog" takes exactly five arguments and "pol" exactly
 * four; any other shape prints usage. Both a wrong shape and a missing device return 1, while a
 * finished run returns 0.
 */
using System;
using System.Globalization;
using CircuitSimulator;
using P1_Devices;

namespace Example
{
    /// <summary>
    /// Runs the analog example circuit, or a POL rail read from a device file, and writes its CSV.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("CircuitSimulator " + GenericFunctions.getVersion());

            Simulator Sim = new Simulator();
            // The three times are parsed with the invariant culture, so "0.5" reads the same on
            // every locale; a malformed number throws instead of printing the usage.
            if (args.Length == 5 && args[0] == "analog")
            {
                Sim.FileName = args[1];
                Sim.Circuit = new AnalogCircuit(double.Parse(args[2], CultureInfo.InvariantCulture), double.Parse(args[3], CultureInfo.InvariantCulture), double.Parse(args[4], CultureInfo.InvariantCulture));
            }
            else if (args.Length == 4 && args[0] == "pol")
            {
                // A fresh device list is read from the file on each run, and a non-numeric address
                // makes int.Parse throw before any lookup.
                PolDevice Device = new I2CDeviceList(args[1]).getDevice(int.Parse(args[2]));
                if (Device == null)
                {
                    Console.WriteLine("No device at address " + args[2]);
                    return 1;
                }
                Sim.FileName = args[3];
                Sim.Circuit = new PolCircuit(Device);
            }
            else
            {
                Console.WriteLine("Usage: Example.exe analog <csv> <StepTime> <StopTime> <StartTime>   (times in us)");
                Console.WriteLine("       Example.exe pol <device-file> <address> <csv>");
                return 1;
            }
            // Each path that reaches here has set both FileName and Circuit.
            Sim.Simulate();
            Console.WriteLine("Wrote " + Sim.FileName);
            return 0;
        }
    }
}
