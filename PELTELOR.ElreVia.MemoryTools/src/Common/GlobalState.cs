/*
 * Holds process-wide flags as static fields; the class is abstract, so it cannot be instantiated
 * directly.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.MemoryTools.Common
{
	///
	///<summary>
	///Some global state variables can be found here.
	///</summary>
	///
	internal abstract class GlobalState
	{
		protected GlobalState()
		{
		}
		///If the unaccessible symbols should be hidden.
		public static bool hideHiddenSymbols = true;
	}
}
