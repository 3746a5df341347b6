/*
 * Models a four-phase switching stage as a subcircuit: four half-bridge and inductor pairs share
 * the input node To and the output node From, and a digital controller chosen by the device
 * generation drives them. The PWM word packs one two-bit switch state for each half-bridge. Each
 * phase node starts as a negative placeholder and gets a real index in updateNodes. updateMatrix
 * sets every bridge's input voltage before the base class stamps the matrix, and updateModel sums
 * the four inductor currents.
 */
using P1_Devices;

namespace CircuitSimulator.Components
{
    public class Pol_QuadPhase : PolSubCircuit
    {
        /// <summary>
        /// Bits 0-1 hold HB0's state, bits 2-3 HB1's, bits 4-5 HB2's and bits 6-7 HB3's. For
        /// example, 147 sets HB0=3, HB1=0, HB2=1 and HB3=2, and reading it back gives 147 again as
        /// long as every State stays within 0..3.
        /// </summary>
        public override int PWM
        {
            get
            { return ((HalfBridge)Components["HB0"]).State + 4 * ((HalfBridge)Components["HB1"]).State +
                    16 * ((HalfBridge)Components["HB2"]).State + 64 * ((HalfBridge)Components["HB3"]).State;
            }
            set
            {
                ((HalfBridge)Components["HB0"]).State = value & 3;
                ((HalfBridge)Components["HB1"]).State = (value & 12) >> 2;
                ((HalfBridge)Components["HB2"]).State = (value & 48) >> 4;
                ((HalfBridge)Components["HB3"]).State = (value & 192) >> 6;
            }
        }


        public Pol_QuadPhase(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, PolDevice Pol)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent, Pol)
        {
            // The placeholder node -1 ties HB0 to Lo0 until updateNodes replaces it; -2, -3 and -4
            // do the same for the other three phases.
            this.Components.Add(new HalfBridge(Circuit, "HB0", -1, To, false, false, Pol.getRDSonH0(), Pol.getRDSonL0()));
            this.Components.Add(new Inductor(Circuit, "Lo0", -1, From, false, true, Pol.getRLo0(), Pol.getLo0()));

            this.Components.Add(new HalfBridge(Circuit, "HB1", -2, To, false, false, Pol.getRDSonH1(), Pol.getRDSonL1()));
            this.Components.Add(new Inductor(Circuit, "Lo1", -2, From, false, true, Pol.getRLo1(), Pol.getLo1()));

            this.Components.Add(new HalfBridge(Circuit, "HB2", -3, To, false, false, Pol.getRDSonH2(), Pol.getRDSonL2()));
            this.Components.Add(new Inductor(Circuit, "Lo2", -3, From, false, true, Pol.getRLo2(), Pol.getLo2()));

            this.Components.Add(new HalfBridge(Circuit, "HB3", -4, To, false, false, Pol.getRDSonH3(), Pol.getRDSonL3()));
            this.Components.Add(new Inductor(Circuit, "Lo3", -4, From, false, true, Pol.getRLo3(), Pol.getLo3()));

            // Add Digital Controller
            if (Pol.Generation == 1)
            {
                // Generation 1 uses C002DA; every other generation value falls through to C003CA.
                DigCtrl = new DigComponents.C002DA("DPWM", this);
            }
            else
            {
                DigCtrl = new DigComponents.C003CA("DPWM", this);
            }
        }

        public override void takeD0Sample()
        {
            // The feedback voltage comes from this subcircuit's output node when getFBselect is
            // true, and from circuit node 1 otherwise. The sensed current is the sum of all four
            // inductor currents scaled by Rsense.
            if (Device.getFBselect())
            {
                _VOP = Circuit.Voltages[From];
            }
            else
            {
                _VOP = Circuit.Voltages[1];
            }

            // Output current sense input value
            _IOP = (Components["Lo0"].Current + Components["Lo1"].Current + Components["Lo2"].Current + Components["Lo3"].Current) * Device.getRsense();
        }

        public override void updateNodes()
        {
            // Each half-bridge and inductor pair shares one fresh index taken from Circuit.Nodes,
            // so every call uses four new indices.
            Components["HB0"].From = Components["Lo0"].From = Circuit.Nodes;
            Circuit.Nodes++;
            Components["HB1"].From = Components["Lo1"].From = Circuit.Nodes;
            Circuit.Nodes++;
            Components["HB2"].From = Components["Lo2"].From = Circuit.Nodes;
            Circuit.Nodes++;
            Components["HB3"].From = Components["Lo3"].From = Circuit.Nodes;
            Circuit.Nodes++;
        }

        public override void updateMatrix()
        {
            ((HalfBridge)Components["HB0"]).Vin = ((HalfBridge)Components["HB1"]).Vin = ((HalfBridge)Components["HB2"]).Vin = ((HalfBridge)Components["HB3"]).Vin = Pol.getVinValue(Circuit.time + 0.5 * Circuit.dt);
            // All four bridges get Vin evaluated at the midpoint of the step, and it must be
            // assigned before base.updateMatrix stamps them.
            base.updateMatrix();
        }

        public override void updateModel()
        {
            // base.updateModel runs first so the inductor currents read below belong to this step.
            // The terminal current is the phase total minus the current of the component keyed
            // "Co".
            base.updateModel();
            Voltage = Circuit.Voltages[From] - Circuit.Voltages[To];
            Current = Components["Lo0"].Current + Components["Lo1"].Current + Components["Lo2"].Current + Components["Lo3"].Current - Components["Co"].Current;
        }



    }
}
