/*
 * Holds the signals the C002 blocks exchange. CurrentLimit and Filter take it by ref, so their
 * writes reach the caller's copy. The fields fall into groups: inputs, setpoint tracking,
 * current-limit values, register and limit outputs, and protection flags.
 */
using System.Windows.Forms;
using P1_Devices;

namespace CircuitSimulator.DigComponents
{
    public struct C002Signals
    {
        public bool SD_Toggle;
        public double Tratio;
        public double Interleave;

        // Calculated inside DigController
        public double Time;
        public double VOP;
        public double IOP;
        public double Duty;
        public int phase;

        // VoSet tracking
        public bool VoRise;
        public bool VoStable;
        public bool VoFall;
        public bool VoSetRun;
        public double VoSet;

        // Current Limit
        public bool CurrentLimit;
        public bool IoSat;
        public double dVoSet;
        /// <summary>
        /// CurrentLimit writes its clamped scaled current here and reads the other side's value
        /// from CsRx.
        /// </summary>
        public double CsTx;
        public double CsRx;
        public bool VoSetEn;

        // Return Values
        public bool FastOff;
        public bool LowFetEn;
        public uint RegST;
        public uint RegRUN;
        public double LimitPGL;
        public double LimitPGH;
        public double LimitTRH;
        public double LimitTRL;
        public double LimitUVP;
        public double LimitOVP;

        public bool OkTx;
        public bool OkRx;

        public int ErD;
        // Quick turn on protection
        public bool TrkHigh;
        public bool TrkLow;
        public bool ADCHigh;
        public bool ADCLow;

        public int Margining;
    }
}
