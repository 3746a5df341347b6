/*
 * Returns the executing assembly's version number as text.
 */
using System;
using System.Reflection;

namespace CircuitSimulator {
	public static class GenericFunctions {
		public static string getVersion() {
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
    }
}
