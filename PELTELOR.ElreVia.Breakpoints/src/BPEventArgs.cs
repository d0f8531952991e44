using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Breakpoints
{
	[ReleasedClass]
	/// <summary>
	/// Event arguments for breakpoints events <see cref="BPEventHandler"/>
	/// </summary>
	public class BPEventArgs : EventArgs
	{
		private IBP _breakpoint;

		/// <summary>
		/// Initializes a new instance of the BPEventArgs class
		/// </summary>
		/// <param name="breakpoint">Breakpoint</param>
		public BPEventArgs(IBP breakpoint)
		{
			_breakpoint = breakpoint;
		}

		/// <summary>
		/// Handle to the breakpoint
		/// </summary>
		public IBP Breakpoint
		{
			get { return _breakpoint; }
		}

	}
}
