/*
 * Builds a small test circuit in which a 5 V DC source on node 1 feeds two 1000-ohm resistors that
 * form a divider to node 2, and a capacitor runs from node 2 to ground with a 1.0 starting
 * voltage, alongside a periodic clock. Circuit.initCircuit calls the three overrides in a fixed
 * order: components first, then node numbering and matrix allocation, then initial conditions, and
 * finally the queue setup.
 */
namespace CircuitSimulator
{
    public class AnalogCircuit : Circuit
    {
        private double StepTime;
        private double StartTime;
        private CircuitSimulator.DigComponents.DigClock DigClock;

        public AnalogCircuit(double StepTime, double StopTime, double StartTime)
        {
            this.StopTime  = StopTime;
            this.StepTime  = StepTime;
            this.StartTime = StartTime;
        }

        protected override void addComponents()
        {
            // Create Clock, Voltage Source, Two resistors, and Capacitor
            DigClock = new CircuitSimulator.DigComponents.DigClock("Clock", this, StepTime);
            DigComponents.Add(DigClock);
            // Node 0 is ground, because Circuit.solveEquations fixes Voltages[0] at 0.
            Components.Add(new CircuitSimulator.Components.VoltageDC(this, "VDC", 1, 0, true, true, 5.0));
            Components.Add(new CircuitSimulator.Components.Resistor (this, "R1",  1, 2, false, true, 1000.0));
            Components.Add(new CircuitSimulator.Components.Resistor (this, "R2",  2, 0, false, true, 1000.0));
            Components.Add(new CircuitSimulator.Components.Capacitor(this, "C1",  2, 0, true, false, 1, 1));
        }

        protected override void setInitialConditions()
        {
            // Capacitor.initComponent copies IC into its starting voltage, and initCircuit runs
            // this before initComponent.
            Components["C1"].IC = 1.0;
        }

        protected override void configureSimulator()
        {
            // Specify Start Reporting time
            Sim.Queue.addEvent(StartTime, new EventCallBack(Sim.cbStartReport));
            // Specify Time of First Simulation Event
            Sim.Queue.addEvent(StepTime, new EventCallBack(DigClock.cbClock));
        }
    }
}
