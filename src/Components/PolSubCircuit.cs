/*
 * A base for converter subcircuits that adds an output capacitor "Co" built from the device's RCo
 * and Co values, holds a digital controller, and keeps sampled output voltage and current (_VOP,
 * _IOP) that derived classes fill in through takeD0Sample and takeD128Sample. initComponent resets
 * the samples, PWM and the controller before the child components are initialized, and logging
 * appends the controller's columns after the children's. DigCtrl is not assigned here, so a
 * derived constructor has to set it before initComponent or logging is called.
 */
using P1_Devices;

namespace CircuitSimulator.Components {
    /// <summary>
    /// Pol with digital controller: Parent class of all POLs.
    /// </summary>
    public class PolSubCircuit : SubCircuit {
        protected CircuitSimulator.DigComponents.DigController DigCtrl;
        protected PolDevice Pol;
        protected double _VOP;
        protected double _IOP;
        public PolDevice Device {
            get {
                return Pol;
            }
        }
        // PWM
        public virtual int PWM {
            get {
                // The base PWM always reads 0 and ignores writes; a derived class overrides both
                // to reach its switching stage.
                return 0;
            }
            set {
            }
        }
        
        public virtual double VOP {
            get {
                return _VOP;
            }
        }
        public virtual double IOP {
            get {
                return _IOP;
            }
        }
        public override double IC {
            set {
                base.IC = value;
                // The initial voltage is passed on to the child capacitor "Co", which the
                // constructor always adds, so the output capacitor starts from the same value.
                Components["Co"].IC = _IC;
            }
            get {
                return base.IC;
            }

        }
        public PolSubCircuit(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, PolDevice Pol)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent) {
            this.Pol = Pol;
            _VOP = 0.0;
            _IOP = 0.0;
            Components.Add(new Capacitor(Circuit, "Co", From, To, false, false, Pol.getRCo(), Pol.getCo()));
        }
        public override void initComponent() {
            // The voltage sample starts at the initial condition, so before the first sample the
            // controller sees the preset output voltage rather than zero.
            _VOP = _IC;
            _IOP = 0.0;
            PWM = 0;
            DigCtrl.Reset();
            base.initComponent();
        }
        //sample
        public virtual void takeD0Sample() {
        }
        public virtual void takeD128Sample() {
        }
        public override void logResults(System.IO.StreamWriter sw) {
            base.logResults(sw);
            DigCtrl.logResults(sw);
        }
        public override string logLabel(string RefDes_Prefix) {
            string Label = base.logLabel(RefDes_Prefix);
            // Controller columns are prefixed with this subcircuit's path; with prefix "" and
            // RefDes "U1" they start with "U1.".
            Label += DigCtrl.logLabel(RefDes_Prefix + _RefDes + ".");
            return Label;
        }
    }
}
