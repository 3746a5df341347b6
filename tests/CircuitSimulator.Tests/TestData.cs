using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using P1_Devices;
using Xunit;

// Simulator reports progress on the shared Console, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CircuitSimulator.Tests
{
    static class TestData
    {
        // The device file that ships with the library, copied next to it
        public static readonly string DeviceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "P1_Devices", "devices.txt");

        public static PolDevice Device(int Address)
        {
            return new I2CDeviceList(DeviceFile).getDevice(Address);
        }

        // The shipped defaults and devices, plus device 99 (rail 9, generation 3) with these lines
        public static PolDevice Device99(params string[] Lines)
        {
            string FileName = Path.GetTempFileName();
            File.WriteAllText(FileName, File.ReadAllText(DeviceFile) + "\n[Device]\nAddress = 99\nRail = 9\nGeneration = 3\n" + string.Join("\n", Lines) + "\n");
            PolDevice Device = new I2CDeviceList(FileName).getDevice(99);
            File.Delete(FileName);
            return Device;
        }

        public static Csv Simulate(Circuit Circuit)
        {
            string FileName = Path.GetTempFileName();
            new Simulator { FileName = FileName, Circuit = Circuit }.Simulate();
            Csv Result = new Csv(File.ReadAllLines(FileName));
            File.Delete(FileName);
            return Result;
        }
    }

    class Csv
    {
        public readonly string[] Lines;
        public readonly List<string> Titles;
        public readonly List<double[]> Rows;

        public Csv(string[] Lines)
        {
            this.Lines = Lines;
            Titles = Lines[2].Split(',').Select(t => t.Trim()).ToList();
            Rows = Lines.Skip(3).Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
        }

        // The value in the column with this title, in the row nearest to the time in ms
        public double At(double Time, string Title)
        {
            int Column = Titles.IndexOf(Title);
            Assert.True(Column > 0, "no column " + Title);
            return Rows.OrderBy(r => Math.Abs(r[0] - Time)).First()[Column];
        }
    }
}
