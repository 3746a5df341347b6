/*
 * Models a resistor by storing only its conductance G and stamping it into the nodal matrix.
 */
namespace CircuitSimulator.Components
{
    public class Resistor:Component
    {

        public double Resistance {
            get {
                // Resistance is derived from G, so setting 1000 stores G = 0.001 and reads back
                // 1000.
                return 1/G;
            }
            set {
                G = 1/value;
            }
        }

        public Resistor(Circuit Circuit, string RefDes, int From, int To, bool LogVoltage, bool LogCurrent, double Resistance)
        :base (Circuit, RefDes, From, To, LogVoltage, LogCurrent)
        {
            this.Resistance = Resistance;
        }
        
        public override void updateMatrix()
        {
            // This is the usual conductance stamp. Row and column 0 (ground) are written too, but
            // solveEquations starts at row 1 and fixes node 0 at 0 V.
            Circuit.Matrix[From, From] += G;
            Circuit.Matrix[To,   To]   += G;
            Circuit.Matrix[From, To]   -= G;
            Circuit.Matrix[To,   From] -= G;
        }
    }
}
