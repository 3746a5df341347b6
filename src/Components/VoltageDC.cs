/*
 * Models an ideal DC source by adding one extra unknown: updateNodes reserves a matrix index, the
 * stamped constraint row forces V(From) - V(To) = Voltage, and the solved value at that index
 * becomes the source current.
 */
namespace CircuitSimulator.Components
{
    public class VoltageDC:Component
    {
        /// <summary>
        /// vNode stays 0 until updateNodes assigns the reserved index.
        /// </summary>
        private int vNode;
        
        public VoltageDC(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double Voltage)
        :base (Circuit, RefDes, From, To, LogVoltage, LogCurrent)
        {
            this.Voltage  = Voltage;
            vNode = 0;
        }
        public override void initComponent()
        {
            Current    = 0;        
        }
        
        public override void updateNodes()
        {
            vNode = Circuit.Nodes;
            Circuit.Nodes++;
        }
        public override void updateMatrix()
        {
            // Entries are assigned rather than accumulated.
            Circuit.Matrix[From, vNode] = 1.0;
            Circuit.Matrix[To  , vNode] = -1.0;
            Circuit.Matrix[vNode, From] = 1.0;
            Circuit.Matrix[vNode, To  ] = -1.0;
            // Column Nodes is the right-hand side of the augmented matrix.
            Circuit.Matrix[vNode, Circuit.Nodes] = Voltage; // b
        }
        
        public override void updateModel()
        {
            // The solved value at the extra index is the source current.
            Current = Circuit.Voltages[vNode];
        }
    }
}
