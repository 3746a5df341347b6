/*
 * Runs two fixed-tick state machines of a digital controller that share one C002Signals record
 * passed by reference. VoSet turns an enable request into a delayed, slew-limited output set-point
 * by stepping an integer counter up or down toward a target once per 0.5 time-unit tick, and
 * reports rise, stable and fall flags. FaultMgmt runs every 2 time units, compares the sampled
 * output with fractions of that set-point, keeps one bit per protection in RegST where a cleared
 * bit marks an active fault, and from these derives VoSetEn, FastOff, LowFetEn and OkTx. Each
 * Calculate catches up from its own LocalTime to s.Time, so one call may run several ticks or
 * none.
 */
using System;
using P1_Devices;
// PGOOD, ILIM AND OV, UV Protection / Fault Management
// ISR LOOP
// RTC_TICK
namespace CircuitSimulator.DigComponents.C002 {
    internal class VoSet {
        /// <summary>
        /// Used as a far-future time meaning no turn-on or turn-off is pending.
        /// </summary>
        private const double LargeNumber = 1.0e10;
        /// <summary>
        /// Upper limit of the counter; with VoSet = 0.0125 * iVoSet / kFB and kFB = 1 this caps the
        /// set-point at 5.5.
        /// </summary>
        private const int VoSetMax = 440;
        private const double VoSetCycle = 0.5;

        private PolDevice Device;
        /// <summary>
        /// Set-point counter, one count being 0.0125 / kFB volts of VoSet.
        /// </summary>
        private int iVoSet;
        private double TimeOn;
        private double TimeOff;
        /// <summary>
        /// Time of the next tick; it advances by VoSetCycle per tick.
        /// </summary>
        private double LocalTime;
        /// <summary>
        /// Ticks left to wait before the next counter step; its reload value sets the ramp rate.
        /// </summary>
        private int srcnt;
        /// <summary>
        /// Delayed enable: becomes true once TimeOn has passed and false once TimeOff has passed.
        /// </summary>
        private bool EnDel;
        /// <summary>
        /// Previous VoSetEn, used to detect enable and disable edges.
        /// </summary>
        private bool VoSetEn_old;
        internal VoSet(PolDevice Device) {
            this.Device = Device;
        }
        internal void Reset(ref C002Signals s) {
            iVoSet = 0;
            TimeOn = LargeNumber;
            TimeOff = LargeNumber;
            LocalTime = 0.0;
            srcnt = 0;
            EnDel = false;
            VoSetEn_old = false;
            s.VoSetEn = false;
            s.VoRise = false;
            s.VoStable = false;
            s.VoFall = false;
            s.VoSet = 0.0;
            s.Margining = 0;
        }
        internal void Calculate(ref C002Signals s) {
            //if Enable is asserted, figure out what to do next
            if (s.VoSetEn && !(VoSetEn_old)) {
                // Ton = time(Enable)+dOn
                TimeOn = s.Time + 1000.0 * Device.getDON();
                // On an enable edge, turn-on is scheduled DON (scaled by 1000) later and any
                // pending turn-off is cancelled.
                TimeOff = LargeNumber;
            }
            //if disable is asserted, figure out what to do next
            if (!s.VoSetEn && VoSetEn_old) {
                // Toff = time(disable)+dOff+Vos/SRf
                TimeOff = s.Time + 1000.0 * (Device.getDOF() + Device.getVOS() / Device.getSRF());
                // On a disable edge, turn-off waits DOF plus the time to ramp Vos down at rate
                // SRF, and any pending turn-on is cancelled.
                TimeOn = LargeNumber;
            }
            // For FastOff
            if (s.FastOff) {
                // Putting TimeOff just before now makes the check below drop EnDel on this call.
                TimeOff = s.Time - 0.1;
            }
            if (!EnDel) {
                // Only the deadline that can change the current EnDel state is checked.
                if (s.Time > TimeOn) {
                    EnDel = true;
                    TimeOff = LargeNumber;
                }
            }
            else // EnDel
            {
                if (s.Time > TimeOff) {
                    EnDel = false;
                    TimeOn = LargeNumber;
                }
            }
            // Margining
            double Vos = s.Margining > 0 ? Device.getMRHV() : (s.Margining < 0) ? Device.getMRLV() : Device.getVOS();
            // The target is 80 * kFB * Vos counts, where Vos is the margin-high, margin-low or
            // nominal voltage by the sign of Margining; kFB = 1 and Vos = 1.0 give 80 counts,
            // which is VoSet = 1.0.
            while (LocalTime < s.Time) {
                // Ramp up
                if ((iVoSet < (int)(80 * Device.getkFB() * (Vos))) && EnDel) {
                    // Div 2 to keep ramp rate.
                    // 2(0.0005) = 1.0 * 10^6/SR
                    if (srcnt > 0) {
                        // Still waiting between steps.
                        srcnt--;
                    }
                    else {
                        if (iVoSet < VoSetMax) {
                            iVoSet++;
                            // The reload sets the rise rate: kFB = 1, SRR = 5 gives 12.5 / 5 / 0.5
                            // - 1 = 4 waiting ticks, so one step every 5 ticks.
                            srcnt = (int)(12.5 / Device.getkFB()
                                / Device.getSRR() / VoSetCycle) - 1;
                            s.VoRise = true;
                            s.VoStable = false;
                        }
                        else {
                            // At VoSetMax the counter stops and is reported stable even if the
                            // target is higher.
                            s.VoRise = false;
                            s.VoStable = true;
                        }
                        s.VoSetRun = true;
                        s.VoFall = false;
                    }
                }
                // Ramp down
                else if ((iVoSet > (int)(80 * Device.getkFB() * (Vos))) || !EnDel) {
                    if (srcnt > 0)
                    {
                        srcnt--;
                    }
                    else {
                        // While enabled, a lowered target always ramps down; once disabled,
                        // ramping down happens only with SRC set and no FastOff, otherwise the
                        // counter drops straight to zero.
                        if ((iVoSet > 0) &&
                                (EnDel || (!s.FastOff && Device.getSRC()))) {
                            iVoSet--;
                            // The fall rate uses SRF in the same way the rise rate uses SRR.
                            srcnt = (int)(12.5 / Device.getkFB() / Device.getSRF()
                                / VoSetCycle) - 1;
                            s.VoFall = true;
                            s.VoSetRun = true;
                        }
                        else {
                            iVoSet = 0;
                            srcnt = 0;
                            s.VoFall = false;
                            s.VoSetRun = false;
                        }
                        s.VoRise = false;
                        s.VoStable = false;
                    }
                }
                else // if EnDel and iVoSet=80*kFB*Vos
                {
                    // Counter equals the target while enabled: hold and report stable.
                    srcnt = 0;
                    s.VoRise = false;
                    s.VoStable = true;
                    s.VoFall = false;
                    s.VoSetRun = true;
                }
                // The edge memory changes only on ticks, so an edge seen on a call that runs no
                // tick is seen again on the next call.
                VoSetEn_old = s.VoSetEn;

                LocalTime += VoSetCycle;
            }
            // Counts converted to volts, e.g. 80 counts with kFB = 1 give 1.0.
            s.VoSet = 0.0125 * iVoSet / Device.getkFB();
        }
    }
    internal class FaultMgmt {
        // Bit location for ST_
        internal const uint ST_PT = 0x80u; // Power Train Error
        internal const uint ST_PG = 0x40u; // PGOOD along with timer (power-up)
        internal const uint ST_TR = 0x20u; // Track or RstCnt at shutdown
        internal const uint ST_OT = 0x10u; // OT Fault
        internal const uint ST_OC = 0x08u; // ILIM FAULT, cause shutdown w/ tim
        internal const uint ST_UV = 0x04u; // UVP FAULT, cause shutdown
        internal const uint ST_OV = 0x02u; // OVP FAULT, cause shutdown
        internal const uint ST_PV = 0x01u; // PVCC VCCP UVP FAULT, cause shutdown
        /// <summary>
        /// ST_Warning holds PT and PG, which do not start the clear counter.
        /// </summary>
        private const uint ST_Warning = 0xc0u;
        /// <summary>
        /// ST_Fault holds OT and UV, ST_CritFault TR and OC, ST_Error OV and PV; a group is active
        /// when any of its bits is cleared.
        /// </summary>
        private const uint ST_Fault = 0x14u;
        private const uint ST_CritFault = 0x28u;
        private const uint ST_Error = 0x03u;

        // Bit location for RUN_
        internal const uint RPGH = 0x10u;
        /// <summary>
        /// RPGL and RPGH are written here from the power-good checks; RRUN and REN are only read
        /// here.
        /// </summary>
        internal const uint RPGL = 0x08u;
        internal const uint RRUN = 0x02u;
        internal const uint REN = 0x01u;
        /// <summary>
        /// Tick period of the fault loop.
        /// </summary>
        private const double FaultMgmtCycle = 2;

        private PolDevice Device;
        private bool setTR;
        private bool clearTR;
        private bool setOC;
        private bool clearOC;
        private bool setUV;
        private bool clearUV;
        private bool setOV;
        private bool clearOV;
        private bool Fault, CritFault, Error;
        /// <summary>
        /// Ticks counted toward the fault-clear timeout of 10000.
        /// </summary>
        private uint Counter;
        private bool CounterEn;
        private bool CounterElapsed;
        private double LocalTime;
        private Deglitcher trk_Deglitcher, pgl_Deglitcher, pgh_Deglitcher, uvp_Deglitcher, ovp_Deglitcher, ok__Deglitcher;
        internal FaultMgmt(PolDevice Device) {
            this.Device = Device;
            trk_Deglitcher = new Deglitcher();
            pgl_Deglitcher = new Deglitcher();
            pgh_Deglitcher = new Deglitcher();
            uvp_Deglitcher = new Deglitcher();
            ovp_Deglitcher = new Deglitcher();
            ok__Deglitcher = new Deglitcher();
        }
        internal void Reset(ref C002Signals s) {
            LocalTime = 0.0;
            setTR = clearTR = false;
            setOC = clearOC = false;
            setUV = clearUV = false;
            setOV = clearOV = false;
            Fault = CritFault = Error = false;
            // Counter for fault clear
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
            // All fault bits start set (no fault), with PG cleared until power good is reached.
            s.RegST = 0xffu & ~ST_PG;
            // Only REN survives the reset.
            s.RegRUN &= (REN);
            s.OkTx = ok__Deglitcher.Deglitch;
        }
        internal void Calculate(ref C002Signals s) {
            while (LocalTime < s.Time) {
                trk_Deglitcher.Deglitch = s.TrkHigh || s.TrkLow;
                // pgl is true above the lower power-good threshold and pgh below the upper one, so
                // both true means inside the window.
                pgl_Deglitcher.Deglitch = (s.VOP > s.VoSet * Device.getPGL());
                pgh_Deglitcher.Deglitch = (s.VOP < s.VoSet * Device.getPGH());
                uvp_Deglitcher.Deglitch = (s.VOP < s.VoSet * Device.getUVT());
                // The overvoltage threshold never falls below 1.0: VoSet 0.8 with OVT 1.15 gives
                // 0.92, raised to 1.0.
                ovp_Deglitcher.Deglitch = (s.VOP > Math.Max(s.VoSet * Device.getOVT(), 1.0));
                ok__Deglitcher.Deglitch = s.OkRx;

                // PGOOD
                if (pgl_Deglitcher.Deglitch && s.VoStable) {
                    // Power-good bits are held low until the ramp reports VoStable.
                    s.RegRUN |= RPGL;
                }
                else {
                    s.RegRUN &= ~RPGL;
                }
                if (pgh_Deglitcher.Deglitch && s.VoStable) {
                    s.RegRUN |= RPGH;
                }
                else {
                    s.RegRUN &= ~RPGH;
                }
                // Counter runs while not running and a fault is pending
                CounterEn = (((s.RegRUN & RRUN) == 0) && ((s.RegST & ~ST_Warning) != (ST_TR | ST_OT | ST_OC | ST_UV | ST_OV | ST_PV)));

                // Fault Management
                // Track error
                if (CounterEn) {
                    // The counter runs while RRUN is clear and a non-warning ST bit is cleared;
                    // after 10000 ticks CounterElapsed stays true until the counter is disabled.
                    if (Counter == 10000) {
                        CounterElapsed = true;
                    }
                    else {
                        CounterElapsed = false;
                        Counter++;
                    }
                }
                else {
                    Counter = 0;
                    CounterElapsed = false;
                }
                // PG (Power Good) LIMIT
                s.LimitPGL = s.VoStable ? s.VoSet * Device.getPGL() : -1;
                // Power-good limits are -1 while the set-point is not stable.
                s.LimitPGH = s.VoStable ? s.VoSet * Device.getPGH() : -1;
                if (((s.RegRUN & RPGL) != 0) && ((s.RegRUN & RPGH) != 0)) {
                    s.RegST |= ST_PG;
                }
                else {
                    s.RegST &= ~ST_PG;
                }
                // Track error (TRE)
                s.LimitTRL = s.VoRise && Device.getTRE() ? (s.VoSet - 0.25) : -1;
                s.LimitTRH = s.VoRise && Device.getTRE() ? (s.VoSet + 0.25) : -1;
                // Track error needs a tracking input, a rising ramp and TRE; its limits sit 0.25
                // either side of VoSet.
                setTR = trk_Deglitcher.Deglitch && s.VoRise && Device.getTRE();
                // With TRC set, clearing also needs both RRUN and REN clear; otherwise the elapsed
                // counter alone clears it, and a set request takes priority over a clear.
                clearTR = Device.getTRC() ? CounterElapsed && ((s.RegRUN & RRUN) == 0) && ((s.RegRUN & REN) == 0) : CounterElapsed;
                if (setTR) {
                    s.RegST &= ~ST_TR;
                }
                else if (clearTR) {
                    s.RegST = s.RegST | ST_TR;
                }
                // Overcurrent Limit (OCP)
                setOC = (s.CurrentLimit && uvp_Deglitcher.Deglitch || s.IoSat) && ((s.RegRUN & RRUN) != 0);
                clearOC = Device.getOCC() ? CounterElapsed && ((s.RegRUN & RRUN) == 0) && ((s.RegRUN & REN) == 0) : CounterElapsed;
                // OC is set only while running, and either by a current limit during undervoltage
                // or by IoSat, since && binds tighter than ||.
                if (setOC) {
                    s.RegST &= ~ST_OC;
                }
                else if (clearOC) {
                    s.RegST |= ST_OC;
                }
                // UVP
                s.LimitUVP = (setOC || !s.VoStable) ? -1 : s.VoSet * Device.getUVT();
                // UV is not raised while OC is being set or before the set-point is stable.
                setUV = uvp_Deglitcher.Deglitch && !setOC && s.VoStable;
                clearUV = Device.getUVC() ? CounterElapsed && ((s.RegRUN & RRUN) == 0) && ((s.RegRUN & REN) == 0) : CounterElapsed;
                if (setUV) {
                    s.RegST &= ~ST_UV;
                }
                else if (clearUV) {
                    s.RegST |= ST_UV;
                }
                // OVP
                s.LimitOVP = ((s.RegRUN & RRUN) != 0) ? Math.Max(s.VoSet * Device.getOVT(), 1.0) : -1;
                // OV is only raised while running.
                setOV = ovp_Deglitcher.Deglitch && ((s.RegRUN & RRUN) != 0);
                clearOV = Device.getOVC() ? CounterElapsed && ((s.RegRUN & RRUN) == 0) && ((s.RegRUN & REN) == 0) : CounterElapsed;
                if (setOV) {
                    s.RegST &= ~ST_OV;
                }
                else if (clearOV) {
                    s.RegST |= ST_OV;
                }
                // Fault & Control Management ------------------------------
                // ST= (76543210)
                // makes VoSetEn and FastOff to de-assert
                Fault = (s.RegST & ST_Fault) != ST_Fault;
                // E.g. RegST = 0xEF has OT cleared: 0xEF & 0x14 = 0x04, not 0x14, so Fault is
                // true.
                CritFault = (s.RegST & ST_CritFault) != ST_CritFault;
                Error = (s.RegST & ST_Error) != ST_Error;

                // Operation
                s.FastOff = (CritFault || Error);

                // Any fault group, a missing ok input or a clear REN drops VoSetEn; Fault alone
                // does not set FastOff, so VoSet then ramps down under SRC instead of being cut.
                s.VoSetEn =
                    (!Fault && !CritFault && !Error && ok__Deglitcher.Deglitch
                    && ((s.RegRUN & REN) != 0));

                // Fatal Fault, Warnings to the MARGIN HIGH/LOW pins
                s.OkTx = ((!Device.getPVP() || ((s.RegST & ST_PV) != 0)) &&
                (!Device.getOVP() || ((s.RegST & ST_OV) != 0)) &&
                (!Device.getUVP() || ((s.RegST & ST_UV) != 0)) &&
                (!Device.getOTP() || ((s.RegST & ST_OT) != 0)) &&
                (!Device.getOCP() || ((s.RegST & ST_OC) != 0)) &&
                (!Device.getTRP() || ((s.RegST & ST_TR) != 0)));

                // LowFetEn stays on while running or on an Error; OkTx, just above, is true only
                // if each protection the device enables has its bit set.
                s.LowFetEn = (Error || ((s.RegRUN & RRUN) != 0));

                // One fault tick done; the loop repeats until LocalTime passes s.Time.
                LocalTime += FaultMgmtCycle;
            }
        }
    }
}
