/*
 * Base for components made of child components: initialization, matrix stamping and model updates
 * go to the child collection instead of the single conductance stamp of Component, and logging
 * writes the subcircuit's own columns followed by the children's, prefixed with the subcircuit's
 * path.
 */
using System.IO;

namespace CircuitSimulator.Components {
    public abstract class SubCircuit : Component {
        protected SubCircuit(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent)
            : base(Circuit, RefDes, From, To, LogVoltage, LogCurrent) {
            Components = new ComponentCollection();
        }
        public override void initComponent() {
            Components.initComponent();
        }
        public override void updateModel() {
            Components.updateModel();
        }
        public override void updateMatrix() {
            Components.updateMatrix();
        }
        public override void logResults(StreamWriter sw) {
            base.logResults(sw);
            Components.logResults(sw);
        }
        public override string logLabel(string RefDes_Prefix) {
            string Label = base.logLabel(RefDes_Prefix);
            Label += Components.logLabel(RefDes_Prefix + _RefDes + ".");
            return Label;
        }
    }
}
