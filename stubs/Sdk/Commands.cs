// Stand-in for the IDE SDK's command types (PELTELOR.ElreVia.Core.Commands).
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Commands
{
  public interface ICommandCategory
  {
    string Text { get; }
    string Description { get; }
  }

  public interface ICommand
  {
    Guid Category { get; }
    string Name { get; }
    string Description { get; }
    string ToolTipText { get; }
    Icon SmallIcon { get; }
    Icon LargeIcon { get; }
    bool Enabled { get; }
    string[] BatchCommand { get; }
    string[] CreateBatchArguments();
    bool IsVisible(bool bContextMenu);
    void AddedToUI();
    void RemovedFromUI();
  }

  public interface IStandardCommand : ICommand
  {
    void ExecuteBatch(string[] arguments);
  }

  public class BatchCommandException : Exception
  {
    public BatchCommandException(string[] batchCommand, string message) : base(string.Join(" ", batchCommand) + ": " + message) { }
  }

  public class BatchTooManyArgumentsException : BatchCommandException
  {
    public BatchTooManyArgumentsException(string[] batchCommand, int nGiven, int nExpected)
      : base(batchCommand, $"{nGiven} arguments given, {nExpected} expected") { }
  }

  public class BatchInteractiveException : BatchCommandException
  {
    public BatchInteractiveException(string[] batchCommand) : base(batchCommand, "can only be used interactively") { }
  }
}
