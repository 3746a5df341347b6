/*
 * Models a tracking ADC: an 8-bit counter follows the output voltage plus a load-line term, and
 * VoD gives the reading. Reset preloads the counter from VOP. Calculate scales the error between
 * input and counter, sorts it into 19 bands, moves the counter by a coarse step (clamped to 0 to
 * 255), and forms VoD as 5 counts per counter step plus a fine offset of -2 to +2.
 */
using System;
using P1_Devices;

// ADC
namespace CircuitSimulator.DigComponents.C003 {
    internal class CtrlADC {
        private PolDevice Device;
        private int counter;
        internal CtrlADC(PolDevice Device) {
            this.Device = Device;
        }
        /// <summary>
        /// E.g. kADC = 40 and VOP = 1.0 give counter 8 (8.5 truncated) and VoD 40, so VoD is about
        /// 5 times the counter.
        /// </summary>
        internal void Reset(ref C003Signals s) {
            // counter = kADC * VOP / 5V
            counter = (int)(s.VOP * Device.getkADC() / 5.0 + 0.5);
            // Limit
            counter = Math.Min(Math.Max(counter, 0x00), 0xff);

            // VoD = kADC * VOP
            s.VoD = (int)(Math.Min(Math.Max(s.VOP, 0.0), 6.4) * Device.getkADC() + 0.5);
        }
        //	ADC Loop
        internal void Calculate(ref C003Signals s) {
            // temp2 moves the counter; temp1 is the fine offset added to VoD.
            int temp2;
            int temp1;

            // Quantify the error into one of 19 levels
            double Verror = Device.getkADC() * (s.VOP + s.IOP * Device.getLR() / Device.getRsense() - 5.0 / Device.getkADC() * counter);
            // Verror is in VoD counts: kADC 40, VOP 1.075, IOP 0 and counter 8 give 43 - 40 = 3,
            // which falls in the band for temp1 -2, temp2 +1.
            if (Verror < -22.5) {
                temp1 = 0;
                temp2 = -7;
            }
            else if (Verror < -17.5) {
                temp1 = 0;
                temp2 = -4;
            }
            else if (Verror < -12.5) {
                temp1 = 0;
                temp2 = -3;
            }
            else if (Verror < -7.5) {
                temp1 = 0;
                temp2 = -2;
            }
            else if (Verror < -4.5) {
                temp1 = -1;
                temp2 = -1;
            }
            else if (Verror < -3.5) {
                temp1 = 1;
                temp2 = -1;
            }
            else if (Verror < -2.5) {
                temp1 = 2;
                temp2 = -1;
            }
            else if (Verror < -1.5) {
                temp1 = -2;
                temp2 = +0;
            }
            else if (Verror < -0.5) {
                temp1 = -1;
                temp2 = +0;
            }
            else if (Verror < +0.5) {
                temp1 = 0;
                temp2 = +0;
            }
            else if (Verror < +1.5) {
                temp1 = 1;
                temp2 = +0;
            }
            else if (Verror < +2.5) {
                temp1 = 2;
                temp2 = +0;
            }
            else if (Verror < +3.5) {
                temp1 = -2;
                temp2 = +1;
            }
            else if (Verror < +4.5) {
                temp1 = -1;
                temp2 = +1;
            }
            else if (Verror < +7.5) {
                temp1 = 1;
                temp2 = +1;
            }
            else if (Verror < +12.5) {
                temp1 = 0;
                temp2 = +2;
            }
            else if (Verror < +17.5) {
                temp1 = 0;
                temp2 = +3;
            }
            else if (Verror < +22.5) {
                temp1 = 0;
                temp2 = +4;
            }
            else {
                temp1 = 0;
                temp2 = +7;
            }

            // update counter
            counter = Math.Min(Math.Max(counter + temp2, 0x00), 0xff);

            // Continuing the example, counter 9 gives VoD = -2 + 45 = 43; inside ±4.5 the bands
            // make temp1 + 5 * temp2 match the rounded error.
            s.VoD = temp1 + 5 * counter;
        }
    }
}
