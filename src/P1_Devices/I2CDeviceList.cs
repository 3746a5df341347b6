using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace P1_Devices
{
    /// <summary>
    /// The devices found on the I2C bus. There is no bus here: a device file stands for it. Lines
    /// before the first [Device] hold SDPeriod and the defaults of every device; each [Device]
    /// section holds "Name = Value" lines that override them. '#' starts a comment.
    /// </summary>
    public class I2CDeviceList
    {
        private List<PolDevice> Devices;
        private Dictionary<string, double> Defaults;

        public I2CDeviceList(string FileName)
        {
            Devices = new List<PolDevice>();
            Defaults = new Dictionary<string, double>();
            List<Dictionary<string, double>> Sections = new List<Dictionary<string, double>>();
            Dictionary<string, double> Section = Defaults;

            string[] Lines = File.ReadAllLines(FileName);
            for (int i = 0; i < Lines.Length; i++)
            {
                string Line = Lines[i].Split('#')[0].Trim();
                if (Line == "")
                    continue;
                if (Line == "[Device]")
                {
                    Section = new Dictionary<string, double>(Defaults);
                    Sections.Add(Section);
                    continue;
                }
                string[] Pair = Line.Split('=');
                double Value;
                if (Pair.Length != 2 || !double.TryParse(Pair[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Value))
                    throw new FormatException(FileName + " line " + (i + 1) + ": expected Name = Number");
                Section[Pair[0].Trim()] = Value;
            }
            foreach (Dictionary<string, double> Values in Sections)
                Devices.Add(new PolDevice(this, Values));
        }

        /// <summary>
        /// Writes one line per call: "Simulating... 30%", or the status alone when Progress is -1.
        /// </summary>
        public static void updateProgressBar(string Status, int Progress)
        {
            Console.WriteLine(Progress == -1 ? Status : Status + " " + Progress + "%");
        }

        public double getSDPeriod()
        {
            if (!Defaults.ContainsKey("SDPeriod"))
                throw new KeyNotFoundException("SDPeriod is missing before the first [Device]");
            return Defaults["SDPeriod"];
        }

        /// <summary>
        /// The device at Address, or null when the file holds none.
        /// </summary>
        public PolDevice getDevice(int Address)
        {
            return Devices.Find(d => d.Address == Address);
        }

        /// <summary>
        /// The devices on the same rail as the device at Address, in file order, that one included.
        /// </summary>
        public PolDevice[] getAllParalleledDevices(int Address)
        {
            int Rail = getDevice(Address).Rail;
            return Devices.FindAll(d => d.Rail == Rail).ToArray();
        }
    }
}
