using System;

namespace CircuitSimulator.Components {
    /// <summary>
    /// A voltage source model with ideal voltage and a parallel resistance.
    /// </summary>
    public class Voltage : Component {
        public Voltage(Circuit Circuit, String RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double Voltage, double Ri)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent) {
            // Norton form of Voltage behind Ri. For example, 12 V with Ri = 0.01 gives G = 100 S
            // and I = -1200 A. Ri must be nonzero.
            I = -Voltage / Ri;
            G = 1.0 / Ri;
        }
    }
}
