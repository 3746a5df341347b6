/*
 * Models a two-phase converter as two half-bridges, each feeding its own output inductor through a
 * private node, with a digital controller chosen by device generation. The controller drives the
 * phases through PWM, which packs the two 2-bit half-bridge states. updateNodes must run before
 * matrix assembly to give each phase its node. updateMatrix sets the shared input voltage before
 * delegating. updateModel then derives the terminal voltage and the net current.
 */
namespace CircuitSimulator.Components
{
    public class Pol_DualPhase:PolSubCircuit
    {
        public override int PWM {
            get {
                int PWM;
        
                // HB0 occupies bits 0-1 and HB1 bits 2-3, so states 2 and 1 give 2 + 4*1 = 6.
                PWM  =  ((HalfBridge) Components["HB0"]).State;
                PWM +=4*((HalfBridge) Components["HB1"]).State;
                             
                return PWM;
            }
            // This is the inverse of the getter. For example, 0x16 gives HB0 = 2 and HB1 = (0x04
            // >> 2) = 1, and bits above bit 3 are ignored.
            set {
                ((HalfBridge) Components["HB0"]).State =   value & 0x0003;
                ((HalfBridge) Components["HB1"]).State =  (value & 0x000C) >> 2;
            }
        }
        
        public Pol_DualPhase(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, P1_Devices.PolDevice Pol)
        :base(Circuit, RefDes, From, To, LogVoltage, LogCurrent, Pol)
        {
            // The From values -1 and -2 are replaced with real node indices in updateNodes.
            Components.Add(new HalfBridge(Circuit, "HB0",  -1, To,  false, false, Pol.getRDSonH0(), Pol.getRDSonL0()));
            Components.Add(new Inductor  (Circuit, "Lo0",  -1, From,false, true,  Pol.getRLo0()   , Pol.getLo0()));
            Components.Add(new HalfBridge(Circuit, "HB1",  -2, To,  false, false, Pol.getRDSonH1(), Pol.getRDSonL1()));
            Components.Add(new Inductor  (Circuit, "Lo1",  -2, From,false, true,  Pol.getRLo1()   , Pol.getLo1()));
                
            if(Pol.Generation == 1)            
                DigCtrl = new CircuitSimulator.DigComponents.C002DA("DPWM", this);
            else
                DigCtrl = new CircuitSimulator.DigComponents.C003CA("DPWM", this);
        }
        
        public override void takeD0Sample()
        {
			// With FBselect set, the sensed voltage is this subcircuit's From node; otherwise it
			// is circuit node 1.
			if(Device.getFBselect())
			{
				_VOP =   Circuit   .Voltages[From];
			}
			else
			{
				_VOP =   Circuit.Voltages[1];
			}
			// The sensed current is the sum of both inductor currents scaled by Rsense.
			_IOP = (Components["Lo0"].Current + Components["Lo1"].Current)*Device.getRsense();
        }

        public override void updateNodes()
        {
            // Each half-bridge and its inductor share one newly reserved node index.
            Components["HB0"].From =  Components["Lo0"].From =  Circuit.Nodes;
            Circuit.Nodes++;
            Components["HB1"].From =  Components["Lo1"].From =  Circuit.Nodes;
            Circuit.Nodes++;
        }

        public override void updateMatrix()
        {
            ((HalfBridge) Components["HB0"]).Vin = ((HalfBridge) Components["HB1"]).Vin = Pol.getVinValue(Circuit.time + 0.5*Circuit.dt);
            base.updateMatrix();
        }

        public override void updateModel()
        {
            base.updateModel();
            Voltage = Circuit.Voltages[From] - Circuit.Voltages[To];
            // The net output current is the inductor total minus the Co component's current.
            Current = Components["Lo0"].Current + Components["Lo1"].Current - Components["Co"].Current;
        }

        
    }
} // namespace CircuitSimulator.Components
