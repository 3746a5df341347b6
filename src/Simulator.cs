/*
 * Runs a circuit's event-driven transient simulation and writes the results to a CSV file.
 * Simulate splits the run into eleven passes. Pass 0 resets the queue and the circuit and writes
 * the title line. Each later pass schedules a stop event at its share of StopTime, then alternates
 * circuit calculation with event execution and appends a row whenever reporting is on and an event
 * asks for a sample. The queue and circuit state persist between passes, so pending events carry
 * over, and the last pass writes the row count into the file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Microsoft.Win32;
using P1_Devices;

namespace CircuitSimulator
{
    public class Simulator
    {
        private string _FileName = "C:\\sim_tran.csv";
        private Circuit _Circuit;
        internal Queue Queue;

        private bool flagReportResults;
        private int SimRowCount;

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        public Circuit Circuit
        {
            get
            {
                return _Circuit;
            }
            set
            {
                // The circuit gets a reference back to this simulator, which PolCircuit uses to
                // reach Queue when it schedules events, so assign Circuit before calling Simulate.
                _Circuit = value;
                _Circuit.Sim = this;
            }
        }

        public Simulator()
        {
            Queue = new Queue();
            flagReportResults = false;
        }

        public void Simulate()
        {
            int progress;

            for (progress = 0; progress <= 100; progress += 10)
            {
                Simulate(progress);
                I2CDeviceList.updateProgressBar("Simulating...", progress);
            }
            I2CDeviceList.updateProgressBar("Ready",-1);

        }

        private void Simulate(int progress)
        {
            SimResult SimResult = SimResult.CONTINUE;

            // Progress is clamped to 0..100.
            progress = Math.Min(Math.Max(progress, 0), 100);
            if (progress == 0)
            {
                flagReportResults = false;
                SimRowCount = 0;
                Queue.clear();
                Circuit.initCircuit();
                using (StreamWriter sw = new StreamWriter(this.FileName))
                {
                    Circuit.logTitleLine(sw);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(_FileName))
                {
                    // At progress 30 the stop time is 0.3 × StopTime. The circuit is advanced to
                    // each event's time before that event runs.
                    Queue.addEvent(progress * 0.01 * Circuit.StopTime, new EventCallBack(this.cbSimStop));
                    while (SimResult != SimResult.FINISHED)
                    {
                        Circuit.Calculate(Queue.getTimeOfNextEvent());
                        SimResult = Queue.execNextEvent();

                        // Rows are logged only after cbStartReport has set the flag, and its own
                        // STORESAMPLE result logs the first row.
                        if (flagReportResults && (SimResult == SimResult.STORESAMPLE))
                        {
                            Circuit.logResultLine(sw);
                            SimRowCount++;
                        }
                    }
                }
                if (progress == 100)
                {
                    // We need to write the correct number of rows so PLECS can allocate memory
                    writeRowCounter(_FileName);
                }
            }
        }

        private void writeRowCounter(string FileName)
        {
            using (Stream myStream = new FileStream(FileName, FileMode.Open))
            {
                // The count is left-aligned and space-padded to 24 characters and written over
                // bytes 6 to 29 of the file. For example, 1234 becomes "1234" followed by 20
                // spaces.
                string SimRowCountStr = SimRowCount.ToString("0").PadRight(24,' ');
                byte[] SimRowCountBytes = new byte[24];
                CharEnumerator t = SimRowCountStr.GetEnumerator();
                t.Reset();
                for (int k = 0; k < 24; k++)
                {
                    t.MoveNext();
                    SimRowCountBytes[k] = (byte)t.Current;
                }
                myStream.Seek(6, SeekOrigin.Begin);
                myStream.Write(SimRowCountBytes, 0, 24);
                myStream.Close();
            }


        }

        internal SimResult cbSimStop(double time)
        {
            return SimResult.FINISHED;
        }

        internal SimResult cbStartReport(double time)
        {
            // From this point on, every event that returns STORESAMPLE adds a row to the file.
            flagReportResults = true;
            return SimResult.STORESAMPLE;
        }
    }
}
