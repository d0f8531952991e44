// Stand-in for the IDE SDK's message types (PELTELOR.ElreVia.Core.Messages).
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Messages
{
  public enum Severity { FATALERROR, ERROR, WARNING, INFORMATION, TEXT }

  public delegate void MessageDetailsHandler(IMessage message, object data);

  public interface IMessageCategory
  {
    string Text { get; }
    Icon Icon { get; }
  }

  public interface IMessage
  {
    int ProjectHandle { get; }
    Guid ObjectGuid { get; }
    long Position { get; }
    short PositionOffset { get; }
    short Length { get; }
    Severity Severity { get; }
    string Text { get; }
  }

  public interface IMessage2 : IMessage
  {
    string Prefix { get; }
    uint? Number { get; }
  }

  public interface IMessage3 : IMessage2
  {
    Icon Icon { get; }
    Color FontColor { get; }
  }

  public interface IMessage4 : IMessage3
  {
    MessageDetailsHandler DetailsHandler { get; }
    object DetailsHandlerData { get; }
  }

  /// <summary>A message that does something of its own when it is activated in the message view.</summary>
  public interface IMessageWithCustomActivationMethod
  {
    void Activate();
  }

  public interface IMessageStorage
  {
    void AddMessage(IMessageCategory category, IMessage message);
    void ClearMessages(IMessageCategory category);
  }

  public interface IMessageServiceWithKeys
  {
    void Error(string stMessage, string stKey);
  }
}
