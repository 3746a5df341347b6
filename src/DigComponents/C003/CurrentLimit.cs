/*
 * Current-limit block that advances in fixed steps of CurrentLimitCycle. Each call runs steps
 * until LocalTime catches up with s.Time, so a call may run several steps or none. Each step
 * updates the saturation flag, the limit counter cntil, its rate dcs_dt, the RCL flag and the
 * transmitted current CsTx.
 */
using P1_Devices;

namespace CircuitSimulator.DigComponents.C003
{
    internal class CurrentLimit
    {
        private PolDevice Device;

        private const double CurrentLimitCycle = 2;
        private const double IOffset = 0.075;
    
        internal CurrentLimit(PolDevice Device)
        {
            this.Device = Device;
        }

        private double LocalTime;        
        private double iom;

        internal void Reset(ref C003Signals s)
        {
            LocalTime = 0;
            iom = 0;
            s.cntil  = 0;
			s.IoSat  = false;
			s.CsTx   = 0;
        }

        internal void Calculate(ref C003Signals s)
        {
            while(LocalTime < s.Time)
            {
                s.IoSat = false;
                // The scaled current is clamped to [0, 1], and IoSat marks only the upper clamp.
                iom = s.IOP* Device.getkIOM();
        		if (iom > 1.0)
        		{
					iom = 1.0;
					s.IoSat = true;
				}
        		if (iom < 0.0) iom = 0.0;
        
        		// CSvol is the limit threshold on the same scale as iom.
        		double CSvol = Device.getRsense()*Device.getCLS()*Device.getkIOM();
        
				int dcnt;
				if(((iom + IOffset) < CSvol))
					dcnt = 1;
				else if((iom > CSvol) && (s.VoSet != 0))
					dcnt = -1;
				else
					dcnt = 0;
				
				int icnt;
				if((iom + IOffset) < s.CsRx)
					icnt = 1;
				else
					icnt = -1;
				
				int cntchg;
				// Over the limit with a nonzero VoSet, cntil drops by 32 while above -2048. While
				// negative and under the limit, it recovers by 4. Otherwise, it climbs by 1 toward
				// 200 when below CsRx or decays by 1 toward 0.
				cntchg = (dcnt < 0 && s.cntil > -2048) ? -32
				       : (dcnt > 0 && s.cntil < 0    ) ?   4
				       : (icnt > 0 && s.cntil >= 0 && s.cntil < 200) ?   1
				       : (icnt < 0 && s.cntil > 0    ) ?  -1
				       : 0;
				
				s.cntil += cntchg;
												
        		// RCL reflects whether the offset current exceeds the threshold in this step.
        		if((iom + IOffset) > CSvol)
        			s.RegRUN |= FaultMgmt.RCL;
                else
    				s.RegRUN &= ~FaultMgmt.RCL;

				s.dcs_dt = (icnt != 0) ? cntchg : 0;
			
				s.CsTx = iom;
                
				// LocalTime advances by 2 per step, so reaching s.Time = 7 from 0 takes four
				// steps.
				LocalTime += CurrentLimitCycle;
            }
        }
    }
} // namespace CircuitSimulator.DigComponents.C003
