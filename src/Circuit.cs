using System;
using System.Collections.Generic;
using System.IO;
using CircuitSimulator.Components;
using CircuitSimulator.DigComponents;
using System.Windows.Forms;

namespace CircuitSimulator
{
    // This is a delegate function definition. All event callbacks have to be of this type
    internal delegate SimResult EventCallBack(double time);

    /// <summary>
    /// STORESAMPLE logs a row once reporting is on, FINISHED ends the current slice, and CONTINUE
    /// does neither.
    /// </summary>
    internal enum SimResult
    {
        STORESAMPLE,
        FINISHED,
        CONTINUE
    }

    /// <summary>
    /// Nodal solver. Matrix is Nodes x (Nodes+1), with the right-hand side in the last column; node
    /// 0 is ground and is never solved.
    /// </summary>
    public class Circuit : Object
    {
        private const double MAX_STOP_TIME = 300000;

        internal Simulator         Sim;
        
        internal ComponentCollection    Components;
        internal List<DigComponent>  DigComponents;

        internal double[,] Matrix;
        internal double[]  Voltages;

        internal int Nodes;
        internal double StopTime;
        internal double time, dt;

        // Object Constructor
        protected Circuit():base()
        {
            Components = new ComponentCollection();
            DigComponents = new List<DigComponent>();
            StopTime = MAX_STOP_TIME;
        }

        // Logs results for one simulated time step
        internal virtual void logResultLine(System.IO.StreamWriter sw)
        {        
            // Log Time in ms                    
            sw.Write((0.001*time).ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Log each Component's results
            Components.logResults(sw);
            
            sw.WriteLine();
        }

        // Logs headder row (labels) 
        internal virtual void logTitleLine(System.IO.StreamWriter sw)
        {
            sw.WriteLine("Rows:                         ");
            
            System.DateTime now = System.DateTime.Now;

            sw.WriteLine("Date: " + now.ToString("dd-MMM-yyyy HH:mm:ss"));

            sw.Write("Time:ms");
            Components.logTitle(sw);
            
            sw.WriteLine();
        }

        internal virtual String[] getAllLogTitles()
        {
            String Titles = "Time";
            Titles += Components.logLabel("");

            // Labels start with ", ", so every title after "Time" keeps a leading space.
            return Titles.Split(',');
        }

        /* Default Circuit.  Override with your own */
        protected virtual void addComponents()
        {
        }

        protected virtual void setInitialConditions()
        {
        }

        protected virtual void configureSimulator()
        {
        }

        /* Execture initialization functions just before start of simulation execution */
        internal virtual void initCircuit()
        {
            // Everything is rebuilt, so calling this again starts a fresh simulation.
            Components.Clear();
            DigComponents.Clear();

            Matrix = null;
            Voltages = null;

            Nodes = 0;
            time = 0.0;
            dt = 0;
            
            // Create the Circuit Components
            addComponents();
            
            // Allow each component to specify the simulation nodes that it needs
            Components.updateNodes();

            // Create Matrix Solver Arrays; Clear  
            Matrix = new double[Nodes, Nodes+1];
            // Nodes must be final, after updateNodes, before these arrays are sized.
            Voltages = new double[Nodes];
 
            // Initial conditions are set after the arrays exist and before initComponent reads
            // them.
            setInitialConditions();
            Components.initComponent();
            configureSimulator();
        }

        /* Update Circuit Voltages and Currents */
        internal virtual void Calculate(double time)
        {
            // dt is measured from the last accepted time.
            dt = time - this.time;
            
            // Don't reloat the simulator with very small timesteps - - 
            // this will cause a divide by 0 condition when calculating G 
            if (dt < 0.001)
                return;
            
            // The matrix is cleared and fully restamped each step because companion models depend
            // on dt and state.
            clearMatrix();
            Components.updateMatrix();
            solveEquations();
            Components.updateModel();
            // Set only after a solved step; a skipped short step leaves time unchanged, so its
            // interval rolls into the next call.
            this.time = time;
        }
        
        protected void clearMatrix()
        {
            Array.Clear(Matrix, 0, Matrix.Length);
        }
        
        protected void clearVoltages()
        {
            Array.Clear(Voltages, 0, Voltages.Length);
        }


        protected void solveEquations()
        {
            int Row, RowMax;    // Matrix row indexes
            int Col;            // Matrix column indexes
        
            /* ANALOG GAUSSIAN ELIMINATION - this code is std curriculum */

            // 1) Gaussian Elimination part #1.  - Triangulation
            RowMax = Nodes;
            // No pivoting is done, so each diagonal must be nonzero when its row is reached.
            for (Row =1; Row < RowMax; Row++)
            {
                for(Col = Row + 1; Col <= Nodes; Col++)
                     Matrix[Row, Col] /= Matrix[Row, Row];

                Matrix[Row, Row] = 1;

                for (int i = Row + 1; i < Nodes; i++)
                {
                    for (Col = Nodes; Col > Row; Col--)
                        Matrix[i, Col] -= Matrix[i, Row]*Matrix[Row, Col];

                    Matrix[i, Row] = 0;
                }
            }
         

            // 2) Gaussian Elimination part #2: Extract Voltages
            Voltages[0] = 0; 
        
            // Back substitution from the last node down, with ground fixed at 0.
            for (Row = Nodes - 1; Row > 0; Row--)
            {
                Voltages[Row] = Matrix[Row, Nodes];
                for (Col = Nodes - 1; Col > Row; Col--)
                    Voltages[Row] -= Matrix[Row, Col] * Voltages[Col];
            }
        }
    }
}
