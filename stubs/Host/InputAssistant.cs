// Stand-in for the IDE's input assistant: a dialog listing the application's variables.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;

namespace ElreVia.Host
{
  [TypeGuid("{d2f02edb-8505-46aa-a9fa-c12b12910f74}")]
  public class InputAssistantService : IInputAssistantService
  {
    /// <summary>
    /// This stub ignores the categories, filter, context, arguments and project handle, and the
    /// list always shows the application's variable expressions.
    /// </summary>
    public string Invoke(IInputAssistantCategory[] categories, string initialText, string filter, IWin32Window owner,
      object context, object arguments, int projectHandle, Guid applicationGuid)
    {
      using (var form = new Form { Text = "Input Assistant", ClientSize = new Size(400, 360), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false })
      {
        var list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        list.Items.AddRange(HostSession.Current.LanguageModel.GetVariableExpressions(applicationGuid).Cast<object>().ToArray());
        if (initialText != null)
          list.SelectedItem = initialText;
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
        var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        buttons.Controls.AddRange(new Control[] { ok, cancel });
        list.DoubleClick += (s, e) => { if (list.SelectedItem != null) form.DialogResult = DialogResult.OK; };
        form.Controls.AddRange(new Control[] { list, buttons });
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        return form.ShowDialog(owner ?? HostSession.Current.MainWindow) == DialogResult.OK ? list.SelectedItem as string : null;
      }
    }
  }

  [TypeGuid("{5e0439ce-2cca-4606-abdd-05a9527695a2}")]
  public class WatchVariablesCategory : IWatchVariablesInputAssistantCategory
  {
    public string Name => "Watch variables";
  }
}
