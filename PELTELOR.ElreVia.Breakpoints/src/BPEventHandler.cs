using PELTELOR.ElreVia.Core.Components;
namespace PELTELOR.ElreVia.Breakpoints
{
	[ReleasedDelegate]
	/// <summary>
	/// handles a breakpoint event
	/// </summary>
	/// <param name="sender">the sender is the component, that throws the event</param>
	/// <param name="e">infomation about the event</param>
	public delegate void BPEventHandler(object sender, BPEventArgs e);
}
