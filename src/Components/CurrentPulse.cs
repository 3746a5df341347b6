using System;

namespace CircuitSimulator.Components {
    /// <summary>
    /// A pulse current source.
    /// Below Vmin it behaves as a conductance, above Vmin as an ideal current source.
    /// </summary>	
    public class CurrentPulse : Component {
        private const double Vmin = 0.4;
        private readonly double Val1, Val2, Del, Rise, Fall;
        /// <summary>
        /// Without a fifth or seventh value, pulse width and period stay at double.MaxValue. The
        /// pulse then holds Val2 with no repeat, since Math.Floor(t / Per) stays 0.
        /// </summary>
        private readonly double PW = double.MaxValue;
        private readonly double Per = double.MaxValue;

        public CurrentPulse(Circuit Circuit, String RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double[] pulse)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent) {
            // Scan pulse (if exist) to get paramets.
            // [0] - double initial value (Val1).
            // [1] - double pulsed value (Val2).
            // [2] - double delay time (Del).
            // [3] - double rise time (Rise).
            // [4] - double pulse width (PW).
            // [5] - double fall time (Fall).
            // [6] - double period (Per).

            if (pulse == null || pulse.Length == 0) return;

            if (pulse.Length > 0) // Initial value (Val1).
                Val1 = pulse[0];
            if (pulse.Length > 1) // Pulsed value (Val2).
                Val2 = pulse[1];
            if (pulse.Length > 2) // Delay time (Del).
                Del = pulse[2];
            if (pulse.Length > 3) // Rise time (Rise).
                Rise = pulse[3];
            if (pulse.Length > 4) // Pulse width (PW).
                PW = pulse[4];
            if (pulse.Length > 5) // Fall time (Fall).
                Fall = pulse[5];
            if (pulse.Length > 6) // Period (Per).
                Per = pulse[6];
        }
        /// <summary>
        /// Only the voltage is reset, so the first step always stamps the conductance branch.
        /// </summary>
        public override void initComponent() {
            // Initializes the component at the beginning of the solution
            Voltage = 0.0;
        }
        public override void updateMatrix() {
            // Voltage is the previous step's solved branch voltage, so the mode is chosen from the
            // last solution. The source is sampled at mid-step.
            if (Voltage >= CurrentPulse.Vmin) {
                G = 0.0;
                I = value(Circuit.time + 0.5 * Circuit.dt);
                Circuit.Matrix[From, Circuit.Nodes] -= I;
                Circuit.Matrix[To, Circuit.Nodes] += I;
            }
            else {
                // Below Vmin the load is a conductance that draws the full pulse current at Vmin.
                // For example, 2 A over 0.4 V gives G = 5 S, so the current falls to zero with the
                // voltage.
                G = value(Circuit.time + 0.5 * Circuit.dt) / CurrentPulse.Vmin;
                I = 0.0;
                Circuit.Matrix[From, From] += G;
                Circuit.Matrix[To, To] += G;
                Circuit.Matrix[From, To] -= G;
                Circuit.Matrix[To, From] -= G;
            }
        }
        private double value(double time) {
            if (time < Del) return Val1; // IC.

            double t = time - Del;
            // Wraps t into [0, Per), so each period restarts the waveform.
            t -= Per * Math.Floor(t / Per); // Period

            // A zero Rise or Fall makes its t < limit test false, so that ramp and its division
            // are skipped.
            if (t < 0) return Val1;
            else if (t >= 0 && t < Rise) // Rise.
                return Val1 + (Val2 - Val1) / Rise * t;

            t -= Rise; // Pulse.
            if (t >= 0 && t < PW) return Val2;

            t -= PW; // Fall.
            if (t >= 0 && t < Fall) // Fall.
                return Val2 + (Val1 - Val2) / Fall * t;

            return Val1;
        }
    }
}
