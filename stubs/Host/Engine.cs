// Stand-in for the IDE's engine: the project, the frame that shows views, the commands, resources and progress.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;

namespace ElreVia.Host
{
  public class Engine : IEngine, IResourceManager
  {
    readonly HostSession session;
    public Engine(HostSession session) { this.session = session; Projects = new ProjectManager(new HostProject(session)); }
    public IProjectManager Projects { get; }
    public IFrame Frame => session.Frame;
    public ICommandManager CommandManager => session.CommandManager;
    public IResourceManager ResourceManager => this;
    public IProgressCallback StartLengthyOperation() => new Progress(session.MainWindow);

    public string GetString(Type type, string name) =>
      (type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as System.Resources.ResourceManager
        ?? new System.Resources.ResourceManager(type)).GetString(name);
  }

  public class HostProject : IProject
  {
    readonly HostSession session;
    public HostProject(HostSession session) { this.session = session; }
    public int Handle => HostSession.ProjectHandle;
    public string Id => session.Project.Name;
    public Guid ActiveApplication => session.ActiveApplication;
    /// <summary>
    /// Handlers are dropped and the event never fires in this stub, even though ActiveApplication
    /// is read from the session on each access.
    /// </summary>
    public event ProjectChangedEventHandler ActiveApplicationChanged { add { } remove { } }
  }

  public class ProjectManager : IProjectManager
  {
    public ProjectManager(IProject project) { PrimaryProject = project; }
    public IProject PrimaryProject { get; }
    public IProject[] Projects => new[] { PrimaryProject };
    /// <summary>
    /// Only one project exists here, so this event never fires.
    /// </summary>
    public event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched { add { } remove { } }
  }

  public class CommandManager : ICommandManager
  {
    public CommandManager(IList<IStandardCommand> commands) { Commands = commands; }
    public IList<IStandardCommand> Commands { get; }
    public IStandardCommand GetBatchCommand(params string[] words) => Commands.FirstOrDefault(c => c.BatchCommand.SequenceEqual(words));
  }

  /// <summary>Shows views in tabs of the main window.</summary>
  public class Frame : IFrame
  {
    readonly HostSession session;
    readonly List<KeyValuePair<Guid, IView>> views = new List<KeyValuePair<Guid, IView>>();
    public Frame(HostSession session) { this.session = session; }
    TabControl Tabs => session.MainWindow.Tabs;

    public IView OpenView(Guid factoryGuid, string instance = null)
    {
      var view = session.Create<IViewFactory>(factoryGuid).Create();
      views.Add(new KeyValuePair<Guid, IView>(factoryGuid, view));
      var page = new TabPage(view.Caption) { Tag = view };
      view.Control.Dock = DockStyle.Fill;
      page.Controls.Add(view.Control);
      Tabs.TabPages.Add(page);
      Tabs.SelectedTab = page;
      return view;
    }

    public IView[] GetViews(Guid factoryGuid) => views.Where(v => v.Key == factoryGuid).Select(v => v.Value).ToArray();

    public IView ActiveView
    {
      get => Tabs.SelectedTab?.Tag as IView;
      set => Tabs.SelectedTab = Tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == value) ?? Tabs.SelectedTab;
    }
  }

  /// <summary>A small progress form with a Cancel button while interactive; nothing in batch use.</summary>
  public class Progress : IProgressCallback
  {
    readonly Form form;
    readonly Label label;
    readonly ProgressBar bar;
    readonly Button cancel;
    bool abortable;

    public Progress(IWin32Window owner)
    {
      // Without an owner window no form is shown, Abortable only stores its value, and Aborting
      // stays false.
      if (owner == null)
        return;
      form = new Form { Text = "Working", ClientSize = new Size(360, 90), FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent };
      label = new Label { Dock = DockStyle.Top, Height = 28 };
      bar = new ProgressBar { Dock = DockStyle.Top };
      cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, Enabled = false };
      cancel.Click += (s, e) => Aborting = true;
      form.Controls.AddRange(new Control[] { cancel, bar, label });
      form.Show(owner);
      Application.DoEvents();
    }

    public bool Abortable
    {
      get => abortable;
      set { abortable = value; if (cancel != null) cancel.Enabled = value; }
    }

    public bool Aborting { get; private set; }

    /// <summary>
    /// This stub ignores the unit, and TaskProgress ignores its info text; the bar is clamped to
    /// the total, which is at least 1.
    /// </summary>
    public void NextTask(string task, int total, string unit)
    {
      if (form == null)
        return;
      label.Text = task;
      bar.Maximum = Math.Max(total, 1);
      bar.Value = 0;
      Application.DoEvents();
    }

    public void TaskProgress(string info, int increment)
    {
      if (form == null)
        return;
      bar.Value = Math.Max(0, Math.Min(bar.Maximum, bar.Value + increment));
      Application.DoEvents();
    }

    public void Finish() => form?.Dispose();
  }
}
