/*
 * A periodic clock whose cbClock callback re-queues itself one Period later and asks the simulator
 * to store a sample. Once a first event is queued, as AnalogCircuit does at StepTime, it keeps
 * ticking for as long as the queue runs.
 */
namespace CircuitSimulator.DigComponents
{

    public class DigClock:DigComponent
    {
        internal double Period;

        /// <summary>
        /// The queue comes from Circuit.Sim, so Sim must exist before the clock is built.
        /// </summary>
        internal DigClock(string RefDes, Circuit Circuit, double Period) : base(RefDes, Circuit.Sim.Queue)
        {
            this.Period = Period;
        }

        /*******************************************************************************/
        /* Event Handling Subroutines                                                  */
        /* These subroutines are called when scheduled events occur                    */
        /*******************************************************************************/
        internal SimResult cbClock(double time)
        {
            Queue.addEvent(time + Period, new EventCallBack(cbClock));
            return SimResult.STORESAMPLE;
        }
    }
}
