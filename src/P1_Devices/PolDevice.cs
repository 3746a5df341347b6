/*
 * Wraps one [Device] section of the device file: the name-to-number dictionary built by
 * I2CDeviceList, which starts as a copy of the defaults and takes the section's overrides. The
 * constructor reads Address, Rail and Generation at once, so a section without them fails while
 * the file loads. Every other getter looks its value up only when called, so a missing value fails
 * only then, with a message naming the value and the device. Integer getters truncate the stored
 * double and boolean getters treat any nonzero value as true. setVSD is the only method that
 * writes, and it writes into the same dictionary the getters read.
 */
using System.Collections.Generic;

namespace P1_Devices
{
    /// <summary>
    /// One POL device as read from the device file. Each getX() returns the value named X; times
    /// are in us, L in uH, C in uF, R in Ohm, DON and DOF in ms.
    /// </summary>
    public class PolDevice
    {
        /// <summary>
        /// The list that built this device; it also holds SDPeriod and can find the other devices
        /// on the same rail.
        /// </summary>
        public readonly I2CDeviceList Parent;
        public readonly int Address;
        /// <summary>
        /// I2CDeviceList.getAllParalleledDevices groups devices by this value.
        /// </summary>
        internal readonly int Rail;
        public readonly int Generation;

        /// <summary>
        /// Each device gets its own copy made at its [Device] line, so setVSD on one device leaves
        /// the others and the defaults unchanged.
        /// </summary>
        private Dictionary<string, double> Values;

        internal PolDevice(I2CDeviceList Parent, Dictionary<string, double> Values)
        {
            this.Parent = Parent;
            // Values must be stored before the getInt calls below, which read from it.
            this.Values = Values;
            // Address is read first so that if Rail or Generation is missing, the error message
            // can already name the device by its address.
            Address = getInt("Address");
            Rail = getInt("Rail");
            Generation = getInt("Generation");
        }

        private double getValue(string Name)
        {
            double Value;
            if (!Values.TryGetValue(Name, out Value))
                throw new KeyNotFoundException(Name + " is missing for " + (Values.ContainsKey("Address") ? "device " + Address : "a [Device] entry"));
            return Value;
        }

        /// <summary>
        /// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        private int getInt(string Name) { return (int)getValue(Name); }
        /// <summary>
        /// Any nonzero value, including 0.5 or -1, reads as true.
        /// </summary>
        private bool getBool(string Name) { return getValue(Name) != 0; }

        /// <summary>
        /// Stored as a double and read back through getVSD. In the tests, VSD 2 makes the setpoint
        /// follow RegV2.
        /// </summary>
        public void setVSD(int VSD) { Values["VSD"] = VSD; }

        // Vin is constant in time
        public double getVinValue(double time) { return getValue("VinValue"); }

        /// <summary>
        /// Each register and coefficient below goes through getInt, so a fractional value in the
        /// file is truncated.
        /// </summary>
        public int getPhases() { return getInt("Phases"); }
        public int getVSD() { return getInt("VSD"); }
        public int getRegV1() { return getInt("RegV1"); }
        public int getRegV2() { return getInt("RegV2"); }
        public int getRegV3() { return getInt("RegV3"); }
        public int getCoeffB1() { return getInt("CoeffB1"); }
        public int getCoeffB2() { return getInt("CoeffB2"); }
        public int getCoeffB3() { return getInt("CoeffB3"); }
        public int getCoeffC0() { return getInt("CoeffC0"); }
        public int getCoeffC1() { return getInt("CoeffC1"); }
        public int getCoeffC2() { return getInt("CoeffC2"); }
        public int getCoeffC3() { return getInt("CoeffC3"); }
        public int getCoeffCP() { return getInt("CoeffCP"); }
        public int getCoeffCI() { return getInt("CoeffCI"); }
        public int getCoeffCD() { return getInt("CoeffCD"); }
        public int getCoeffCV() { return getInt("CoeffCV"); }

        /// <summary>
        /// These flags go through getBool, so writing 0 turns one off and any other number turns it
        /// on.
        /// </summary>
        public bool getFBselect() { return getBool("FBselect"); }
        public bool getADL() { return getBool("ADL"); }
        public bool getADH() { return getBool("ADH"); }
        public bool getSRC() { return getBool("SRC"); }
        public bool getTRE() { return getBool("TRE"); }
        public bool getTRC() { return getBool("TRC"); }
        public bool getOCC() { return getBool("OCC"); }
        public bool getUVC() { return getBool("UVC"); }
        public bool getOVC() { return getBool("OVC"); }
        public bool getPVP() { return getBool("PVP"); }
        public bool getOVP() { return getBool("OVP"); }
        public bool getUVP() { return getBool("UVP"); }
        public bool getOTP() { return getBool("OTP"); }
        public bool getOCP() { return getBool("OCP"); }
        public bool getTRP() { return getBool("TRP"); }

        /// <summary>
        /// These values come back exactly as written in the file, with no unit conversion.
        /// </summary>
        public double getRLoad() { return getValue("RLoad"); }
        public double getRC2() { return getValue("RC2"); }
        public double getC2() { return getValue("C2"); }
        public double getILoadVal1() { return getValue("ILoadVal1"); }
        public double getILoadVal2() { return getValue("ILoadVal2"); }
        public double getILoadDel() { return getValue("ILoadDel"); }
        public double getILoadRise() { return getValue("ILoadRise"); }
        public double getILoadPW() { return getValue("ILoadPW"); }
        public double getILoadFall() { return getValue("ILoadFall"); }
        public double getILoadPer() { return getValue("ILoadPer"); }
        public double getRL1() { return getValue("RL1"); }
        public double getL1() { return getValue("L1"); }
        public double getRC1() { return getValue("RC1"); }
        public double getC1() { return getValue("C1"); }
        public double getPreBias() { return getValue("PreBias"); }
        public double getSimStopTime() { return getValue("SimStopTime"); }
        public double getSimStartReportTime() { return getValue("SimStartReportTime"); }
        public double getSimDisableTime() { return getValue("SimDisableTime"); }
        public double getSimMarginHighTime() { return getValue("SimMarginHighTime"); }
        public double getSimMarginNomTime() { return getValue("SimMarginNomTime"); }
        public double getSimMarginLowTime() { return getValue("SimMarginLowTime"); }
        public double getRDSonH0() { return getValue("RDSonH0"); }
        public double getRDSonH1() { return getValue("RDSonH1"); }
        public double getRDSonH2() { return getValue("RDSonH2"); }
        public double getRDSonH3() { return getValue("RDSonH3"); }
        public double getRDSonL0() { return getValue("RDSonL0"); }
        public double getRDSonL1() { return getValue("RDSonL1"); }
        public double getRDSonL2() { return getValue("RDSonL2"); }
        public double getRDSonL3() { return getValue("RDSonL3"); }
        public double getRLo0() { return getValue("RLo0"); }
        public double getRLo1() { return getValue("RLo1"); }
        public double getRLo2() { return getValue("RLo2"); }
        public double getRLo3() { return getValue("RLo3"); }
        public double getLo0() { return getValue("Lo0"); }
        public double getLo1() { return getValue("Lo1"); }
        public double getLo2() { return getValue("Lo2"); }
        public double getLo3() { return getValue("Lo3"); }
        public double getRCo() { return getValue("RCo"); }
        public double getCo() { return getValue("Co"); }
        public double getRsense() { return getValue("Rsense"); }
        public double getTS() { return getValue("TS"); }
        public double getINT() { return getValue("INT"); }
        /// <summary>
        /// DON and DOF come back in ms, while the simulation times are in us; the tests expect DON
        /// 0.1 to hold the setpoint at 0 until 100 us.
        /// </summary>
        public double getDON() { return getValue("DON"); }
        public double getDOF() { return getValue("DOF"); }
        public double getVOS() { return getValue("VOS"); }
        public double getSRF() { return getValue("SRF"); }
        public double getSRR() { return getValue("SRR"); }
        public double getkFB() { return getValue("kFB"); }
        public double getMRHV() { return getValue("MRHV"); }
        public double getMRLV() { return getValue("MRLV"); }
        public double getPGL() { return getValue("PGL"); }
        public double getPGH() { return getValue("PGH"); }
        public double getUVT() { return getValue("UVT"); }
        public double getOVT() { return getValue("OVT"); }
        public double getkIOM() { return getValue("kIOM"); }
        public double getCLS() { return getValue("CLS"); }
        public double getLR() { return getValue("LR"); }
        public double getkADC() { return getValue("kADC"); }
        public double getkPWM() { return getValue("kPWM"); }
        public double getDCL() { return getValue("DCL"); }
    }
}
