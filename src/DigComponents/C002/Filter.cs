/*
 * Runs an integer IIR compensator that turns the digital error ErD into a duty word, dithering the
 * fractional counts. Filter values are scaled by 8 and then by 16 per PWM count, and PWM is a
 * count out of 256 published as s.Duty. Reset seeds the error and output histories from the
 * current signals, so a restart continues from the present duty. Calculate first updates the run
 * bit in RegRUN, then either filters or clears its state.
 */
using System;
using P1_Devices;

namespace CircuitSimulator.DigComponents.C002
{
    class Filter
    {
        private PolDevice Device;

        private int E0;
        private int E1;
        private int E2;
        private int E3;
        private int U0;
        private int U1;
        private int U2;
        private int U3;
        private int Phase;
        private int PWM;
        
        internal Filter(PolDevice Device)
        {
            this.Device = Device;
        }

        internal void Reset(ref C002Signals s)
        {
            E0 = s.ErD;
            E1 = E0;
            E2 = E1;
            E3 = E2;
            if ((s.RegRUN & FaultMgmt.RRUN) != 0)
            {
                // The present duty is clamped to [0, DCL*Phases], converted to filter units by
                // multiplying by 8*kPWM, and rounded.
                U0 = (int)(8 * Device.getkPWM() * Math.Min(Math.Max(s.Duty,0),Device.getDCL() * Device.getPhases()) + 0.5);
            }
            else
            {
                U0 = 0;
            }
            U1 = U0;
            U2 = U1;
            U3 = U2;
            Phase = 0;
            // Integer division: PWM is U0 divided by 128, with the fraction dropped.
            PWM = U0 / 8 / 16;

            s.Duty = PWM / 256.0;
        }

        internal void Calculate(ref C002Signals s)
        {
            // Start and stop condition
            if (s.VoSetRun)
            {
                // Bit 1 of RegRUN is set only by a positive ErD and then held while VoSetRun.
                if ((s.ErD > 0) || ((s.RegRUN & FaultMgmt.RRUN) != 0))
                {
                    s.RegRUN |= FaultMgmt.RRUN;
                }
                else
                {
                    s.RegRUN &= ~FaultMgmt.RRUN;
                }
            }
            else
            {
                s.RegRUN &= ~FaultMgmt.RRUN;
            }

            if ((s.RegRUN & FaultMgmt.RRUN) != 0)
            {
                // Calculate Filter
                E3 = E2;
                E2 = E1;
                E1 = E0;
                E0 = s.ErD;

                U3 = U2;
                U2 = U1;
                U1 = U0;

                // The feedback terms are summed, divided by 8 and rounded before the error terms
                // are added, so the feedback coefficients carry three extra fraction bits.
                U0 = Device.getCoeffB1() * U1 + Device.getCoeffB2() * U2 + Device.getCoeffB3() * U3;
                U0 = (int)(U0 / 8.0 + 0.5);

                U0 = U0 + Device.getCoeffC0() * E0 + Device.getCoeffC1() * E1 + Device.getCoeffC2() * E2 + Device.getCoeffC3() * E3;

                if (U0 < 0)
                {
                    U0 = 0;
                }

                // The upper clamp is the same limit Reset uses when it converts the duty.
                if (U0 > (int)(8 * Device.getkPWM() * Device.getDCL() * Device.getPhases() + 0.5))
                {
                    U0 = (int)(8 * Device.getkPWM() * Device.getDCL() * Device.getPhases() + 0.5);
                }

                // Calculate phase
                Phase += (U0 / 8) & 0xF;

                // Phase accumulates the low four bits of U0/8, and each time it passes 16 one
                // count is added to PWM. For U0/8=200 the base PWM is 12 and 8 is added each
                // cycle, so PWM alternates 12 and 13, averaging 12.5, which equals 200/16.
                if (Phase >= 16)
                {
                    PWM = U0 / 8 / 16 + 1;
                    Phase -= 16;
                }
                else
                {
                    PWM = U0 / 8 / 16;
                }

                // Voltage Tracking
                if (s.ADCHigh)
                {
                    PWM = (int)(256 * Device.getDCL() * Device.getPhases() + 0.5);
                }
                // ADCLow is checked last, so it wins when both flags are set.
                if (s.ADCLow)
                {
                    PWM = 0;
                }
            }
            else
            {
                // E0 still tracks ErD, so the error history is current when regulation resumes.
                E3 = 0;
                E2 = 0;
                E1 = 0;
                E0 = s.ErD;

                U3 = 0;
                U2 = 0;
                U1 = 0;
                U0 = 0;

                Phase = 0;
                PWM = 0;
            }
            s.Duty = PWM / 256.0;
        }
    }
}
