/*
 * Checks the Simulator end to end on the analog example: the CSV header, the row count, the RC
 * charge curve, the progress lines and a repeated run on the same file. It also drives the event
 * Queue directly to check its ordering, and solves a resistor divider to check the solver's node
 * voltage and branch-current signs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CircuitSimulator.Components;
using Xunit;

namespace CircuitSimulator.Tests
{
    public class SimulatorTests
    {
        [Fact]
        public void AnalogCircuitWritesRowCountTitlesAndTheRcCharge()
        {
            // A 10 us step up to 3000 us from 0 gives 3000 / 10 = 300 rows.
            Csv Csv = TestData.Simulate(new AnalogCircuit(10, 3000, 0));

            // writeRowCounter fills the reserved 24 characters and leaves the Date line whole
            Assert.Equal("Rows: 300".PadRight(30), Csv.Lines[0]);
            Assert.StartsWith("Date: ", Csv.Lines[1]);
            Assert.Equal("Time:ms, A:VDC:Voltage, A:VDC:Current, A:R1:Current, A:R2:Current, A:C1:Voltage", Csv.Lines[2]);
            Assert.Equal(300, Csv.Rows.Count);
            foreach (double[] Row in Csv.Rows)
            {
                // Row[0] is in ms and is scaled to us, and column 5 is A:C1:Voltage; each row must
                // lie within 1 % of the curve.
                double Expected = 2.5 - 1.5 * Math.Exp(-Row[0] * 1000 / 501);
                Assert.InRange(Row[5], Expected * 0.99, Expected * 1.01);
            }
        }

        [Fact]
        public void SimulateReportsProgressThenReady()
        {
            StringWriter Output = new StringWriter();
            TextWriter Previous = Console.Out;
            Console.SetOut(Output);
            try
            {
                TestData.Simulate(new AnalogCircuit(10, 100, 0));
            }
            finally
            {
                Console.SetOut(Previous);
            }
            // Eleven progress lines, 0 % to 100 % in steps of 10, then "Ready" alone.
            string[] Expected = Enumerable.Range(0, 11).Select(p => "Simulating... " + (10 * p) + "%").Concat(new[] { "Ready" }).ToArray();
            Assert.Equal(Expected, Output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void SecondSimulateStartsFresh()
        {
            string FileName = Path.GetTempFileName();
            Simulator Sim = new Simulator { FileName = FileName, Circuit = new AnalogCircuit(10, 500, 0) };
            Sim.Simulate();
            string[] First = File.ReadAllLines(FileName);
            Sim.Simulate();
            string[] Second = File.ReadAllLines(FileName);
            File.Delete(FileName);

            // The Date line is skipped since it may differ. Equal counts and data show that the
            // second run neither appends nor carries state over.
            Assert.Equal(First[0], Second[0]);
            Assert.Equal(First.Skip(2), Second.Skip(2));
        }

        [Fact]
        public void QueueRunsEventsByTimeAndTiesInInsertionOrder()
        {
            Queue Queue = new Queue();
            List<string> Ran = new List<string>();
            // Each event records its name and returns CONTINUE so that the queue keeps going.
            Action<double, string> Add = (t, name) => Queue.addEvent(t, time => { Ran.Add(name); return SimResult.CONTINUE; });

            Add(5, "a");
            Add(1, "b");
            Add(5, "c");
            Add(3, "d");
            Add(1, "e");
            Assert.Equal(1, Queue.getTimeOfNextEvent());
            // The loop ends only because an empty queue reports time 0.
            while (Queue.getTimeOfNextEvent() > 0)
                Queue.execNextEvent();
            // The two events at 1 come first in insertion order, then 3, then the two at 5.
            Assert.Equal(new[] { "b", "e", "d", "a", "c" }, Ran);

            // An empty queue reports time 0 and ends the slice
            Assert.Equal(SimResult.FINISHED, Queue.execNextEvent());
        }

        class Divider : Circuit
        {
            protected override void addComponents()
            {
                // 10 V from node 1 to ground, with 1 kΩ to node 2 and then 3 kΩ to ground.
                Components.Add(new VoltageDC(this, "V", 1, 0, true, true, 10.0));
                Components.Add(new Resistor(this, "R1", 1, 2, false, true, 1000.0));
                Components.Add(new Resistor(this, "R2", 2, 0, false, true, 3000.0));
            }
        }

        [Fact]
        public void SolverFindsTheDividerVoltageAndSourceCurrent()
        {
            Divider Divider = new Divider();
            Divider.initCircuit();
            Divider.Calculate(1);

            // 10 × 3000 / 4000 = 7.5 V, and 10 / 4000 = 2.5 mA flows out of the source, which
            // reports it as negative.
            Assert.Equal(7.5, Divider.Voltages[2], 9);
            Assert.Equal(-0.0025, Divider.Components["V"].Current, 9);
            Assert.Equal(0.0025, Divider.Components["R2"].Current, 9);
        }
    }
}
