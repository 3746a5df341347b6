namespace CircuitSimulator.Components {
    /// <summary>
    /// Simple CurrentDC class, the Matrix entries for the node voltages are updated.
    /// </summary>
    public class CurrentDC : Component {
        public CurrentDC(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double Current) :
            base(Circuit, RefDes, From, To, LogVoltage, LogCurrent) {
            this.Current = Current;
        }
        public override void initComponent() {
            Voltage = 0.0;
        }
        public override void updateMatrix() {
            // Column Circuit.Nodes takes the source terms: Current is removed from the From row
            // and added to the To row.
            this.Circuit.Matrix[From, this.Circuit.Nodes] -= Current;
            this.Circuit.Matrix[To, this.Circuit.Nodes] += Current;
        }
    }
}
