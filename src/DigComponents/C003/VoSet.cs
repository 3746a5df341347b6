using P1_Devices;

namespace CircuitSimulator.DigComponents.C003 {
    /// <summary>
    /// Ramps VoSet toward the selected register in steps of 8, starting after a turn-on delay and
    /// stopping at a turn-off time.
    /// </summary>
    class VoSet
    {
        const double LargeNumber = 1e10;
        const double VoSetCycle = 1.0;

        PolDevice Device;

        double TimeOn;
        double TimeOff;
        double LocalTime;
        int srcnt;
        bool EnDel;
        bool VoSetEn_old;

        internal VoSet(PolDevice Device) {
            this.Device = Device;
        }

        internal void Reset(ref C003Signals s)
        {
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
            s.VoSet = 0;
        }

        internal void Calculate(ref C003Signals s)
        {
            int VodIn = 0;
            int srinc = 0;

            // Evaluate TimeOn and TimeOff	 	
            if(s.VoSetEn && !VoSetEn_old) {
                TimeOn = s.Time + 1000.0 * Device.getDON();
                TimeOff = LargeNumber;
            }
            if(!s.VoSetEn && VoSetEn_old) {
                TimeOff = s.Time + 1000.0 * (Device.getDOF() + Device.getVOS() / Device.getSRF() );
                TimeOn = LargeNumber;
            }
            // Puts TimeOff in the past so EnDel drops within this call.
            if(s.FastOff)
                TimeOff = s.Time - 0.1;

            // EnDel inhibits the SR function until turn on delay elapsed or powerdown time reached
            if (!EnDel)
            {
                if (s.Time > TimeOn)
                {
                    EnDel = true;
                    TimeOff = LargeNumber;
                }
            }
            else
            {
                if (s.Time > TimeOff)
                {
                    EnDel = false;
                    TimeOn = LargeNumber;
                }
            }
            VoSetEn_old = s.VoSetEn;

            switch (Device.getVSD()) {
                case 0:			// Fixed on - set to max
                    VodIn = 0;
                    break;
                case 1:		// Track PMBus register V1
                    // Register >>6 matches the scale of VoSet>>3, so VoSet holds the register >>3.
                    VodIn = EnDel ? Device.getRegV1()>>6: 0;
                    break;
                case 2:		// Track ANALOG register V2
                    VodIn = EnDel ? Device.getRegV2()>>6: 0;
                    break;
                case 3:		// Track PID register V3
                    VodIn = EnDel ? Device.getRegV3()>>6: 0;
                    break;
                default:
                    VodIn = 0;
                    break;
            }

            while (LocalTime < s.Time) {
                // Calculate the increment
                if(s.VoSet>>3 < VodIn)
                    srinc =  8;
                else if(s.VoSet>>3 == VodIn)
                    srinc =  0;
                else if(s.VoSet>>3 > VodIn)
                        srinc = -8;
                else
                    srinc =  0;

                // Trigger srcnt going up
                if (srinc > 0 && srcnt == 0) {
                    // Holds each step for the computed count. Example: SRR 1 gives (int)9.5 = 9,
                    // which is one step every 10 cycles. A count of 0 steps every cycle.
                    srcnt = (int)(10.0 / Device.getSRR() - 0.5);
                // Trigger srcnt going down
                } else if (srinc < 0 && srcnt == 0) {
                    srcnt = (int)(10.0 / Device.getSRF() - 0.5);
                } else if (srinc != 0) {
                    srcnt--;
                } else {
                    srcnt = 0;
                }

                // Update the VoSet value inserting the top 13 bits of the register. Bit1 and 2 from register
                if (srcnt == 0) {
                    s.VoSet = s.VoSet + srinc;
                }
                // Below 8 the low bits stay as ramped. Otherwise bits 1-2 come from register bits
                // 4-5, and bit 0 and the sign bit are cleared.
                if ((s.VoSet & 0x7FFFFFF8) != 0) {
                    switch (Device.getVSD()) {
                    case 0:           // Fixed on - set to max
                        s.VoSet &= 0x7FFFFFF8;
                        break;
                    case 1:         // Use PMBus - top bits from Reg, low bits calculated
                        s.VoSet = (s.VoSet & 0x7FFFFFF8) | ((Device.getRegV1() >> 3) & 0x6);
                        break;
                    case 2:         // Use ANALOG - top bits from Reg, low bits calculated
                        s.VoSet = (s.VoSet & 0x7FFFFFF8) | ((Device.getRegV2() >> 3) & 0x6);
                        break;
                    case 3:         // Use PID Top 13 bits from Reg, low bits calculated
                        s.VoSet = (s.VoSet & 0x7FFFFFF8) | ((Device.getRegV3() >> 3) & 0x6);
                        break;
                    default:
                        s.VoSet &= 0x7FFFFFF8;
                        break;
                    }
                }
                // Fast Off Condition
                if (s.FastOff)
                    s.VoSet = 0;

                LocalTime += VoSetCycle;
            }

            // Output is calculated.
            s.VoRise = srinc > 0;
            s.VoFall = srinc < 0;
            s.VoStable = srinc == 0 && s.VoSet > 0;
        }
    }
}
