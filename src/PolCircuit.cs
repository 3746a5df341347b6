/*
 * Builds and drives the circuit for one device and the devices paralleled with it. addComponents
 * places a shared load on node 1 and gives each device its own subcircuit on its own node, joined
 * to node 1 through an inductor. setInitialConditions then applies the pre-bias voltage, looking
 * components up by name. configureSimulator schedules the enable, disable, margin, report-start
 * and periodic clock events. The clock callback first aligns the OK and cycle-sync values across
 * all digital controllers, then clocks each one.
 */
using System;
using System.Collections.Generic;
using P1_Devices;
using CircuitSimulator.Components;

namespace CircuitSimulator
{
    public class PolCircuit : Circuit
    {
        private PolDevice Device;

        #region Constructor
        public PolCircuit(PolDevice Device)
        {
            this.Device = Device;
        }
        #endregion

        #region Overwritten Circuit methods
        protected override void addComponents()
        {
            PolDevice[] PolDevices = Device.Parent.getAllParalleledDevices(Device.Address);

            // The load resistor, capacitor and pulsed current source all sit between node 1 and
            // node 0. ILoad's array gives value 1, value 2, delay, rise, width, fall and period,
            // in that order.
            Components.Add(new Resistor(this, "RLoad", 1, 0, false, true, Device.getRLoad()));
            Components.Add(new Capacitor(this, "C2", 1, 0, true, false, Device.getRC2(), Device.getC2()));
            Components.Add(new CurrentPulse(this, "ILoad", 1, 0, false, true, new double[] { Device.getILoadVal1(), Device.getILoadVal2(), Device.getILoadDel(), Device.getILoadRise(), Device.getILoadPW(), Device.getILoadFall(), Device.getILoadPer() }));

            for (int POLindex = 0; POLindex < PolDevices.Length; POLindex++)
            {
                // Device k gets node k+2, so three paralleled devices use nodes 2, 3 and 4, and
                // node 1 stays the common output.
                int node =  POLindex + 2;
                // Phase counts 1 to 4 pick the matching subcircuit; any other count adds no
                // subcircuit, but L1 and C1 are still added. The name uses the two-digit address,
                // so address 5 gives "POL05".
                switch (PolDevices[POLindex].getPhases())
                {
                    case 1:
                        Components.Add(new Pol_SinglePhase(this, "POL" + PolDevices[POLindex].Address.ToString("00"), node, 0, true, true, PolDevices[POLindex]));
                        break;
                    case 2:
                        Components.Add(new Pol_DualPhase(this, "POL" + PolDevices[POLindex].Address.ToString("00"), node, 0, true, true, PolDevices[POLindex]));
                        break;
                    case 3:
                        Components.Add(new Pol_TriplePhase(this, "POL" + PolDevices[POLindex].Address.ToString("00"), node, 0, true, true, PolDevices[POLindex]));
                        break;
                    case 4:
                        Components.Add(new Pol_QuadPhase(this, "POL" + PolDevices[POLindex].Address.ToString("00"), node, 0, true, true, PolDevices[POLindex]));
                        break;
                }

                // L1_k links the device node to the shared node 1, and C1_k sits between the
                // device node and node 0.
                Components.Add(new Inductor(this, "L1_" + POLindex.ToString(), node, 1, false, true, PolDevices[POLindex].getRL1(), PolDevices[POLindex].getL1()));
                Components.Add(new Capacitor(this, "C1_" + POLindex.ToString(), node, 0, true, true, PolDevices[POLindex].getRC1(), PolDevices[POLindex].getC1()));
            }
        }

        protected override void setInitialConditions()
        {
            PolDevice[] PolDevices = Device.Parent.getAllParalleledDevices(Device.Address);

            // Each lookup key must match a name built in addComponents. Every capacitor and
            // subcircuit gets this device's pre-bias, not the paralleled device's own value.
            Components["C2"].IC = Device.getPreBias();
            for (int POLindex = 0; POLindex < PolDevices.Length; POLindex++)
            {
                Components["POL" + PolDevices[POLindex].Address.ToString("00")].IC = Device.getPreBias();
                Components["C1_" + POLindex.ToString()].IC = Device.getPreBias();
            }
        }

        protected override void configureSimulator()
        {
            StopTime = Device.getSimStopTime();
            Sim.Queue.addEvent(Device.getSimStartReportTime(), new EventCallBack(Sim.cbStartReport));
            // A negative time leaves this event out; the three margin events below follow the same
            // rule.
            if (Device.getSimDisableTime() >= 0)
            {
                Sim.Queue.addEvent(Device.getSimDisableTime(), new EventCallBack(cbDisablePol));
            }
            // Enable always fires at time 1, and the first clock tick comes one SD period after
            // time 0.
            Sim.Queue.addEvent(1, new EventCallBack(cbEnablePol));

            if (Device.getSimMarginHighTime() >= 0)
            {
                Sim.Queue.addEvent(Device.getSimMarginHighTime(), new EventCallBack(cbMarginHigh));
            }
            if (Device.getSimMarginNomTime() >= 0)
            {
                Sim.Queue.addEvent(Device.getSimMarginNomTime(), new EventCallBack(cbMarginNom));
            }
            if (Device.getSimMarginLowTime() >= 0)
            {
                Sim.Queue.addEvent(Device.getSimMarginLowTime(), new EventCallBack(cbMarginLow));
            }

            Sim.Queue.addEvent(Device.Parent.getSDPeriod(), new EventCallBack(cbSDClock));
        }
        #endregion

        #region Event Callbacks
        private SimResult cbSDClock(double time)
        {
            // First do OK
            bool OKglobal = true;
            // OK is a wired AND: a single controller reporting false makes every controller
            // receive false.
            foreach (DigComponents.DigController dc in DigComponents)
            {
                OKglobal = OKglobal && dc.getOK();
            }
            foreach (DigComponents.DigController dc in DigComponents)
            {
                dc.setOK(OKglobal);
            }

            // Now Do Cycle Sync
            double globalCS = 0;
            // Cycle sync sends every controller the largest CS among them; because the search
            // starts from 0, a result below 0 is raised to 0.
            foreach (DigComponents.DigController dc in DigComponents)
            {
                globalCS = Math.Max(globalCS, dc.getCS());
            }
            foreach (DigComponents.DigController dc in DigComponents)
            {
                dc.setCS(globalCS);
            }

            // Among these three values the merged result ranks FINISHED first, then STORESAMPLE,
            // then CONTINUE. For example, STORESAMPLE, FINISHED and CONTINUE from three
            // controllers give FINISHED.
            SimResult CurrentResult = SimResult.CONTINUE;
            foreach (DigComponents.DigController dc in DigComponents)
            {
                SimResult temp = dc.cbSDClock(time);
                if (temp == SimResult.FINISHED)
                {
                    if ((CurrentResult == SimResult.CONTINUE) || (CurrentResult == SimResult.STORESAMPLE))
                    {
                        CurrentResult = temp;
                    }
                }
                if (temp == SimResult.STORESAMPLE && CurrentResult != SimResult.FINISHED)
                {
                    CurrentResult = temp;
                }
            }
            // Add next callbak
            Sim.Queue.addEvent(time + Device.Parent.getSDPeriod(), new EventCallBack(cbSDClock));

            // The next tick is already queued one SD period later, so the clock keeps running
            // whatever result is returned here.
            return CurrentResult;

        }

        private SimResult cbEnablePol(double time)
        {
            foreach (DigComponents.DigController dc in DigComponents)
            {
                // Enable and disable act on every controller in the same event.
                dc.setEN(true);
            }
            return SimResult.CONTINUE;
        }

        private SimResult cbDisablePol(double time)
        {
            foreach (DigComponents.DigController dc in DigComponents)
            {
                dc.setEN(false);
            }
            return SimResult.CONTINUE;
        }

        private SimResult cbMarginHigh(double time)
        {
            foreach (DigComponents.DigController dc in DigComponents)
            {
                // Margin codes are 1 for high, 0 for nominal and -1 for low.
                dc.setMAR(1);
            }
            return SimResult.CONTINUE;
        }

        private SimResult cbMarginNom(double time)
        {
            foreach (DigComponents.DigController dc in DigComponents)
            {
                dc.setMAR(0);
            }
            return SimResult.CONTINUE;
        }

        private SimResult cbMarginLow(double time)
        {
            foreach (DigComponents.DigController dc in DigComponents)
            {
                dc.setMAR(-1);
            }
            return SimResult.CONTINUE;
        }
        #endregion
    }
}
