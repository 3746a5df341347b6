using System;
using System.IO;
using CircuitSimulator.Components;

namespace CircuitSimulator.DigComponents {
    /// <summary>
    /// DigitalController: Parent class of all controllers.
    /// </summary>
    public abstract class DigComponent {
        /// <summary>
        /// Base logging writes nothing. A controller adds CSV columns only by overriding logLabel
        /// and logResults together, with matching fields in the same order.
        /// </summary>
        protected string _RefDes;
        protected Queue Queue;

        protected DigComponent(String RefDes, Queue Queue) {
            this._RefDes = RefDes;
            this.Queue = Queue;
        }
        //Resets the component at the beginning of the solution.
        internal virtual void Reset() {
        }
        // Label of the component: copies the logging values into the comma separated value (csv) header
        public virtual void logTitle(StreamWriter sw) {
            sw.Write(logLabel(""));
        }
        // Log result of the component to the comma separated value (csv) file.
        public virtual void logResults(StreamWriter sw) {
        }
        public virtual String logLabel(String RefDes_Prefix) {
            String LogLabel = "";
            return LogLabel;
        }
    }
}
