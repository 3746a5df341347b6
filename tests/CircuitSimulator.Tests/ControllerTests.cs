/*
 * Exercises the controller blocks of the two generations, C002 and C003, one at a time, away from
 * the analog solver. Each block is built from a PolDevice, given a signal record through Reset,
 * and then driven by Calculate passes that read and write the same record by ref. The test sets
 * inputs on the record, runs the passes and checks the fields the block wrote. One test reaches
 * into a C003CA controller by reflection to force a signal and then checks the PWM pattern the
 * circuit receives.
 */
using System;
using System.Reflection;
using CircuitSimulator.Components;
using CircuitSimulator.DigComponents;
using P1_Devices;
using Xunit;
using C002 = CircuitSimulator.DigComponents.C002;
using C003 = CircuitSimulator.DigComponents.C003;

namespace CircuitSimulator.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// Shared by both deglitcher generations: Set feeds one sample and Get reads the output.
        /// Both must show the same thresholds.
        /// </summary>
        static void AssertDeglitch(Action<bool> Set, Func<bool> Get)
        {
            // Three consecutive true samples raise the output; a false one in between restarts
            Set(true); Set(true); Set(false); Set(true); Set(true);
            // Only two true samples have come since the false one, so the output is still low.
            Assert.False(Get());
            Set(true);
            // This is the third true sample in a row, so the output rises.
            Assert.True(Get());
            // It falls only after 32 false samples
            for (int i = 0; i < 31; i++)
                Set(false);
            // 31 false samples are not yet enough to drop the output.
            Assert.True(Get());
            Set(false);
            // The 32nd false sample drops it.
            Assert.False(Get());
        }

        [Fact]
        public void DeglitchersRiseAfterThreeTrueAndFallAfter32False()
        {
            C002.Deglitcher Gen1 = new C002.Deglitcher();
            AssertDeglitch(v => Gen1.Deglitch = v, () => Gen1.Deglitch);
            C003.Deglitcher Gen3 = new C003.Deglitcher();
            AssertDeglitch(v => Gen3.Deglitch = v, () => Gen3.Deglitch);
        }

        [Fact]
        public void C002ErrorAdcQuantisesAndFlagsSaturationOnlyWhenEnabled()
        {
            // kADC 1, kFB 1 and LR 0 make the scaled error VoSet - VOP
            Func<PolDevice, double, C002Signals> Quantise = (Device, Error) =>
            {
                // A new ADC is built on each call, so no state from an earlier quantisation
                // carries over.
                C002.ErrorADC Adc = new C002.ErrorADC(Device);
                C002Signals s = new C002Signals { VoSet = Error };
                Adc.Reset(ref s);
                Adc.Calculate(ref s);
                return s;
            };
            PolDevice Plain = TestData.Device99("kADC = 1");
            // VOP is left at 0, so the error equals the value passed in; 4.2 comes out as code 5.
            Assert.Equal(5, Quantise(Plain, 4.2).ErD);
            Assert.Equal(8, Quantise(Plain, 7.0).ErD);
            Assert.Equal(5, Quantise(Plain, 3.5).ErD);
            // 3.4 gives 3 while 3.5 gives 5, so the boundary between these codes lies between the
            // two inputs.
            Assert.Equal(3, Quantise(Plain, 3.4).ErD);
            // -20 is beyond the range and comes out as -17, the same extreme that the filter test
            // feeds in.
            Assert.Equal(-17, Quantise(Plain, -20).ErD);
            // With ADL and ADH at their defaults, saturation is not reported in either direction.
            Assert.False(Quantise(Plain, 20).ADCHigh);
            Assert.False(Quantise(Plain, -20).ADCLow);

            // The later lines override the defaults for device 99 only, and getBool reads 1 as
            // true.
            PolDevice Flagged = TestData.Device99("kADC = 1", "ADL = 1", "ADH = 1");
            Assert.True(Quantise(Flagged, 20).ADCHigh);
            Assert.True(Quantise(Flagged, -20).ADCLow);
            // 15 is still inside the range, so ADCHigh stays false even when it is enabled.
            Assert.False(Quantise(Flagged, 15).ADCHigh);
        }

        [Fact]
        public void C003CtrlAdcResetPresetsTheCounterToTheOutput()
        {
            C003.CtrlADC Adc = new C003.CtrlADC(TestData.Device(32));
            C003Signals s = new C003Signals { VOP = 1.2 };
            Adc.Reset(ref s);
            // 1.2 V gives 60 counts, so the counter runs at 50 counts per volt.
            Assert.Equal(60, s.VoD);
            // The counter stands for 1.2 V, so the same output leaves VoD in place
            Adc.Calculate(ref s);
            Assert.Equal(60, s.VoD);
        }

        [Fact]
        public void C002FilterClampsDutyToDclAndZero()
        {
            PolDevice Device = TestData.Device(40);
            C002.Filter Filter = new C002.Filter(Device);
            C002Signals s = new C002Signals { VoSetRun = true, ErD = 17 };
            Filter.Reset(ref s);
            for (int i = 0; i < 3000; i++)
            {
                Filter.Calculate(ref s);
                // At the largest positive error, duty climbs and may overshoot DCL by at most one
                // 1/256 step.
                Assert.True(s.Duty <= Device.getDCL() + 1 / 256.0);
            }
            Assert.True(s.Duty >= Device.getDCL() - 1 / 256.0);

            // The largest negative error must bring duty down to exactly 0 and never below it.
            s.ErD = -17;
            for (int i = 0; i < 3000; i++)
            {
                Filter.Calculate(ref s);
                Assert.True(s.Duty >= 0);
            }
            Assert.Equal(0, s.Duty);
        }

        [Fact]
        public void C003FilterClampsSetpointDutyAndZero()
        {
            PolDevice Device = TestData.Device(32);
            C003.Filter Filter = new C003.Filter(Device);
            C003Signals s = new C003Signals { VoSet = 10000, VoD = 0 };
            Filter.Reset(ref s);
            // The setpoint is held at 4400, which is 1100 VoD units
            Assert.Equal(1100, s.ErD);
            for (int i = 0; i < 500; i++)
            {
                Filter.Calculate(ref s);
                Assert.True(s.Duty <= Device.getDCL() + 1 / 256.0);
            }
            Assert.True(s.Duty >= Device.getDCL() - 1 / 256.0);

            // A setpoint of 400 is 100 VoD units, far below VoD 1000, so the error is strongly
            // negative.
            s.VoSet = 400;
            s.VoD = 1000;
            for (int i = 0; i < 500; i++)
            {
                Filter.Calculate(ref s);
                Assert.True(s.Duty >= 0);
            }
            Assert.Equal(0, s.Duty);
            // The RRUN bit is set in RegRUN after these passes, even though duty has reached 0.
            Assert.Equal(C003.FaultMgmt.RRUN, s.RegRUN & C003.FaultMgmt.RRUN);
        }

        [Fact]
        public void C003VoSetRampsAfterTheTurnOnDelayToTheSelectedRegister()
        {
            PolDevice Device = TestData.Device(32);
            C003.VoSet VoSet = new C003.VoSet(Device);
            C003Signals s = new C003Signals { VoSetEn = true };
            VoSet.Reset(ref s);
            // Set again after Reset, so the enable holds whatever Reset wrote.
            s.VoSetEn = true;
            int Stable = 0;
            for (int t = 1; t <= 600; t++)
            {
                // Last lets each pass be checked to rise by 0 to 8, so the ramp never goes back
                // and never skips.
                int Last = s.VoSet;
                s.Time = t;
                VoSet.Calculate(ref s);
                // DON 0.1 ms holds it at 0 until 100 us; then one step of 8 every 10 us
                if (t <= 101)
                    Assert.Equal(0, s.VoSet);
                Assert.InRange(s.VoSet - Last, 0, 8);
                if (s.VoStable && Stable == 0)
                    Stable = t;
            }
            // RegV1 1920 >> 6 = 30 steps
            Assert.InRange(Stable, 395, 415);
            // 30 steps of 8 give 240. The 100 us delay plus 30 steps at 10 us each puts VoStable
            // near 400 us.
            Assert.Equal(240, s.VoSet);

            // VSD 2 tracks RegV2 2016: one step more, with its bits 4-5 in bits 1-2
            Device.setVSD(2);
            for (int t = 601; t <= 700; t++)
            {
                s.Time = t;
                VoSet.Calculate(ref s);
            }
            // 2016 >> 6 = 31 and 31 × 8 = 248. Bits 4-5 of 2016 are binary 10, and moved into bits
            // 1-2 they add 4, giving 252.
            Assert.Equal(252, s.VoSet);
            Assert.True(s.VoStable);

            // The ramp down starts DOF + VOS/SRF = 1.3 ms after the disable, one step every 10 us
            s.VoSetEn = false;
            // The disable comes at 700 us and the ramp down starts 1.3 ms later, at 2000 us. So
            // 1990 still reads 252, and about 32 steps of 10 us end before 2400.
            for (int t = 701; t <= 2400; t++)
            {
                s.Time = t;
                VoSet.Calculate(ref s);
                if (t == 1990)
                    Assert.Equal(252, s.VoSet);
            }
            // Ramped down to 0; below 8 the low bits stay as they were
            Assert.Equal(0, s.VoSet >> 3);
        }

        [Fact]
        public void VoSetFollowsOnlyAnEnableThatOutlastsItsDelay()
        {
            C002.VoSet Gen1 = new C002.VoSet(TestData.Device(40));
            C002Signals s1 = new C002Signals();
            Gen1.Reset(ref s1);
            C003.VoSet Gen3 = new C003.VoSet(TestData.Device(32));
            C003Signals s3 = new C003Signals();
            Gen3.Reset(ref s3);
            for (int t = 1; t <= 2500; t++)
            {
                // An enable pulse shorter than DON, then an enable from 200 us that drops at
                // 600 us and returns before the turn-off time of 1.9 ms
                s1.VoSetEn = s3.VoSetEn = t < 50 || t >= 200 && (t < 600 || t >= 700);
                s1.Time = s3.Time = t;
                Gen1.Calculate(ref s1);
                Gen3.Calculate(ref s3);
                if (t == 150)
                {
                    // The enable pulse before 50 us is shorter than the 100 us DON, so neither
                    // generation has started by 150 us.
                    Assert.Equal(0, s1.VoSet);
                    Assert.Equal(0, s3.VoSet);
                }
            }
            // Generation 1 keeps its setpoint in volts and generation 3 in counts, so 1.2 and 240
            // are the same end level.
            Assert.Equal(1.2, s1.VoSet, 6);
            Assert.Equal(240, s3.VoSet);
        }

        [Fact]
        public void LowFetPatternTurnsOnTheLowSideOfAllFourPhases()
        {
            Simulator Sim = new Simulator { Circuit = new PolCircuit(TestData.Device(64)) };
            Sim.Circuit.initCircuit();
            C003CA Ctrl = (C003CA)Sim.Circuit.DigComponents[0];
            // Low FETs enabled while not running, as after an error
            FieldInfo Field = typeof(C003CA).GetField("s", BindingFlags.NonPublic | BindingFlags.Instance);
            C003Signals s = (C003Signals)Field.GetValue(Ctrl);
            s.LowFetEn = true;
            // The changed record is written back to the private field, so the controller reads
            // LowFetEn on its next clock.
            Field.SetValue(Ctrl, s);
            // One clock callback at time 0 is enough to turn the forced signals into a PWM
            // pattern.
            Ctrl.cbD0Clock(0);
            // Every half-bridge in state 1, low side on
            Assert.Equal(0b01010101, ((PolSubCircuit)Sim.Circuit.Components["POL64"]).PWM);
        }

        [Fact]
        public void C003FaultMgmtTripsOvOnlyWhileRunning()
        {
            C003.FaultMgmt Fault = new C003.FaultMgmt(TestData.Device(32));
            Func<int, uint, C003Signals> Run = (VoD, RegRUN) =>
            {
                C003Signals s = new C003Signals { VoSet = 240, VoStable = true, OkRx = true };
                Fault.Reset(ref s);
                // RegRUN and VoD are set after Reset, so whatever Reset writes does not replace
                // them.
                s.RegRUN = RegRUN;
                s.VoD = VoD;
                // Three 2 us passes fill the deglitcher
                s.Time = 6;
                Fault.Calculate(ref s);
                return s;
            };
            const uint Running = C003.FaultMgmt.REN | C003.FaultMgmt.RRUN;

            // VoD 60 halves to 30, which is below the limit of 55, so the output stays on and OkTx
            // stays true.
            C003Signals Normal = Run(60, Running);
            Assert.False(Normal.FastOff);
            Assert.True(Normal.OkTx);

            // The OV limit is max(30 * 1.2, 30 + 25, 50) = 55 against VoD / 2
            C003Signals Over = Run(120, Running);
            Assert.Equal(0u, Over.RegST & C003.FaultMgmt.ST_OV);
            Assert.True(Over.FastOff);
            Assert.False(Over.OkTx);
            Assert.False(Over.VoSetEn);

            // With REN set but RRUN clear, the same overvoltage does not trip.
            Assert.False(Run(120, C003.FaultMgmt.REN).FastOff);
        }

        [Fact]
        public void C002CurrentLimitIgnoresErrorsInsideItsDeadBand()
        {
            PolDevice Device = TestData.Device(40);
            C002.CurrentLimit Limit = new C002.CurrentLimit(Device);
            // The limit is Rsense * CLS * kIOM = 0.6 in iom units
            Func<double, double> dVoSet = iom =>
            {
                // Dividing by kIOM makes the current in iom units equal to the argument.
                C002Signals s = new C002Signals { VoSet = 1.2, IOP = iom / Device.getkIOM() };
                Limit.Reset(ref s);
                s.Time = 2000;
                Limit.Calculate(ref s);
                return s.dVoSet;
            };
            // 0.62 is above the 0.6 limit but inside the dead band, so the setpoint is left alone;
            // 0.64 is past the band and raises dVoSet.
            Assert.Equal(0, dVoSet(0.62));
            Assert.True(dVoSet(0.64) > 0);
        }
    }
}
