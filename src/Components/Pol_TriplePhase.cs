/*
 * Models a three-phase converter as three half-bridges, each driving its own output inductor
 * through a private node, with a digital controller chosen by device generation. PWM packs three
 * 2-bit half-bridge states, which the controller writes on each switching event. updateNodes must
 * run before the matrix is sized and filled, so that each phase gets its own node index.
 * updateMatrix sets the common input voltage for all bridges and then delegates to the base
 * stamping. updateModel computes the terminal voltage and the net current after the base update.
 */
namespace CircuitSimulator.Components
{
    public class Pol_TriplePhase:PolSubCircuit
    {
        public override int PWM {
            get {
                int PWM;
        
                // HB0 uses bits 0-1, HB1 bits 2-3 and HB2 bits 4-5, so states 1, 1 and 2 give 1 +
                // 4 + 32 = 37 (0x25).
                PWM  =   ((HalfBridge) Components["HB0"]).State;
                PWM += 4*((HalfBridge) Components["HB1"]).State;
                PWM +=16*((HalfBridge) Components["HB2"]).State;
                             
                return PWM;
            }
            // For example, 0x19 decodes to HB0 = 1, HB1 = (0x08 >> 2) = 2 and HB2 = (0x10 >> 4) =
            // 1.
            set {
                ((HalfBridge) Components["HB0"]).State =   value & 0x0003;
                ((HalfBridge) Components["HB1"]).State =  (value & 0x000C) >> 2;
                ((HalfBridge) Components["HB2"]).State =  (value & 0x0030) >> 4;
            }
        }
        
        public Pol_TriplePhase(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, P1_Devices.PolDevice Pol)
        :base(Circuit, RefDes, From, To, LogVoltage, LogCurrent, Pol)
        {
            // The negative From values are replaced with real node indices by updateNodes.
            Components.Add(new HalfBridge(Circuit, "HB0",  -1, To,  false, false, Pol.getRDSonH0(), Pol.getRDSonL0()));
            Components.Add(new Inductor  (Circuit, "Lo0",  -1, From,false, true,  Pol.getRLo0()   , Pol.getLo0()));
            Components.Add(new HalfBridge(Circuit, "HB1",  -2, To,  false, false, Pol.getRDSonH1(), Pol.getRDSonL1()));
            Components.Add(new Inductor  (Circuit, "Lo1",  -2, From,false, true,  Pol.getRLo1()   , Pol.getLo1()));
            Components.Add(new HalfBridge(Circuit, "HB2",  -3, To,  false, false, Pol.getRDSonH2(), Pol.getRDSonL2()));
            Components.Add(new Inductor  (Circuit, "Lo2",  -3, From,false, true,  Pol.getRLo2()   , Pol.getLo2()));
                
            if(Pol.Generation == 1)            
                DigCtrl = new CircuitSimulator.DigComponents.C002DA("DPWM", this);
            else
                DigCtrl = new CircuitSimulator.DigComponents.C003CA("DPWM", this);
        }
        
        public override void takeD0Sample()
        {
            // FBselect chooses between this subcircuit's From node and circuit node 1 as the
            // sensed output voltage.
            if(Device.getFBselect())
            {
                _VOP = Circuit.Voltages[From];
            }
            else
            {
                _VOP = Circuit.Voltages[1];
            }
            // The sensed current is the sum of all three inductor currents times Rsense.
            _IOP = (Components["Lo0"].Current + Components["Lo1"].Current + Components["Lo2"].Current)*Device.getRsense();
        }

        public override void updateNodes()
        {
            // Each bridge/inductor pair gets the next free node index, and Nodes grows by one per
            // phase.
            Components["HB0"].From =  Components["Lo0"].From =  Circuit.Nodes;
            Circuit.Nodes++;
            Components["HB1"].From =  Components["Lo1"].From =  Circuit.Nodes;
            Circuit.Nodes++;
            Components["HB2"].From =  Components["Lo2"].From =  Circuit.Nodes;
            Circuit.Nodes++;
        }

        public override void updateMatrix()
        {
            ((HalfBridge) Components["HB0"]).Vin = ((HalfBridge) Components["HB1"]).Vin = ((HalfBridge) Components["HB2"]).Vin = Pol.getVinValue(Circuit.time + 0.5*Circuit.dt);
            base.updateMatrix();
        }

        public override void updateModel()
        {
            base.updateModel();
            Voltage = Circuit.Voltages[From] - Circuit.Voltages[To];
            // Current is the inductor total minus the Co component's current.
            Current = Components["Lo0"].Current + Components["Lo1"].Current + Components["Lo2"].Current - Components["Co"].Current;
        }
    }
} // namespace CircuitSimulator.Components
