using System;
using CircuitSimulator;
using CircuitSimulator.Components;

namespace CircuitSimulator.Components {
    /// <summary>
    /// A Half Bridge circuit simulator component.
    /// State 0: both switches off, state 1: low side on, state 2: high side on.
    /// </summary>
    public class HalfBridge : Component {
        private double RDSonH;
        private double RDSonL;
        public double Vin;
        public int State;
        public HalfBridge(Circuit Circuit, String RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double RDSonH, double RDSonL)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent) {
            this.RDSonH = RDSonH;
            this.RDSonL = RDSonL;
            this.Vin = 0.0;
            this.State = 0;
        }
        public override void initComponent() {
            // Initializes the component at the beginning of the solution

            State = 0;
            // The base also zeroes Current, so the first off-state step uses the 0.0001 S path.
            base.initComponent();
        }

        public override void updateMatrix() {
            switch (State & 0x3) {
                // State = Off
                // Check if current flows through the low side.
                case 0x0: {
                        // Off state: a previous-step current above 0.01 A keeps the low-side
                        // conductance so the inductor current can keep flowing. Otherwise 0.0001 S
                        // (10 kΩ) nearly opens the node.
                        G = Current > 0.01 ? (1.0 / RDSonL) : 0.0001;
                        I = 0.0;
                        break;
                    }
                // State = Low side on
                case 0x1: {
                        G = 1.0 / RDSonL;
                        I = 0.0;
                        break;
                    }
                // State = High side on
                case 0x2: {
                        G = 1.0 / RDSonH;
                        // High side on: Vin behind RDSonH in Norton form. For example, Vin 12 V
                        // and RDSonH 0.01 give G = 100 S and I = -1200 A.
                        I = -G * Vin;
                        break;
                    }
                default: {
                        // State 3 is treated as off, without the low-side current path.
                        G = 0.0001;
                        I = 0.0;
                        break;
                    }
            }
            // Update common components
            base.updateMatrix();
        }
    }
}
