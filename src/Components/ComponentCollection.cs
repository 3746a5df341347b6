using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace CircuitSimulator.Components {
    /// <summary>
    /// Collection of circuit components.
    /// </summary>
    public class ComponentCollection : IEnumerable {
        /// <summary>
        /// Insertion order is the order of stamping, model updates and logging. Header and data
        /// rows stay aligned only because both walk this list the same way.
        /// </summary>
        private List<Component> Components;

        public IEnumerator GetEnumerator() {
            return Components.GetEnumerator();
        }
        public int Count {
            get {
                return Components.Count;
            }
        }

        public ComponentCollection() {
            // Constructor for ComponentCollection class.
            Components = new List<Component>();
        }
        public Component this[int index] {
            // Method to get a Component give its index in the Collection.
            get {
                // An out-of-range index gives null instead of throwing.
                if (index < 0 || index >= Components.Count) return null;
                return Components[index];
            }
        }
        /// <summary>
        /// A dotted designator such as "U1.Co" matches its first segment here and hands the rest to
        /// that component's own collection. With duplicate designators, the first one added wins.
        /// </summary>
        public Component this[string RefDes] {
            // Method to get a Component given its Reference Designator (RefDes).
            get {
                // Null or empty designators find nothing.
                if (RefDes == null || RefDes == "") return null;

                string[] Components_RefDes = RefDes.Split('.');
                foreach (Component c in Components) {
                    if (c.RefDes == Components_RefDes[0]) {
                        if (Components_RefDes.Length > 1 && c.Components != null) {
                            // This is a subcircuit
                            string c_RefDes = string.Join(".", Components_RefDes, 1, Components_RefDes.Length - 1);
                            return c.Components[c_RefDes];
                        } else {
                            return c;
                        }
                    }
                }
                return null;
            }
        }
        public void Add(Component c) {
            // Method to add a Component to the collection.
            Components.Add(c);
        }
        public void Clear() {
            Components.Clear();
        }
        public void initComponent() {
            // Method to initialize all the components in the collection.
            foreach (Component c in Components) c.initComponent();
        }
        public void updateNodes() {
            // Method to update the node numbering of all the components in the collection.
            foreach (Component c in Components) c.updateNodes();
        }
        public void updateMatrix() {
            // Method to update the Matrix equation of all the components in the collection.
            foreach (Component c in Components) c.updateMatrix();
        }
        public void updateModel() {
            // Method to update the electric status of all the components in the collection.
            foreach (Component c in Components) c.updateModel();
        }
        public virtual void logTitle(StreamWriter sw) {
            // Method to log the Label in the csv header of all components in the collection.
            foreach (Component c in Components) c.logTitle(sw);
        }
        public void logResults(StreamWriter sw) {
            // Method to log the results of the simulation of all components in the collection.
            foreach (Component c in Components) c.logResults(sw);
        }
        public virtual string logLabel(string RefDes_Prefix) {
            // Method to return the label to be logged for a collection of components.
            string LogLabel = "";
            // Every member gets the same prefix; deeper prefixes come from SubCircuit.logLabel.
            foreach (Component c in Components) LogLabel += c.logLabel(RefDes_Prefix);
            return LogLabel;
        }
    }
}
