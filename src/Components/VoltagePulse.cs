using System;

namespace CircuitSimulator.Components
{
    /// <summary>
    /// Voltage source following a pulse shape. It adds its own extra unknown (vNode) to the matrix,
    /// and the solved value of that unknown is its current.
    /// </summary>
    public class VoltagePulse : Component
    {
        private int vNode;

        /// <summary>
        /// Initial value prior to the first pulse
        /// </summary>
        private double Val1;

        /// <summary>
        /// Value during pulse
        /// </summary>
        private double Val2;

        /// <summary>
        /// Delay between the first defined time and first pulse (default is no delay)
        /// </summary>
        private double Del;

        /// <summary>
        /// Rise-time between Val1 and Val2
        /// </summary>
        private double Rise;

        /// <summary>
        /// Fall-time between Val2 and Val1
        /// </summary>
        private double Fall;

        /// <summary>
        /// Duration of pulse (default is infinity, as high as it can get in the computer
        /// </summary>
        private Double PW = Double.MaxValue;

        /// <summary>
        /// Repeat period (default is infinity, as high as it can get in the computer)
        /// </summary>
        private Double Per = Double.MaxValue;
        
        public VoltagePulse(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double[] pulse)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent)
        {
            // A null or empty array keeps the defaults: levels, delay, rise and fall at zero, with
            // PW and Per at MaxValue, so the output stays at zero.
            if ((pulse == null) || (pulse.Length == 0))
            {
                return;
            }

            // set the pulse values
            if (pulse.Length > 0) Val1 = pulse[0];
            if (pulse.Length > 1) Val2 = pulse[1];
            if (pulse.Length > 2) Del = pulse[2];
            if (pulse.Length > 3) Rise = pulse[3];
            if (pulse.Length > 4) PW = pulse[4];
            if (pulse.Length > 5) Fall = pulse[5];
            if (pulse.Length > 6) Per = pulse[6];

            vNode = 0;
        }

        public override void initComponent()
        {
            Current = 0;
        }

        public override void updateNodes()
        {
            vNode = Circuit.Nodes;
            Circuit.Nodes++;
        }

        public override void updateMatrix()
        {
            Circuit.Matrix[From, vNode] = 1;
            Circuit.Matrix[To, vNode] = -1;
            Circuit.Matrix[vNode, From] = 1;
            Circuit.Matrix[vNode, To] = -1;
            // The right-hand side goes in column Circuit.Nodes. It is evaluated at the middle of
            // the step.
            Circuit.Matrix[vNode, Circuit.Nodes] = Voltage = value(Circuit.time + 0.5 * Circuit.dt);
        }

        public override void updateModel()
        {
            Current = Circuit.Voltages[vNode];
        }

        private double value(double time)       
        {
            double phase;

            // before first pulse return Val1
            if (time < Del) return Val1;

            // map time to zero phase
            phase = time - Del;

            // calculate phase within current period
            phase = phase - Per * Math.Floor(phase / Per);

            if (phase < 0)
            {
                return Val1;
            }

            // With Rise at zero this ramp is skipped, so no division by zero occurs.
            if ((phase >= 0) && (phase < Rise))
            {
                // For example, Val1=0, Val2=5, Rise=2 and phase=0.5 give 1.25.
                return Val1 + (Val2 - Val1) / Rise * phase;
            }

            phase -= Rise; // time from start of pulse

            if ((phase >= 0) && (phase < PW))
            {
                return Val2;
            }

            phase -= PW; // time from end of pulse

            if ((phase >= 0) && (phase < Fall))
            {
                return Val2 + (Val1 - Val2) / Fall * phase;
            }

            return Val1;
        }
    }
}
