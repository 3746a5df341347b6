using P1_Devices;
using System;

namespace CircuitSimulator.DigComponents.C003
{
	/// <summary>
	/// Generation-3 loop filter in integer arithmetic. The integrator and the output carry 4
	/// fractional bits (a scale of 16).
	/// </summary>
	internal class Filter
	{
		private PolDevice Device;

		private int ivoset;
		private int d0;
		private int d1;
		private int e0;
		private int e1;
		private int yi0;
		private int yi1;
		private int yd0;
		private int yd1;
		private int y0;
		private int PWM;
		private int Phase1;
		private int Phase2;

		internal Filter(PolDevice Device)
		{
			this.Device = Device;
		}

		internal void Reset(ref C003Signals s)
		{
			// The setpoint plus the current-limit count is clamped to 0..4400, and ivoset >> 2 is
			// compared with VoD; for example, 4400 gives 1100.
			ivoset = Math.Min(Math.Max(s.VoSet + s.cntil, 0), 4400);
			s.ErD = (ivoset >> 2) - s.VoD;
			d0 = s.VoD;
			d1 = d0;
			// The error is clamped to ±31, and ErrSat flags only the positive limit.
			e0 = Math.Min(Math.Max(s.ErD, -31), 31);
			e1 = e0;
			s.ErrSat = (e0 == 31);

			if((s.RegRUN & FaultMgmt.RRUN) !=  0)
			{
				// When already running, the integrator is preset to the clamped duty at 16x scale;
				// for example, Duty 0.5 with kPWM 256 gives yi0 = 2048.
				yi0 = 16 * (int)(Device.getkPWM() * (Math.Min(Math.Max(s.Duty, 0), Device.getDCL())));
				yi1 = yi0;
				yd0 = 0;
				yd1 = 0;
				y0 = (yi0 / 16);
			}
			else
			{
				// Improve the simulation startup response by pre-setting the 
				// effective duty cycle by pre-setting the intregrator due to 
				// ~22 ms delay in soft turnon of the path to integrator
				yi0 = 0;
				yi1 = 0;
				yd0 = 0;
				yd1 = 0;
				y0 = 0;
			}
			Phase1 = 0;
			Phase2 = 0;
			PWM = (y0 / 16);
			// Duty has a resolution of 1/256.
			s.Duty = (double)PWM/256;
		}

		internal void Calculate(ref C003Signals s)
		{
			// Voltage set
			ivoset = Math.Min(Math.Max(s.VoSet + s.cntil, 0), 4400);
			s.ErD = (ivoset >> 2) - s.VoD;


			// Turn on running if requested and positive error
			if(ivoset > 0)
			{
				// Once started, we stay started until positive error does not exist
				if((s.ErD > 0) || (0 != (s.RegRUN & FaultMgmt.RRUN)))
					s.RegRUN |= FaultMgmt.RRUN;
				else
					s.RegRUN &= ~FaultMgmt.RRUN;
			}
			else
				s.RegRUN &= ~FaultMgmt.RRUN;

			// Perform Filter Calculations
			// These calculations use slightl modified equations based on a close observation
			// of the final register improvments.
			if((s.RegRUN & FaultMgmt.RRUN) != 0)
			{
				// Note that some corrections are made in the intregrator terms, based on observation.
				d1 = d0;
				e1 = e0;
                yi1 = yi0;
				yd1 = yd0;
                
				d0 = s.VoD;
				e0 = Math.Min(Math.Max(s.ErD, -31), 31);
				s.ErrSat = (e0 == 31);

				// Note that the derivative term is clipped at the same 
				// magnitude as the error term while the proportional term
				// is not. This is significant in a number of conditions
				// Especially around light to no loads. Also, one of the
				// derivative terms is intentionally not up-dated in the
				// same way as the error term. This is needed to obtain
				// the proper soft-start timing
				yd0 = Device.getCoeffCD()*Math.Min(Math.Max(d1 - d0 + s.dcs_dt,  - 31), 31) + Device.getCoeffCV()*yd1 / 16;

				// Increment phase-shifter contribution to integrator
				Phase2 = Phase2 + (ivoset & 0x03);
				// The low two bits of ivoset add an extra integrator step; ivoset & 3 = 1 adds one
				// every fourth cycle.
				if(Phase2 >= 4)
				{
					// The integrator is clamped to 0..16*kPWM*DCL, so it cannot wind up past the
					// duty limit.
					yi0 = Math.Min(Math.Max(Device.getCoeffCI()*(e0 + 1) + yi1,         0), 16*(int)(Device.getkPWM()*Device.getDCL()));
					Phase2 = Phase2 - 4;
				}
				else
				{
					yi0 = Math.Min(Math.Max(Device.getCoeffCI()*(e0    ) + yi1,         0), 16*(int)(Device.getkPWM()*Device.getDCL()));
				}

				// (yi0/2)/8 scales the integrator by 1/16, back to the unit of the proportional
				// term.
				y0 = ((Device.getCoeffCP()*(e0             ) + (yi0/2))/8) + yd0;
				y0 = Math.Min(Math.Max(y0, 0), (int)(Device.getkPWM()*(Device.getDCL())));

				// Increment phase-shifter contribution to output
				Phase1 = Phase1 + (y0 & 0x0F);
				// The low four bits of y0 dither the output; for example, y0 = 40 (fraction 8)
				// alternates PWM between 2 and 3.
				if(Phase1 >= 16)
				{
					PWM = (y0/16) + 1;
					Phase1 = Phase1 - 16;
				}
				else
				{
					PWM = (y0/16);
				}
			}
			else
			{
				// Note that this delay gives us a 22mS delay in turn on,
				// after the control signals have been given.

				// Erroring voltages for ADC coundition need info from the
				// connection to the switch. For runing Mode, we need to 
				// re-sample the path to the PWM switch with more resolution

				d1 = d0;
				// History keeps tracking VoD while stopped, so the derivative term starts from
				// current data when RUN sets.
				e1 = e0;
				d0 = s.VoD;
				e0 = Math.Min(Math.Max(s.ErD, -31), 31);
				yi0 = 0;
				yi1 = 0;
				yd0 = 0;
				yd1 = 0;
				y0 = 0;
				Phase1 = 0;
				Phase2 = 0;
				PWM = (y0 / 16);
			}
			s.Duty = (double)PWM/256;
		}
	}
}
