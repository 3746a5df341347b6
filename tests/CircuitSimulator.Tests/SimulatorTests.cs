using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CircuitSimulator.Tests
{
    public class SimulatorTests
    {
        [Fact]
        public void AnalogCircuitWritesRowCountTitlesAndTheRcCharge()
        {
            string FileName = Path.GetTempFileName();
            Simulator Sim = new Simulator { FileName = FileName, Circuit = new AnalogCircuit(10, 3000, 0) };
            Sim.Simulate();

            string[] Lines = File.ReadAllLines(FileName);
            Assert.Equal("Rows: 300".PadRight(30), Lines[0]);
            Assert.StartsWith("Date: ", Lines[1]);
            Assert.Equal("Time:ms, A:VDC:Voltage, A:VDC:Current, A:R1:Current, A:R2:Current, A:C1:Voltage", Lines[2]);
            Assert.Equal(300, Lines.Length - 3);
            foreach (string Line in Lines.Skip(3))
            {
                double[] Row = Line.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                double Expected = 2.5 - 1.5 * Math.Exp(-Row[0] * 1000 / 501);
                Assert.InRange(Row[5], Expected * 0.99, Expected * 1.01);
            }
            File.Delete(FileName);
        }
    }
}
