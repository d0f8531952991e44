// Stand-in for the IDE's main window: command menus, an Online menu, the view tabs and the message view.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;

namespace ElreVia.Host
{
  public class MainWindow : Form
  {
    readonly HostSession session;
    public TabControl Tabs { get; } = new TabControl { Dock = DockStyle.Fill };
    public ListView MessageList { get; } = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true };
    public MenuStrip MenuBar { get; } = new MenuStrip { ShowItemToolTips = true };

    public MainWindow(HostSession session)
    {
      this.session = session;
      Text = "ElreVia Host - " + session.Project.Name;
      ClientSize = new Size(1100, 760);
      foreach (var group in session.CommandManager.Commands.GroupBy(c => c.Category))
      {
        var menu = new ToolStripMenuItem(session.Category(group.Key)?.Text ?? group.Key.ToString());
        foreach (var command in group)
        {
          menu.DropDownItems.Add(new ToolStripMenuItem(command.Name, command.SmallIcon?.ToBitmap(), (s, e) => Run(() => command.ExecuteBatch(command.CreateBatchArguments())))
            { ToolTipText = command.ToolTipText, Tag = command });
          command.AddedToUI();
        }
        menu.DropDownOpening += (s, e) =>
        {
          foreach (ToolStripItem item in menu.DropDownItems)
          {
            var command = (ICommand)item.Tag;
            item.Enabled = command.Enabled;
            item.Visible = command.IsVisible(false);
          }
        };
        MenuBar.Items.Add(menu);
      }
      var online = new ToolStripMenuItem("Online");
      online.DropDownItems.Add("Login", null, (s, e) => Run(session.Login));
      online.DropDownItems.Add("Logout", null, (s, e) => Run(session.Logout));
      MenuBar.Items.Add(online);

      foreach (var column in new[] { "Category", "Severity", "Number", "Text" })
        MessageList.Columns.Add(column, column == "Text" ? 700 : 110);
      MessageList.ItemActivate += (s, e) =>
      {
        if (MessageList.SelectedItems.Count > 0 && MessageList.SelectedItems[0].Tag is IMessageWithCustomActivationMethod m)
          Run(m.Activate);
      };
      Refill();
      session.MessageStorage.Added += AddMessage;
      session.MessageStorage.Cleared += category => Refill();

      var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
      split.Panel1.Controls.Add(Tabs);
      split.Panel2.Controls.Add(MessageList);
      Controls.Add(split);
      Controls.Add(MenuBar);
      MainMenuStrip = MenuBar;
      Load += (s, e) => split.SplitterDistance = split.Height - 180;
    }

    void Refill()
    {
      MessageList.Items.Clear();
      foreach (var m in session.MessageStorage.Messages)
        AddMessage(m.Category, m.Message);
    }

    void AddMessage(IMessageCategory category, IMessage message) =>
      MessageList.Items.Add(new ListViewItem(MessageStore.Columns(category, message)) { Tag = message }).EnsureVisible();

    /// <summary>Runs an action of the menu or message view; an exception shows in a message box.</summary>
    void Run(Action action)
    {
      try
      {
        action();
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, ex.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
