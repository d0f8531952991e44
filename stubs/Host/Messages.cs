// Stand-in for the IDE's message view storage and its message service.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;

namespace ElreVia.Host
{
  public class MessageStore : IMessageStorage, IMessageServiceWithKeys
  {
    readonly bool interactive;
    public MessageStore(bool interactive) { this.interactive = interactive; }

    public List<(IMessageCategory Category, IMessage Message)> Messages { get; } = new List<(IMessageCategory, IMessage)>();
    /// <summary>The texts given to Error, in order.</summary>
    public List<string> Errors { get; } = new List<string>();
    public event Action<IMessageCategory, IMessage> Added;
    public event Action<IMessageCategory> Cleared;

    public void AddMessage(IMessageCategory category, IMessage message)
    {
      Messages.Add((category, message));
      Added?.Invoke(category, message);
    }

    public void ClearMessages(IMessageCategory category)
    {
      Messages.RemoveAll(m => Equals(m.Category, category));
      Cleared?.Invoke(category);
    }

    public void Error(string message, string key)
    {
      Errors.Add(message);
      if (interactive)
        MessageBox.Show(message, key, MessageBoxButtons.OK, MessageBoxIcon.Error);
      else
        Console.WriteLine("Error: " + message);
    }

    /// <summary>The message's columns: category text, severity, prefix and number, text on one line.</summary>
    public static string[] Columns(IMessageCategory category, IMessage message) =>
      new[] { category?.Text, message.Severity.ToString(), (message as IMessage2)?.Prefix + (message as IMessage2)?.Number, message.Text?.Replace("\r", "").Replace("\n", " ") };

    public static string Format(IMessageCategory category, IMessage message) => string.Join("\t", Columns(category, message));
  }

  /// <summary>The category of the host's own messages.</summary>
  public class HostMessageCategory : IMessageCategory
  {
    public static readonly HostMessageCategory Instance = new HostMessageCategory();
    public string Text => "Host";
    public Icon Icon => null;
  }

  public class HostMessage : IMessage
  {
    public HostMessage(Severity severity, string text) { Severity = severity; Text = text; }
    public int ProjectHandle => HostSession.ProjectHandle;
    public Guid ObjectGuid => Guid.Empty;
    public long Position => 0;
    public short PositionOffset => 0;
    public short Length => 0;
    public Severity Severity { get; }
    public string Text { get; }
  }
}
