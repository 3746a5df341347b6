/*
 * Turns the sensed output current into an output-voltage correction, dVoSet. Calculate advances
 * its own clock in fixed steps of CurrentLimitCycle until it reaches s.Time, so one call can run
 * several steps or none. Each step scales and clamps the current and forms two dead-zoned errors.
 * It then picks an error current from the sign of vc1 and the limit flag, updates a two-capacitor
 * filter state, and maps vc1 to dVoSet. The scaled current is published as CsTx, and CsRx is read
 * back as the other side's value.
 */
using System;
using System.Windows.Forms;
using P1_Devices;

namespace CircuitSimulator.DigComponents.C002
{
    class CurrentLimit
    {
        #region Constants
        private const double CurrentLimitCycle = 2;
        private const double IOFFSET = 0.075;
        private const double GPDl = 1.25e-5;
        private const double GPDs = 1.25e-5;

        private const double KMODl = 1.018;
        private const double KMODs = 0.4072;

        // Analog LPF for DPWM DAC
        private const double CAP1 = 470e-6;
        private const double RES2 = 47e3;
        private const double CAP2 = 2200e-6;
        #endregion

        private PolDevice Device;

        #region Local Variables
        private double LocalTime;
        private double iom;
        private double erril;
        private double erris;

        private double vc1_old;
        private double vc1_new;
        private double vc2_old;
        private double vc2_new;

        private double ierr;
        #endregion

        #region Constructor
        internal CurrentLimit(PolDevice Device)
        {
            this.Device = Device;
        }
        #endregion

        /// <summary>
        /// Clears the clock and all filter state, so the next Calculate replays steps from time 0
        /// up to s.Time.
        /// </summary>
        internal void Reset(ref C002Signals s)
        {
            LocalTime = 0;
            iom = 0;
            erril = 0;
            erris = 0;
            vc1_old = 0;
            vc1_new = 0;
            vc2_old = 0;
            vc2_new = 0;
            ierr = 0;
            s.IoSat = false;
            s.CsTx = 0;
            s.CurrentLimit = false;
            s.dVoSet = 0;
        }

        internal void Calculate(ref C002Signals s)
        {
            while (LocalTime < s.Time)
            {
                // Calculate Output Current
                s.IoSat = false;
                iom = s.IOP * Device.getkIOM();
                // The scaled current is clamped to [1/16 + 0.0001, 1]. For example, 1.3 becomes 1
                // and sets IoSat, and 0.02 becomes 0.0626.
                if (iom > 1)
                {
                    iom = 1;
                    s.IoSat = true;
                }
                if (iom < 1.0 / 16.0)
                {
                    iom = (1.0 / 16.0) + 0.0001;
                }

                // Calculate ERRIL and ERRIS
                erril = iom - Device.getRsense() * Device.getCLS() * Device.getkIOM();
                erris = iom + IOFFSET - s.CsRx;

                // Dead zone of 0.03: each error moves toward zero by up to 0.03, so 0.05 becomes
                // 0.02, -0.04 becomes -0.01 and 0.01 becomes 0.
                erril = (erril > 0 ? erril - Math.Min(3e-2, erril) : erril + Math.Min(3e-2, -erril));
                erris = (erris > 0 ? erris - Math.Min(3e-2, erris) : erris + Math.Min(3e-2, -erris));

                // Calculate CurrentLimit Flag
                s.CurrentLimit = iom + IOFFSET > Device.getRsense() * Device.getCLS()*Device.getkIOM();

                // Calculate Vc1 and Vc2
                vc1_old = vc1_new;
                vc2_old = vc2_new;

                // The four sign and flag cases cover every combination, so exactly one of them
                // sets ierr. When vc1 is at or above zero and the limit is off, ierr can only be
                // zero or negative, which pulls vc1 down.
                if ((vc1_old < 0) && (!s.CurrentLimit))
                {
                    ierr = GPDl * erris;
                }
                if ((vc1_old < 0) && (s.CurrentLimit))
                {
                    ierr = Math.Max(GPDl * erril, 0);
                }
                if ((vc1_old >= 0) && (!s.CurrentLimit))
                {
                    ierr = Math.Min(GPDl * erril, 0);
                }
                if ((vc1_old >= 0) && (s.CurrentLimit))
                {
                    ierr = GPDl * erril;
                }

                // A negative vc1 is updated as an RC network stepped by CurrentLimitCycle.
                // Otherwise vc1 integrates ierr directly and vc2 follows it.
                if (vc1_old < 0)
                {
                    // fast mode
                    vc1_new = vc1_old + (CurrentLimitCycle / CAP1) * (ierr - (vc1_old - vc2_old) / RES2);
                    vc2_new = vc2_old + (CurrentLimitCycle / CAP2) * (vc1_old - vc2_old) / RES2;
                }
                else
                {
                    // slow mode
                    vc1_new = vc1_old + 749.063670411985 * ierr;
                    vc2_new = vc1_new;
                }

                // The upper bound scales with VoSet, while the lower bound is fixed at -0.275;
                // both bounds apply to vc1 and vc2 after the update.
                double maxVc1Vc2 = 0.5 * s.VoSet * Device.getkFB()/ 2.75;

                if (vc1_new > maxVc1Vc2)
                {
                    vc1_new = maxVc1Vc2;
                }
                if (vc2_new > maxVc1Vc2)
                {
                    vc2_new = maxVc1Vc2;
                }
                if (vc1_new < (-0.1*2.75))
                {
                    vc1_new = (-0.1 * 2.75);
                }
                if (vc2_new < (-0.1*2.75))
                {
                    vc2_new = (-0.1 * 2.75);
                }

                
                // Calculate Output Voltage difference
                s.dVoSet = (vc1_new > 0 ? KMODl * (vc1_new - Math.Min(2e-2, vc1_new)) : KMODs * (vc1_new + Math.Min(2e-2, -vc1_new)));

                // Store the last set I for next cycle    
                s.CsTx = iom;

                // dVoSet above applies a 0.02 dead zone, with gain KMODl for positive vc1 and
                // KMODs for negative vc1. For example, vc1=0.05 gives 1.018*0.03=0.03054, and
                // vc1=-0.01 gives 0.
                LocalTime += CurrentLimitCycle;               
            }
        }
    }
}
