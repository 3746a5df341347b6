namespace CircuitSimulator.Components
{
    /// <summary>
    /// Series RC modelled per step as a conductance G with a parallel source I. Both are restamped
    /// every step because dt can change.
    /// </summary>
    public class Capacitor:Component
    {
        private double RCap;   // Resistance of Capacitor
        private double CCap;   // Capacitance of Capacitor
        
        public Capacitor(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double RCap, double CCap)
        :base (Circuit, RefDes, From, To, LogVoltage, LogCurrent)
        {
            this.RCap = RCap;
            this.CCap = CCap;
        }
        
        public override void initComponent()
        {
            // Starts at its initial-condition voltage with no current.
            Voltage    = _IC;
            Current    = 0;
        }
        
        /// <summary>
        /// With RCap 1, CCap 1 and dt 1, G = 1/(1+1) = 0.5.
        /// </summary>
        public override void updateMatrix()
        {
            // First we create a Thevenin Equivalent of the Capacitor circuit
            //  G is the Thevenin equivalent Conductance of the 
            //  series RC circuit going forwards in time t + dt
            G = 1/(RCap + Circuit.dt/CCap);
            
            //  I is the Thevenin equivalent Current source of the 
            //  series RC circuit. The (-) sign is due to the reverse
            //  assignment of From and To nodes to the "standard" 
            //  circuit simulator elements
            I = G * (RCap*Current - Voltage);
            
            // Second we update the matrix based on the Thevenin Equivalent 
            // Conductance and Currents
            base.updateMatrix();
        }
    }
}
