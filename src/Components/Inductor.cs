namespace CircuitSimulator.Components
{
    public class Inductor:Component
    {
        private double RInd;    // Resistance of Inductor
        private double LInd;    // Inductance of Inductor
        
        /// <summary>
        /// Setting IC also sets Current directly.
        /// </summary>
        public override double IC { 
            get {
                return base.IC;
            }
            set {
                base.IC = value;
                Current = value;
            }
        }
                     
        public Inductor(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double RInd, double LInd)
        :base (Circuit, RefDes, From, To, LogVoltage, LogCurrent)
        {
            this.RInd = RInd;
            this.LInd = LInd;
        }
        
        
        public override void initComponent()
        {
            Current    = _IC;
        }
        
        public override void updateMatrix()
        {
            // First we create a Thevenin Equivalent of the Inductor
            //  G is the Thevenin equivalent Conductance of the 
            //  series RL circuit.  dt/L*R + 1 such that dt->0, G~=0
            G = Circuit.dt/(Circuit.dt*RInd + LInd);
            
            //  I is the Thevenin equivalent Current source of the 
            //  series RL circuit.  The Current Source is
            //  equal to the initial condition (current at time)*L/(R*dt + L).  
            //  As dt->0, I->0
            I = LInd/(Circuit.dt*RInd + LInd)*Current;
        
            // Second we update the matrix based on the Thevenin Equivalent 
            // Conductance and Currents
            base.updateMatrix();
        }
    }
}
