/*
 * Runs the fault state machine on a fixed 2.0 time-unit cycle, stepping forward until its local
 * clock reaches the signal time. Each step deglitches comparisons of the measured output VoD
 * against thresholds derived from VoSet and updates the power-good run bits. It then sets or
 * clears the active-low status bits in RegST and derives the enable, fast-off, low-FET and OK
 * outputs. A shared counter runs only while the converter is stopped with a fault pending, and it
 * times the automatic clearing of latched conditions. Limits for the analog side are written back
 * scaled by 0.01, or as -1.0 when inactive.
 */
using System;
using P1_Devices;

namespace CircuitSimulator.DigComponents.C003 {
    class FaultMgmt
    {
        // Status bits
        internal const uint ST_PT = 0b10000000;
        internal const uint ST_PG = 0b01000000;
        internal const uint ST_TR = 0b00100000;
        internal const uint ST_OT = 0b00010000;
        internal const uint ST_OC = 0b00001000;
        internal const uint ST_UV = 0b00000100;
        internal const uint ST_OV = 0b00000010;
        internal const uint ST_PV = 0b00000001;
        /// <summary>
        /// Grouped masks; a group reports a problem when any of its bits is cleared.
        /// </summary>
        const uint ST_Warning  = ST_PG | ST_PT;
        const uint ST_Fault    = ST_OT | ST_UV;
        const uint ST_CritFault= ST_TR | ST_OC;
        const uint ST_Error    = ST_OV | ST_PV;
        // Run bits
        internal const uint RCL=0b10000000;
        internal const uint RCS=0b01000000;
        internal const uint RPGH=0b00010000;
        internal const uint RPGL=0b00001000;
        internal const uint RRUN=0b00000010;
        internal const uint REN =0b00000001;

        /// <summary>
        /// One fault-management step covers 2.0 units of s.Time, so one Calculate call may run
        /// several steps to catch up.
        /// </summary>
        const double FaultMgmtCycle = 2.0;

        PolDevice Device;

        // Set and clear conditions of the TR, OC, UV and OV bits
        bool setTR, clearTR, setOC, clearOC, setUV, clearUV, setOV, clearOV;

        // Overall status
        bool Fault, CritFault, Error;

        // Counting facility used for TR, OC, UV and OV circuit breakers
        uint Counter;
        /// <summary>
        /// Counter saturates at 10000 steps, and CounterElapsed then stays true until counting is
        /// disabled.
        /// </summary>
        bool CounterEn, CounterElapsed;

        // Local time for difference equations
        double LocalTime;

        // Variables for simulation deglitching
        Deglitcher trk_Deglitcher = new Deglitcher();
        Deglitcher pgl_Deglitcher = new Deglitcher();
        Deglitcher pgh_Deglitcher = new Deglitcher();
        Deglitcher uvp_Deglitcher = new Deglitcher();
        Deglitcher ovp_Deglitcher = new Deglitcher();
        Deglitcher ok__Deglitcher = new Deglitcher();

        internal FaultMgmt(PolDevice Device)
        {
            this.Device = Device;
        }

        internal void Reset(ref C003Signals s)
        {
            LocalTime = 0.0;
            setTR = clearTR = false;
            setOC = clearOC = false;
            setUV = clearUV = false;
            setOV = clearOV = false;
            Fault = CritFault = Error = false;
            Counter = 0;
            CounterEn = CounterElapsed = false;
            trk_Deglitcher.Reset();
            pgl_Deglitcher.Reset();
            pgh_Deglitcher.Reset();
            uvp_Deglitcher.Reset();
            ovp_Deglitcher.Reset();
            ok__Deglitcher.Reset();

            s.VoSetEn = false;
            s.FastOff = false;
            s.LowFetEn = false;
            // Every status bit except PG starts set, meaning no condition is present.
            s.RegST = ST_PT | ST_TR | ST_OT | ST_OC | ST_UV | ST_OV | ST_PV;
            // Keeps only the enable bit, so RUN and power-good bits restart cleared.
            s.RegRUN &= REN;
            s.OkTx = ok__Deglitcher.Deglitch;
        }

        internal void Calculate(ref C003Signals s)
        {
            // Thresholds are in units of VoSet>>3 and are compared with VoD>>1; for example VoSet
            // 800 gives 100, a tracking band of 75 to 125, and an overvoltage threshold of at
            // least 125 and at least 50.
            int VoSetVIn = s.VoSet>>3;
            int trkh = VoSetVIn+25;
            int trkl = Math.Max(VoSetVIn-25,0);
            int pgh = (int)(VoSetVIn * Device.getPGH() + 0.5);
            int pgl = (int)(VoSetVIn * Device.getPGL() + 0.5);
            int uvp = (int)(VoSetVIn * Device.getUVT() + 0.5);
            // Minimum of 50
            int ovp = Math.Max(Math.Max((int)(VoSetVIn * Device.getOVT() + 0.5),trkh),50);

            // Difference equations with FaultMgmtCycle
            while (LocalTime < s.Time) {
                // Sim only - deglitch the signals from ADC
                trk_Deglitcher.Deglitch = (s.VoD>>1) > trkh || trkl > 0 && (s.VoD>>1) < trkl;
                pgl_Deglitcher.Deglitch = (s.VoD>>1) > pgl;
                pgh_Deglitcher.Deglitch = (s.VoD>>1) < pgh;
                uvp_Deglitcher.Deglitch = (s.VoD>>1) < uvp;
                ovp_Deglitcher.Deglitch = (s.VoD>>1) > ovp;
                ok__Deglitcher.Deglitch = s.OkRx;

                // Power good
                if(pgl_Deglitcher.Deglitch && s.VoStable) {s.RegRUN |= RPGL;} else {s.RegRUN &= ~RPGL;}
                if(pgh_Deglitcher.Deglitch && s.VoStable) {s.RegRUN |= RPGH;} else {s.RegRUN &= ~RPGH;}

                // Select counting if disabled via run
                CounterEn = (s.RegRUN & RRUN) == 0 && (s.RegST & ~ST_Warning) != (ST_TR|ST_OT|ST_OC|ST_UV|ST_OV|ST_PV);

                // Update count and count elapsed bits
                if(CounterEn)
                {
                    if(Counter == 10000) {CounterElapsed = true;} else {CounterElapsed = false; Counter++;} 
                }
                else
                {
                    Counter = 0;
                    CounterElapsed = false;
                }

                // Update limits for the next calculation
                s.LimitPGL = s.VoStable ? (0.01 * pgl) : -1.0;
                s.LimitPGH = s.VoStable ? (0.01 * pgh) : -1.0;

                // Power good?
                if((s.RegRUN & RPGL) != 0 && (s.RegRUN & RPGH) != 0)
                    s.RegST |=  ST_PG;
                else
                    s.RegST &= ~ST_PG;

                // Compute limits
                s.LimitTRL = s.VoRise && Device.getTRE() ? 0.01 * trkl : -1.0;
                s.LimitTRH = s.VoRise && Device.getTRE() ? 0.01 * trkh : -1.0;
                // Transient response
                setTR   = trk_Deglitcher.Deglitch && s.VoRise && Device.getTRE();
                // With the TRC option the clear also waits for both RUN and EN to be off; a set
                // takes priority over a clear within the same step.
                clearTR = Device.getTRC() ? CounterElapsed && (s.RegRUN & RRUN) == 0 && (s.RegRUN & REN) == 0: CounterElapsed;
                if(setTR) {
                    s.RegST &= ~ST_TR;
                } else if(clearTR) {
                    s.RegST |=  ST_TR;
                }

                // Overcurrent
                setOC   = (s.RegRUN & RRUN) != 0 && ((s.RegRUN & RCL) != 0 && uvp_Deglitcher.Deglitch || s.IoSat);
                clearOC = Device.getOCC() ? CounterElapsed && (s.RegRUN & RRUN) == 0 && (s.RegRUN & REN) == 0: CounterElapsed;
                if(setOC) {
                    s.RegST &= ~ST_OC;
                } else if(clearOC) {
                    s.RegST |=  ST_OC;
                }

                // Undervoltage - set Do not set while OC set to avoid problems with OC and UV being asserted simultaneously
                s.LimitUVP = !setOC && s.VoStable ? 0.01 * uvp : -1.0;
                setUV   = uvp_Deglitcher.Deglitch && !setOC && s.VoStable;
                clearUV = Device.getUVC() ? CounterElapsed && (s.RegRUN & RRUN) == 0 && (s.RegRUN & REN) == 0: CounterElapsed;
                if(setUV) {
                    s.RegST &= ~ST_UV;
                } else if(clearUV) {
                    s.RegST |=  ST_UV;
                }

                // Overvoltage
                s.LimitOVP = (s.RegRUN & RRUN) != 0 ? 0.01 * ovp : -1.0;
                setOV   = ovp_Deglitcher.Deglitch && (s.RegRUN & RRUN) != 0;
                clearOV = Device.getOVC() ? CounterElapsed && (s.RegRUN & RRUN) == 0 && (s.RegRUN & REN) == 0: CounterElapsed;
                if(setOV) {
                    s.RegST &= ~ST_OV;
                } else if(clearOV) {
                    s.RegST |=  ST_OV;
                }

                // Overall status
                Fault      = !((s.RegST & ST_Fault    ) == ST_Fault);
                CritFault  = !((s.RegST & ST_CritFault) == ST_CritFault);
                Error      = !((s.RegST & ST_Error    ) == ST_Error);

                // Calculate outputs
                s.FastOff  = CritFault|| Error;
                // Enabling the set point needs no problem in any group, a deglitched OK input and
                // the EN bit.
                s.VoSetEn  = !Fault && !CritFault && !Error && ok__Deglitcher.Deglitch && (s.RegRUN & REN) != 0;
                // OkTx is true only when every protection enabled in the device still has its
                // status bit set; disabled protections are ignored.
                s.OkTx     = (!Device.getPVP() || (s.RegST & ST_PV) != 0) && (!Device.getOVP() || (s.RegST & ST_OV) != 0) && (!Device.getUVP() || (s.RegST & ST_UV) != 0) && (!Device.getOTP() || (s.RegST & ST_OT) != 0) && (!Device.getOCP() || (s.RegST & ST_OC) != 0) && (!Device.getTRP() || (s.RegST & ST_TR) != 0);
                // Low FET stays enabled while running or while an error is latched.
                s.LowFetEn = Error || (s.RegRUN & RRUN) != 0;

                LocalTime += FaultMgmtCycle;
            }
        }
    }
}
