// Stand-in for the IDE SDK's view types (PELTELOR.ElreVia.Core.Views).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
  [Flags]
  public enum DockingPosition { Float = 1, Document = 2, Tabbed = 4, Left = 8, Right = 16, Top = 32, Bottom = 64 }

  public interface IView
  {
    Control Control { get; }
    Control[] Panes { get; }
    string Caption { get; }
    string Description { get; }
    Icon SmallIcon { get; }
    Icon LargeIcon { get; }
    DockingPosition DefaultDockingPosition { get; }
    DockingPosition PossibleDockingPositions { get; }
  }

  public interface IViewFactory
  {
    string Name { get; }
    string Description { get; }
    Icon SmallIcon { get; }
    Icon LargeIcon { get; }
    IView Create();
  }

  /// <summary>Marks a view that is closed, not hidden, when its window closes.</summary>
  public interface ICloseViewOnClose { }
}
