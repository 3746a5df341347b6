using System;
using System.IO;
using System.Globalization;
/*
 Contains the circuital components for the schematic.
 */
namespace CircuitSimulator.Components {
    /// <summary>
    /// Circuit component: Parent class of all components.
    /// </summary>
    public abstract class Component {
        protected Circuit Circuit; //Every component holds a reference to the Circuit it belongs to.
        public int From; //From which node energy is leaving modified nodal analysis.
        public int To; //From which node energy is entering modified nodal analysis.
        public double Current; //Branch current.
        public double Voltage; //Branch voltage.
        protected double _IC; //Initial condition: Capacitor: Voltage; Inductor: Current; others: meaningless.
        public bool LogVoltage; //True if voltage is to be logged: Input to the comma separated value (csv) file.
        public bool LogCurrent; //True if current is to be logged: Input to the comma separated value (csv) file.
        protected double G; // Conductance.
        protected double I; // Current leaving this component's From node towards its To node if a voltage Vfrom = 1V is applied to the From node with the To node connected to ground; Vto = 0V.
        public ComponentCollection Components;
        public Circuit Cir {
            get {
                return Circuit;
            }
        }
        public virtual double IC {
            get {
                return _IC;
            }
            set {
                _IC = value;
            }
        }
        public virtual string RefDes {
            get {
                return _RefDes;
            }
        }
        protected string _RefDes = "";
        protected Component(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent) {
            this.Components = null;
            this.Circuit = Circuit;
            this._RefDes = RefDes;
            this.From = From;
            this.To = To;

            this.LogVoltage = LogVoltage;
            this.LogCurrent = LogCurrent;
            this.G = 0.0;
            this.I = 0.0;
            this.Voltage = 0.0;
            this.Current = 0.0;
            this._IC = 0.0;
            // Nodes ends one above the highest node index any component has used, so the matrix
            // can be sized from it. For example, From 3 and To 0 leave Nodes at 4 or more.
            Circuit.Nodes = Math.Max(Circuit.Nodes, From + 1);
            Circuit.Nodes = Math.Max(Circuit.Nodes, To + 1);
        }
        // Initializes the component at the beginning of the solution.
        public virtual void initComponent() {
            // _IC is left untouched, so an initial condition set before the run survives this
            // reset.
            this.Voltage = 0.0; // Branch voltage.
            this.Current = 0.0; // Branch current.
        }
        //Updates dynamic node numbering
        public virtual void updateNodes() {
        }
        // Updates the Matrix equation of the modified nodal analysis.
        public virtual void updateMatrix() {
            Circuit.Matrix[From, From] += G;
            Circuit.Matrix[To, To] += G;
            Circuit.Matrix[From, To] -= G;
            Circuit.Matrix[To, From] -= G;
            Circuit.Matrix[From, Circuit.Nodes] -= I;
            Circuit.Matrix[To, Circuit.Nodes] += I;
        }
        // Updates the current and voltage of the component once the matrix Equation is solved.
        public virtual void updateModel() {
            Voltage = Circuit.Voltages[From] - Circuit.Voltages[To];
            // The same model read back. With I = 0 this is Ohm's law; with G = 0 the branch
            // carries exactly I.
            Current = I + Voltage * G;
        }
        // Label of the component: copies the logging values into the comma separated value (csv) header
        public virtual void logTitle(StreamWriter sw) {
            sw.Write(logLabel(""));
        }
        // Log result of the component to the comma separated value (csv) file.
        public virtual void logResults(StreamWriter sw) {
            if (LogVoltage) {
                sw.Write(", ");
                sw.Write(Voltage.ToString(CultureInfo.InvariantCulture));
            }
            if (LogCurrent) {
                sw.Write(", ");
                sw.Write(Current.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Field order here must match logResults: voltage before current, each with a leading ",
        /// ". Otherwise the CSV columns drift out of line with the header.
        /// </summary>
        public virtual string logLabel(string RefDes_Prefix) {
            string LogLabel = "";
            if (LogVoltage) {
                LogLabel = LogLabel + ", A:" + RefDes_Prefix + _RefDes + ":Voltage";
            }
            if (LogCurrent) {
                LogLabel = LogLabel + ", A:" + RefDes_Prefix + _RefDes + ":Current";
            }
            return LogLabel;
        }
    }
}
