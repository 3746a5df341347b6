/*
 * Runs whole POL rails from the shipped device file through the Simulator and checks the output
 * voltage, the margins, the ramps and the power-good bit taken from the CSV. Csv.At reads the row
 * nearest to a time in ms, so each check sits at a time well away from a transition. Other tests
 * cover how the device file is parsed and how dotted designators are found in the component
 * collection.
 */
using System;
using System.IO;
using System.Linq;
using CircuitSimulator.Components;
using P1_Devices;
using Xunit;

namespace CircuitSimulator.Tests
{
    public class PolTests
    {
        // PG is bit 8 of the controller's status column
        static bool PG(Csv Csv, double Time, int Address)
        {
            // The status title goes on past this prefix, so it is matched by its start; First
            // throws when the device has no such column.
            string Status = Csv.Titles.First(t => t.StartsWith("D:POL" + Address + ".DPWM:EN.RUN."));
            // The status is stored as a number. For example, 421 (0x1A5) shifted right by 8 and
            // masked gives 1, so PG is high.
            return (((int)Csv.At(Time, Status) >> 8) & 1) == 1;
        }

        // 32 is a generation-3 (C003CA) rail, 40 a generation-1 (C002DA) rail
        [Theory]
        [InlineData(32)]
        [InlineData(40)]
        public void RailRegulatesThroughTheLoadStep(int Address)
        {
            Csv Csv = TestData.Simulate(new PolCircuit(TestData.Device(Address)));

            // 1.176 to 1.224 is 1.2 V ± 2 %.
            Assert.InRange(Csv.At(2.9, "A:C2:Voltage"), 1.176, 1.224);
            Assert.True(PG(Csv, 2.9, Address));
            Assert.True(PG(Csv, 4.99, Address));
        }

        [Fact]
        public void ParalleledRailFollowsMarginsAndDisable()
        {
            Csv Csv = TestData.Simulate(new PolCircuit(TestData.Device(48)));

            // Device 49 shares rail 48, so both devices are simulated, each with its own phase
            // inductor.
            Assert.Contains("A:POL48.Lo0:Current", Csv.Titles);
            Assert.Contains("A:POL49.Lo1:Current", Csv.Titles);
            Assert.InRange(Csv.At(1.45, "A:C2:Voltage"), 1.176, 1.224);
            // 1.26 V ± 2 % is the margin-high level, 5 % above nominal; the next check is 1.14 V ±
            // 2 %, 5 % below.
            Assert.InRange(Csv.At(1.95, "A:C2:Voltage"), 1.235, 1.285);
            Assert.InRange(Csv.At(2.45, "A:C2:Voltage"), 1.117, 1.163);
            Assert.InRange(Csv.At(2.95, "A:C2:Voltage"), 1.176, 1.224);
            Assert.True(PG(Csv, 2.95, 48) && PG(Csv, 2.95, 49));
            // The ramp down starts DOF + VOS/SRF = 1.3 ms after the disable at 4 ms
            Assert.InRange(Csv.At(5.2, "A:C2:Voltage"), 1.176, 1.224);
            Assert.InRange(Csv.At(6.9, "A:C2:Voltage"), -0.1, 0.1);
            Assert.False(PG(Csv, 6.9, 48) || PG(Csv, 6.9, 49));
        }

        [Fact]
        public void Generation1RailRampsDownAtTheFallRate()
        {
            Csv Csv = TestData.Simulate(new PolCircuit(TestData.Device(56)));

            // From 1.2 V at 5.3 ms, SRF 1 V/ms
            Assert.InRange(Csv.At(5.2, "A:C2:Voltage"), 1.176, 1.224);
            // 0.6 ms into a 1 V/ms ramp from 1.2 V gives about 0.6 V.
            Assert.InRange(Csv.At(5.9, "A:C2:Voltage"), 0.5, 0.9);
            Assert.InRange(Csv.At(6.9, "A:C2:Voltage"), -0.1, 0.1);
        }

        [Fact]
        public void DeviceFileGivesDefaultsOverridesRailsAndNamesAMissingValue()
        {
            I2CDeviceList List = new I2CDeviceList(TestData.DeviceFile);

            Assert.Equal(2, List.getSDPeriod());
            Assert.Equal(1.2, List.getDevice(56).getRLoad());
            Assert.Equal(3, List.getDevice(56).getPhases());
            // No [Device] section has address 33, so the lookup returns null rather than throwing.
            Assert.Null(List.getDevice(33));
            // Asking for 49 returns both devices on its rail, in file order, 49 included.
            Assert.Equal(new[] { 48, 49 }, List.getAllParalleledDevices(49).Select(d => d.Address));

            string FileName = Path.GetTempFileName();
            // The section has only the three values the constructor reads, so the file loads and
            // Phases fails only when asked for.
            File.WriteAllText(FileName, "SDPeriod = 2\n[Device]\nAddress = 99\nRail = 9\nGeneration = 3\n");
            PolDevice Device = new I2CDeviceList(FileName).getDevice(99);
            File.Delete(FileName);
            // Device holds its values in memory, so it can still be used after the file has been
            // deleted.
            Exception Error = Assert.ThrowsAny<Exception>(() => Device.getPhases());
            Assert.Contains("Phases", Error.Message);
            Assert.Contains("99", Error.Message);
        }

        [Fact]
        public void ComponentCollectionFindsDottedDesignators()
        {
            Simulator Sim = new Simulator { Circuit = new PolCircuit(TestData.Device(32)) };
            Sim.Circuit.initCircuit();
            ComponentCollection Components = Sim.Circuit.Components;

            Assert.IsType<Pol_SinglePhase>(Components["POL32"]);
            Assert.IsType<Inductor>(Components["POL32.Lo0"]);
            // A child keeps its own short RefDes, without the parent's prefix.
            Assert.Equal("Co", Components["POL32.Co"].RefDes);
            Assert.Null(Components["POL32.Lo9"]);
            Assert.Null(Components["POL33"]);
            // Empty, null and unknown designators return null instead of throwing.
            Assert.Null(Components[""]);
            Assert.Null(Components[(string)null]);
        }
    }
}
