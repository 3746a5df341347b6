/*
 * Models a single-phase buck stage: half bridge "HB0" drives inductor "Lo0" into the output node
 * From, with the inherited capacitor "Co" across From and To. The bridge and inductor are built on
 * node -1 and only get a real internal switch node in updateNodes, so updateNodes must run before
 * any matrix is stamped. The controller type depends on the device generation, PWM exposes the
 * bridge state, and the output voltage and current are sampled twice per cycle and averaged.
 */
using CircuitSimulator;
using CircuitSimulator.Components;
using CircuitSimulator.DigComponents;

using P1_Devices;

namespace CircuitSimulator.Components {
    /// <summary>
    /// A Pol subcircuit: Buck converter with integrated voltage sensing resistors.
    /// Supports either Co or ESR of Co can be used for the voltage feedback.
    /// </summary>
    public class Pol_SinglePhase : PolSubCircuit {
        /// <summary>
        /// Only the low two bits reach the bridge: writing 6 gives state 2, high side on.
        /// </summary>
        public override int PWM {
            // PWM
            set {
                ((HalfBridge)Components["HB0"]).State = value & 3;
            }
            get {
                return ((HalfBridge)Components["HB0"]).State;
            }
        }
        public Pol_SinglePhase(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, PolDevice Pol)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent, Pol) {

            // The -1 node is replaced in updateNodes by the shared switch node between bridge and
            // inductor.
            Components.Add(new HalfBridge(Circuit, "HB0", -1, To, false, false, Pol.getRDSonH0(), Pol.getRDSonL0()));
            Components.Add(new Inductor(Circuit, "Lo0", -1, From, false, true, Pol.getRLo0(), Pol.getLo0()));

            //Define DigCtrl
            switch (Pol.Generation) {
                // Generation 1 selects C002DA; every other generation value selects C003CA.
                case 1: {
                        DigCtrl = new CircuitSimulator.DigComponents.C002DA("DPWM", this);
                        break;
                    }
                default: {
                        DigCtrl = new CircuitSimulator.DigComponents.C003CA("DPWM", this);
                        break;
                    }
            }
        }
        // sample
        public override void takeD0Sample() {
            // SVO
            if (Device.getFBselect()) {
                // FBsel
                _VOP = Circuit.Voltages[From];
            }
            else {
                // With FBselect false, node 1 is read instead of this subcircuit's From node.
                _VOP = Circuit.Voltages[1];
            }
            // Output current is taken as inductor current scaled by Rsense.
            _IOP = Components["Lo0"].Current * Device.getRsense();
        }
        public override void takeD128Sample() {
            // This second sample is averaged with the first, e.g. 1.00 V then 1.02 V gives 1.01 V,
            // so takeD0Sample must come first in the same cycle or a stale value is mixed in.
            if (Device.getFBselect()) {
                // FBsel
                _VOP = 0.5 * (_VOP + Circuit.Voltages[From]);
            }
            else {
                _VOP = 0.5 * (_VOP + Circuit.Voltages[1]);
            }
            _IOP = 0.5 * (_IOP + Components["Lo0"].Current * Device.getRsense());
        }
        public override void updateNodes() {
            // The next free node index becomes the switch node of both HB0 and Lo0, and the node
            // count grows by one on each call.
            Components["HB0"].From = Components["Lo0"].From = Circuit.Nodes;
            Circuit.Nodes++;
        }
        /// <summary>
        /// The input voltage is taken at the middle of the step, time + dt/2, before the children
        /// are stamped.
        /// </summary>
        public override void updateMatrix() {
            ((HalfBridge)Components["HB0"]).Vin = Pol.getVinValue(Circuit.time + 0.5 * Circuit.dt);
            base.updateMatrix();
        }
        public override void updateModel() {
            base.updateModel();
            // The base update only refreshes the children, so this subcircuit's own values are set
            // here: output current is inductor current minus capacitor current.
            Voltage = Circuit.Voltages[From] - Circuit.Voltages[To];
            Current = Components["Lo0"].Current - Components["Co"].Current;
        }
    }
}
