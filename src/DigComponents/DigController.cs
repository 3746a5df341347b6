/*
 * Bridges the digital controller model and the event-driven circuit simulation. The abstract base
 * registers each controller with its circuit and supplies inert defaults for the pin accessors.
 * C003CA keeps one signal struct that its submodules read and write by reference. On each SD clock
 * it runs fault management, set-point ramping and current limiting, then schedules sampling clocks
 * at D0 and half a switching period later. Each D0 clock refreshes the measured output, runs the
 * ADC and filter, takes a sample and schedules PWM switch edges from the computed duty.
 */
using System.Collections.Generic;
using System.IO;

using CircuitSimulator.DigComponents.C003;
using P1_Devices;
using CircuitSimulator.Components;
using System.Globalization;

namespace CircuitSimulator.DigComponents {
    public abstract class DigController : DigComponent {
        protected PolSubCircuit PolCir;

        internal DigController(string RefDes, PolSubCircuit PolCir) : base(RefDes, PolCir.Cir.Sim.Queue) {
            this.PolCir = PolCir;
            // Constructing a controller adds it to the circuit's digital component list.
            PolCir.Cir.DigComponents.Add(this);
        }
        internal virtual SimResult cbSDClock(double time) { return SimResult.CONTINUE; }

        internal virtual bool getRRUN() { return false; }
        internal virtual void setEN(bool state) { }
        internal virtual void setMAR(int state) { }

        internal virtual bool getOK() { return false; }
        internal virtual void setOK(bool state) { }

        internal virtual double getCS() { return 0; }
        internal virtual void setCS(double state) { }
    }

    class C003CA : DigController {
        /// <summary>
        /// The signal struct is held in this object and passed by ref to each submodule, so their
        /// writes land here.
        /// </summary>
        C003Signals s;

        CurrentLimit CurrentLimit;
        CtrlADC CtrlADC;
        FaultMgmt FaultMgmt;
        Filter Filter;
        VoSet VoSet;

        PolDevice Device;

        internal C003Signals Signals {
            get { return s; }
        }

        public C003CA(string RefDes, PolSubCircuit PolCir) : base(RefDes, PolCir) {

            Device = PolCir.Device;

            CurrentLimit = new CurrentLimit(Device);
            CtrlADC = new CtrlADC(Device);
            FaultMgmt = new FaultMgmt(Device);
            Filter = new Filter(Device);
            VoSet = new VoSet(Device);

            // Scale Tratio from fsd to the sim rate
            s.Tratio = Device.Parent.getSDPeriod() / Device.getTS();

            // As Tsim = Tphysical * Tratio
            s.Interleave = Device.getINT() / 360.0 * Device.getTS();
        }
        internal override void Reset() {
            // RUN bits are cleared before FaultMgmt.Reset, which keeps only EN, so the controller
            // restarts stopped and disabled.
            s.RegRUN = 0;
            s.VOP = PolCir.VOP;
            s.IOP = PolCir.IOP;
            CurrentLimit.Reset(ref s);
            VoSet.Reset(ref s);
            CtrlADC.Reset(ref s);
            Filter.Reset(ref s);
            FaultMgmt.Reset(ref s);
        }
        void CtrlCalculateSD(double Time) {
            s.Time = Time;

            // FaultMgmt runs first so VoSet sees this step's VoSetEn and FastOff; the VoRise and
            // VoStable that VoSet produces reach FaultMgmt on the next SD clock.
            FaultMgmt.Calculate(ref s);
            VoSet.Calculate(ref s);
            CurrentLimit.Calculate(ref s);
        }
        void CtrlCalculateD0(double Time) {
            // Measured voltage and current are refreshed before the ADC converts them.
            s.VOP = PolCir.VOP;
            s.IOP = PolCir.IOP;
            s.Time = Time;

            CtrlADC.Calculate(ref s);
            Filter.Calculate(ref s);

        }

        internal override SimResult cbSDClock(double time)
        {
            SimResult simRes = SimResult.CONTINUE;

            CtrlCalculateSD(time);

            // Schedule the control for the SD period at the input switching
            if (s.Interleave == 0.0)
            {
                // Below a Tratio of 1.1 one sample pair per SD period, else two
                if (s.Tratio < 1.1)
                {
                    simRes = cbD0Clock(time);
                    Queue.addEvent(time + 0.5 * Device.getTS(), new EventCallBack(cbD128Clock));
                }
                else
                {
                    simRes = cbD0Clock(time);
                    Queue.addEvent(time + 0.5 * Device.getTS(), new EventCallBack(cbD128Clock));

                    Queue.addEvent(time + 1.0 * Device.getTS(), new EventCallBack(cbD0Clock));
                    Queue.addEvent(time + 1.5 * Device.getTS(), new EventCallBack(cbD128Clock));
                }
            }
            else
            {
                // The interleave delay shifts all clocks of this controller by INT/360 of a
                // switching period.
                double timeDelayed = time + Device.getINT() / 360.0 * Device.getTS();

                // Below a Tratio of 1.1 one sample pair per SD period, else two
                if (s.Tratio < 1.1)
                {
                    Queue.addEvent(timeDelayed, new EventCallBack(cbD0Clock));
                    Queue.addEvent(timeDelayed + 0.5 * Device.getTS(), new EventCallBack(cbD128Clock));
                }
                else
                {
                    Queue.addEvent(timeDelayed, new EventCallBack(cbD0Clock));
                    Queue.addEvent(timeDelayed + 0.5 * Device.getTS(), new EventCallBack(cbD128Clock));

                    Queue.addEvent(timeDelayed + 1.0 * Device.getTS(), new EventCallBack(cbD0Clock));
                    Queue.addEvent(timeDelayed + 1.5 * Device.getTS(), new EventCallBack(cbD128Clock));
                }
            }

            return simRes;
        }

        internal SimResult cbD0Clock(double time)
        {
            CtrlCalculateD0(time);

            PolCir.takeD0Sample();

            // Schedule PWM off
            double tOffset = s.Duty * Device.getTS();

            // Switch only while running and with a pulse longer than the minimum
            if (getRRUN() && tOffset > 0.01)
            {
                // Schedule start of PWM signal in multiphase applications
                int phases = Device.getPhases();
                // Set output 1 on
                PolCir.PWM = PolCir.PWM & 0xFFFC | 0x2;
                // The pulse width is the duty fraction of TS, so duty 0.4 with TS 5 switches phase
                // 0 off 2.0 later; PWM holds two bits per phase, with the on bit above the off
                // bit, so phase 0 uses bits 1 and 0.
                Queue.addEvent(time + tOffset, new EventCallBack(cbSetSwitch0Off));
                // Further phases start at fixed fractions of TS after phase 0 and get the same
                // pulse width; any other phase count drives only phase 0.
                if (phases == 2)
                {
                    Queue.addEvent(time + 0.5 * Device.getTS(), new EventCallBack(cbSetSwitch1On));
                    Queue.addEvent(time + 0.5 * Device.getTS() + tOffset, new EventCallBack(cbSetSwitch1Off));
                }
                if (phases == 3)
                {
                    Queue.addEvent(time + 0.3125 * Device.getTS(), new EventCallBack(cbSetSwitch1On));
                    Queue.addEvent(time + 0.3125 * Device.getTS() + tOffset, new EventCallBack(cbSetSwitch1Off));
                    Queue.addEvent(time + 0.6875 * Device.getTS(), new EventCallBack(cbSetSwitch2On));
                    Queue.addEvent(time + 0.6875 * Device.getTS() + tOffset, new EventCallBack(cbSetSwitch2Off));
                }
                if (phases == 4)
                {
                    Queue.addEvent(time + 0.25 * Device.getTS(), new EventCallBack(cbSetSwitch1On));
                    Queue.addEvent(time + 0.25 * Device.getTS() + tOffset, new EventCallBack(cbSetSwitch1Off));
                    Queue.addEvent(time + 0.50 * Device.getTS(), new EventCallBack(cbSetSwitch2On));
                    Queue.addEvent(time + 0.50 * Device.getTS() + tOffset, new EventCallBack(cbSetSwitch2Off));
                    Queue.addEvent(time + 0.75 * Device.getTS(), new EventCallBack(cbSetSwitch3On));
                    Queue.addEvent(time + 0.75 * Device.getTS() + tOffset, new EventCallBack(cbSetSwitch3Off));
                }
            }
            else if (s.LowFetEn)
            {
                // Sets the off bit of every phase and clears every on bit.
                PolCir.PWM = 0b01010101;
            }
            else
            {
                // Neither running nor low FET enabled, so all switch bits are cleared.
                PolCir.PWM = 0x00;
            }

            return SimResult.STORESAMPLE;
        }

        internal SimResult cbD128Clock(double time)
        {
            // Second sample of the pair, half a switching period after D0.
            PolCir.takeD128Sample();
            return SimResult.CONTINUE;
        }

        /// <summary>
        /// Each switch callback rewrites only its own phase's two bits through a mask; for example
        /// 0xFFF3 clears bits 2 and 3 for phase 1.
        /// </summary>
        internal SimResult cbSetSwitch0Off(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFFFC | 0x1;
            return SimResult.STORESAMPLE;
        }

        internal SimResult cbSetSwitch1On(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFFF3 | 0x8;
            return SimResult.STORESAMPLE;
        }
        internal SimResult cbSetSwitch1Off(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFFF3 | 0x4;
            return SimResult.STORESAMPLE;
        }
        internal SimResult cbSetSwitch2On(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFFCF | 0x20;
            return SimResult.STORESAMPLE;
        }
        internal SimResult cbSetSwitch2Off(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFFCF | 0x10;
            return SimResult.STORESAMPLE;
        }
        internal SimResult cbSetSwitch3On(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFF3F | 0x80;
            return SimResult.STORESAMPLE;
        }
        internal SimResult cbSetSwitch3Off(double time)
        {
            PolCir.PWM = PolCir.PWM & 0xFF3F | 0x40;
            return SimResult.STORESAMPLE;
        }

        /// <summary>
        /// RUN and EN live in RegRUN and use FaultMgmt's bit masks.
        /// </summary>
        internal override bool getRRUN() { return (s.RegRUN & FaultMgmt.RRUN) != 0x0; }
        internal override void setEN(bool state) { if (state) s.RegRUN |= FaultMgmt.REN; else s.RegRUN &= ~FaultMgmt.REN; }
        /// <summary>
        /// Maps the margin input to a set-point source: 0 selects VSD 1, -1 selects VSD 3 and 1
        /// selects VSD 2; any other value leaves it unchanged.
        /// </summary>
        internal override void setMAR(int state) {
            switch (state) {
                default:
                    break;
                case 0:
                    Device.setVSD(1); break;
                case -1:
                    Device.setVSD(3); break;
                case 1:
                    Device.setVSD(2); break;
            }
        }

        internal override bool getOK() { return s.OkTx; }
        internal override void setOK(bool state) { s.OkRx = state; }

        internal override double getCS() { return s.CsTx; }
        internal override void setCS(double state) { s.CsRx = state; }

        public override void logResults(StreamWriter sw) {
            sw.Write(", " + (100.0*s.Duty).ToString(CultureInfo.InvariantCulture));
            sw.Write(", " + (s.ErD).ToString(CultureInfo.InvariantCulture));
            // Packs one status word: EN and RUN in bits 0 and 1, RegST shifted up two bits, OkRx
            // at 0x400 and OkTx at 0x800, matching the label's order from the least significant
            // bit.
            sw.Write(", " + ((s.OkTx? 0x800: 0) + (s.OkRx? 0x400: 0) + 4 * s.RegST + (s.RegRUN & 0x3)).ToString(CultureInfo.InvariantCulture));
            sw.Write(", " + (s.CsTx).ToString(CultureInfo.InvariantCulture));
            sw.Write(", " + (s.CsRx).ToString(CultureInfo.InvariantCulture));
            sw.Write(", " + (s.cntil).ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Labels must stay in the same order and count as the values written by logResults.
        /// </summary>
        public override string logLabel(string RefDes_Prefix) {
            string ret = "";
            ret += ", A:" + RefDes_Prefix + _RefDes + ":Duty";
            ret += ", A:" + RefDes_Prefix + _RefDes + ":LoopErr";
            ret += ", D:" + RefDes_Prefix + _RefDes + ":EN.RUN.PV.OV.UV.OC.OT.TR.PG.TW.OKRX.OKTX";
            ret += ", A:" + RefDes_Prefix + _RefDes + ":CSTX";
            ret += ", A:" + RefDes_Prefix + _RefDes + ":CSRX";
            ret += ", A:" + RefDes_Prefix + _RefDes + ":dVo";
            return ret;
        }
    }
}
