/*
 * Declares helpers that turn an IBP into a painted rectangle, an image and display strings, and
 * IBPManager3.CreateBreakpointHelper returns one.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Breakpoints
{
	[ReleasedInterface]
	public interface IBPHelper
	{
		void PaintBreakpoint(IBP bp, Graphics g, Rectangle rect);
		Image GetBreakpointImage(IBP bp);
		string GetPOUName(IBP bp);
		string GetLocationText(IBP bp);
		string GetHitCountConditionText(IBP bp);
		string GetInformation(IBP bp);
	}

	[ReleasedInterface]
	public interface IBPHelper2 : IBPHelper
	{
		/// <summary>
		/// The overload adds the instance path to paint for.
		/// </summary>
		void PaintBreakpoint(IBP bp, string stInstancePath, Graphics g, Rectangle rect);
	}
}
