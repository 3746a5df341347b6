/*
 * Digital PWM controller for a multi-phase subcircuit. Five sub-blocks share one signal struct
 * passed by reference, so each block sees the outputs of the blocks that ran before it. An SD
 * clock callback runs fault, set-point and current-limit logic and schedules D0 sample events
 * according to the period ratio and the interleave offset. Each D0 event samples the circuit,
 * updates the filter's duty cycle, sets the bridge pattern for the current phase, and schedules
 * the switch-off after the on-time.
 */
using System;
using CircuitSimulator;

namespace CircuitSimulator.DigComponents
{

    internal class C002DA : DigController
    {
        /// <summary>
        /// This is the shared signal state: every sub-block reads and writes it through ref
        /// parameters.
        /// </summary>
        private C002Signals s;

        private CircuitSimulator.DigComponents.C002.CurrentLimit CurrentLimit;
        private CircuitSimulator.DigComponents.C002.ErrorADC     ErrorADC;
        private CircuitSimulator.DigComponents.C002.FaultMgmt    FaultMgmt;
        private CircuitSimulator.DigComponents.C002.Filter       Filter;
        private CircuitSimulator.DigComponents.C002.VoSet        VoSet;

        private P1_Devices.PolDevice Device;

        internal C002Signals Signals {
            get {return s;}
        }
        public C002DA(String RefDes, CircuitSimulator.Components.PolSubCircuit PolCir)
            : base(RefDes, PolCir)
        {
            Device = PolCir.Device;
            CurrentLimit = new CircuitSimulator.DigComponents.C002.CurrentLimit(Device);
            ErrorADC     = new CircuitSimulator.DigComponents.C002.ErrorADC    (Device);
            FaultMgmt    = new CircuitSimulator.DigComponents.C002.FaultMgmt   (Device);
            Filter       = new CircuitSimulator.DigComponents.C002.Filter      (Device);
            VoSet        = new CircuitSimulator.DigComponents.C002.VoSet       (Device);

            // Tratio is the SD period divided by the switching period TS, and it selects a
            // scheduling branch in cbSDClock.
            s.Tratio     = Device.Parent.getSDPeriod()/Device.getTS();
            // Interleave converts a phase angle in degrees to a time offset; for example, 180 with
            // TS = 4 gives 2.
            s.Interleave = Device.getINT()/360.0*Device.getTS();
       }

        /*******************************************************************************/
        /* Subroutines called by the simulator                                         */
        /*******************************************************************************/

        internal override void Reset()
        {
            // RegRUN is cleared and the VOP/IOP samples are loaded before the sub-blocks reset,
            // since they reset from this shared state.
            s.RegRUN = 0;
            s.VOP    = PolCir.VOP;
            s.IOP    = PolCir.IOP;
            
            CurrentLimit.Reset(ref s);
            VoSet.Reset(ref s);
            ErrorADC.Reset(ref s);
            Filter  .Reset(ref s);
            FaultMgmt.Reset(ref s);
        }

        /// <summary>
        /// Runs once per SD tick in this order: fault management, then the voltage set point, then
        /// the current limit.
        /// </summary>
        private void CtrlCalculateSD(double Time)
        {
            s.Time = Time;
            FaultMgmt   .Calculate(ref s);
            VoSet       .Calculate(ref s);
            CurrentLimit.Calculate(ref s);
        }
        
        /// <summary>
        /// Fresh voltage and current samples are loaded before the ADC and filter run, so the
        /// filter uses this tick's error.
        /// </summary>
        private void CtrlCalculateD0(double Time)
        {
            s.VOP  = PolCir.VOP;
            s.IOP  = PolCir.IOP;
            s.Time = Time;
            ErrorADC.Calculate(ref s);
            Filter  .Calculate(ref s);
        }


        /*******************************************************************************/
        /* Event Handling Subroutines                                                  */
        /* These subroutines are called when scheduled events occur                    */
        /*******************************************************************************/
        
        internal override SimResult cbSDClock(double time)
        {
            // The result stays CONTINUE unless a D0 sample runs immediately, as it does only in
            // the even-interleave branches.
            SimResult Result = SimResult.CONTINUE;
            CtrlCalculateSD(time);
            // The toggle flips on every SD tick, so the medium-frequency branches act on every
            // other tick.
            s.SD_Toggle = !s.SD_Toggle;
            
            if(s.Interleave == 0.0)
            {
                // When Tratio is below 1.1 there is one D0 sample per SD tick. Between 1.1 and
                // 1.6, every other tick gets three samples at 0, TS and 2TS. Above 1.6 there are
                // two samples, at 0 and TS.
                if(s.Tratio < 1.1)
                {
                    /*Even Interleave, Low Frequency*/
                    Result = cbD0Clock(time);
                }
                else if(s.Tratio < 1.6)
                {
                    /*Even Interleave, Medium Frequency*/
                    if(s.SD_Toggle)
                    {
                        // Runs the first sample now and queues the next two one and two switching
                        // periods later.
                        Result = cbD0Clock(time);
                        Queue.addEvent(time + Device.getTS(),   new EventCallBack(cbD0Clock));
                        Queue.addEvent(time + 2*Device.getTS(), new EventCallBack(cbD0Clock));
                    }
                }
                else
                {
                    /*Even Interleave, High Frequency*/
                    Result = cbD0Clock(time);
                    Queue.addEvent(time + Device.getTS(),   new EventCallBack(cbD0Clock));
                }
                
            }
            else
            {
                // With a nonzero interleave the same patterns are used, but every sample is
                // shifted by Interleave and none runs immediately.
                if(s.Tratio < 1.1)
                {
                    /*Odd Interleave, Low Frequency*/
                    Queue.addEvent(time + s.Interleave, new EventCallBack(cbD0Clock));
                }
                else if(s.Tratio < 1.6)
                {
                    /*Odd Interleave, Medium Frequency*/
                    if(s.SD_Toggle)
                    {
                        Queue.addEvent(time + s.Interleave,                 new EventCallBack(cbD0Clock));
                        Queue.addEvent(time + s.Interleave + Device.getTS(),new EventCallBack(cbD0Clock));
                        Queue.addEvent(time + s.Interleave + 2*Device.getTS(), new EventCallBack(cbD0Clock));
                    }
                }
                else
                {
                    /*Odd Interleave, High Frequency*/
                    Queue.addEvent(time + s.Interleave, new EventCallBack(cbD0Clock));
                    Queue.addEvent(time + s.Interleave + Device.getTS(), new EventCallBack(cbD0Clock));
                }
            }
            
            
            return Result;
        }
        
        internal SimResult cbD0Clock(double time)
        {
            CtrlCalculateD0(time);
            PolCir.takeD0Sample();
            // phase cycles through 0 to Phases-1; with two phases, case 2 is never reached.
            s.phase = (s.phase + 1) % Device.getPhases();

            // The on-time is the filter's duty fraction of the switching period.
            double TON = s.Duty*Device.getTS();

            // A pulse is issued only while the RRUN bit is set and the on-time exceeds 10e-3.
            if(getRRUN() && TON > 10e-3)
            {
                switch(s.phase)
                {
                    // The pattern rotates across the phases. In phase 0 (0x16), HB0 is in state 2
                    // and the others in state 1, and 0x19 and 0x25 move state 2 to HB1 and HB2. A
                    // dual-phase subcircuit drops bits 4-5, so 0x25 leaves both of its bridges in
                    // state 1.
                    case 0:
                        PolCir.PWM = 0x16;
                        break;
                    case 1:
                        PolCir.PWM = 0x19;
                        break;
                    case 2:
                        PolCir.PWM = 0x25;
                        break;
                }
                // Ends the pulse TON later by setting the all-state-1 pattern.
                Queue.addEvent(time + TON, new EventCallBack(cbSetSwitchOff));
            }
            else
            {
                // With no pulse, LowFetEn selects the all-state-1 pattern (0x15); otherwise every
                // bridge goes to state 0.
                if(s.LowFetEn)
                {
                    PolCir.PWM = 0x15;
                }
                else
                {               
                    PolCir.PWM = 0x00;
                }
            }
            
            return SimResult.STORESAMPLE;
        }
        
        internal SimResult cbSetSwitchOff(double time)
        {
            // 0x15 puts every half-bridge in state 1.
            PolCir.PWM = 0x15;
            return SimResult.STORESAMPLE;
        }

        /*******************************************************************************/
        /* Register access routines                                                    */
        /*******************************************************************************/
        internal override bool getRRUN()
        {
            // Reports whether the RRUN bit is set in RegRUN.
            return ((s.RegRUN & C002.FaultMgmt.RRUN) != 0);
        }
        internal override void setEN(bool state)
        {
            if(state)
            {
                // Only the REN bit is set or cleared; other RegRUN bits are kept.
                s.RegRUN |= C002.FaultMgmt.REN;
            }
            else
            {
                s.RegRUN &= ~C002.FaultMgmt.REN;
            }
        }
        internal override void setMAR(int state)
        {
            // Clamps the margining value to -1, 0 or 1, so 5 becomes 1 and -3 becomes -1.
            s.Margining = Math.Min(Math.Max(state, -1), 1);
        }

        internal override bool getOK()
        {
            return s.OkTx;
        }
        internal override void setOK(bool state)
        {
            s.OkRx = state;
        }
        internal override double getCS()
        {
            return s.CsTx;
        }
        internal override void setCS(double state)
        {
            s.CsRx = state;
        }
        
        /*************************************
         * Log Routines
         *************************************/

        public override void logResults(System.IO.StreamWriter sw)
        {
            sw.Write(", ");
            // Duty is logged as a percentage, so 0.25 is written as 25.
            sw.Write((100.0*s.Duty).ToString(System.Globalization.CultureInfo.InvariantCulture));
            sw.Write(", ");
            sw.Write(s.ErD.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sw.Write(", ");
            // Packs the status word: OkTx at 0x800, OkRx at 0x400, RegST shifted up by two bits,
            // and the low two RegRUN bits. For example, OkTx set, RegST = 1 and RegRUN = 3 give
            // 2048 + 4 + 3 = 2055.
            sw.Write((((s.OkTx) ? 0x800 : 0x00) + ((s.OkRx) ? 0x400 : 0x00) + 0x004u * s.RegST + (s.RegRUN & 3)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            sw.Write(", "); 
            sw.Write(s.CsTx.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sw.Write(", ");             
            sw.Write(s.CsRx.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sw.Write(", ");             
            sw.Write(s.dVoSet.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public override string logLabel(String RefDes_Prefix)
        {
            String Labels = "";

            // The label order must match the column order written by logResults.
            Labels += ", A:" + RefDes_Prefix + _RefDes + ":Duty";
            Labels += ", A:" + RefDes_Prefix + _RefDes + ":LoopErr";
            Labels += ", D:" + RefDes_Prefix + _RefDes + ":EN.RUN.PV.OV.UV.OC.OT.TR.PG.TW.OXRX.OKTX";
            Labels += ", A:" + RefDes_Prefix + _RefDes + ":CSTX";
            Labels += ", A:" + RefDes_Prefix + _RefDes + ":CSRX";
            Labels += ", A:" + RefDes_Prefix + _RefDes + ":dVo";
            return Labels;
        }
    }
} // namespace CircuitSimulator.DigComponents
