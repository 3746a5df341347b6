/*
 * Groups the signals exchanged inside a C003 controller: inputs and time, the regulation error and
 * setpoint flags, current-limit values, register and limit outputs, and the OK handshake pair.
 * Because this is a struct, assigning it copies every field.
 */
using System.Windows.Forms;

namespace CircuitSimulator.DigComponents
{
    public struct C003Signals
    {
        public double Tratio;
        public double Interleave;

        // Calculated inside DigController
        public double Time;
        public double VOP;
        public double IOP;
        public double Duty;

        // Regulation Signals
        public int ErD;
        public bool ErrSat;
        public bool VoRise;
        public bool VoStable;
        public bool VoFall;
        /// <summary>
        /// Unlike in C002Signals, VoSet here is an integer.
        /// </summary>
        public int VoSet;

        // Current Limit
        public int cntil;
        public int dcs_dt;
        public bool IoSat;
        public double CsTx;
        public double CsRx;
        public bool VoSetEn;

        // RegsTest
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

        public int VoD;        
    }
}
