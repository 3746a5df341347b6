using System;
using System.Reflection;

namespace CircuitSimulator {
	public static class GenericFunctions {
		public static string getVersion() {
			Assembly Asmbly = Assembly.GetExecutingAssembly();
			AssemblyName Asmblyname = Asmbly.GetName();
			Version Vers = Asmblyname.Version;
			string versStr = Vers.ToString();
			return versStr;
		}
    }
}
