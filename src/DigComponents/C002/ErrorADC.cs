/*
 * Models the loop error converter. It forms an analog error from the set voltage and the measured
 * output voltage and current, then scales it by kADC. It quantizes the result into the signed code
 * ErD and writes it, with tracking and saturation flags, back into the shared signal struct.
 */
using P1_Devices;

namespace CircuitSimulator.DigComponents.C002 {
    internal class ErrorADC {
        PolDevice Device;

        double ErA;

        internal ErrorADC(PolDevice Device) {
            this.Device = Device;
        }

        internal void Reset(ref C002Signals s) {
            ErA = 0.0;
            s.ErD = 0;
            s.ADCHigh = false;
            s.ADCLow = false;
            s.TrkHigh = false;
            s.TrkLow = false;
        }


        internal void Calculate(ref C002Signals s)
        {
            // The feedback term is kFB times VOP plus IOP scaled by LR over Rsense, and the
            // reference is VoSet reduced by 2.75 dVoSet.
            ErA = (Device.getkFB() * (s.VoSet - 2.75 * s.dVoSet)) - (s.VOP * Device.getkFB() + (s.IOP * Device.getLR()) / Device.getRsense());

            s.ADCHigh = false;
            s.ADCLow = false;
            s.TrkHigh = false;
            s.TrkLow = false;
            // Flags are cleared first so each call reports only the current sample; the tracking
            // flags use a wider ±50 band than the code range.
            if (Device.getkADC() * ErA <= -50)
                s.TrkHigh = true;
            if (Device.getkADC() * ErA >= 50)
                s.TrkLow = true;
           
            // Steps are one unit wide near zero and three units wide beyond ±3.5, so codes skip
            // values; for example a scaled error of 4.0 fails every test up to 3.5 and gives 5,
            // while -16 gives -17.
            if(Device.getkADC() * ErA < -15.5)
            {
                s.ErD   = - 17;
                if (Device.getADL()) s.ADCLow = true;
            }
            else if(Device.getkADC() * ErA < -12.5) {
                s.ErD   = -14;
            }
            else if(Device.getkADC() * ErA < -9.5) {
                s.ErD   = -11;
            }
            else if(Device.getkADC() * ErA < -6.5) {
                s.ErD   = -8;
            }
            else if(Device.getkADC() * ErA < -3.5) {
                s.ErD   = -5;
            }
            else if(Device.getkADC() * ErA < -2.5) {
                s.ErD   = -3;
            }
            else if(Device.getkADC() * ErA < -1.5) {
                s.ErD   = -2;
            }
            else if(Device.getkADC() * ErA < -0.5) {
                s.ErD   = -1;
            }
            else if(Device.getkADC() * ErA < 0.5) {
                s.ErD   = 0;
            }
            else if(Device.getkADC() * ErA < 1.5) {
                s.ErD   = 1;
            }
            else if(Device.getkADC() * ErA < 2.5) {
                s.ErD   = 2;
            }
            else if(Device.getkADC() * ErA < 3.5) {
                s.ErD   = 3;
            }
            else if(Device.getkADC() * ErA < 6.5) {
                s.ErD   = 5;
            }
            else if(Device.getkADC() * ErA < 9.5) {
                s.ErD   = 8;
            }
            else if(Device.getkADC() * ErA < 12.5) {
                s.ErD   = 11;
            }
            else if(Device.getkADC() * ErA < 15.5) {
                s.ErD   = 14;
            }
            else
            {
                s.ErD = 17;
                if (Device.getADH()) s.ADCHigh = true;
            }
        }
    }
}
