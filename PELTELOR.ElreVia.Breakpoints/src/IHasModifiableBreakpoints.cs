/*
 * Declares two hooks: one maps a requested breakpoint position, and one selects a range.
 */
using PELTELOR.ElreVia.Core.Components;
namespace PELTELOR.ElreVia.Breakpoints
{
	[ReleasedInterface]
	public interface IHasModifiableBreakpoints
	{
		long ModifyPositionForBreakpoint(long nPosition);
		void SelectPositionForBreakpoint(long nPosition, int nLength);
	}
}
