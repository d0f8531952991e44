// Stand-in for the IDE's start-up: loads a project file, creates the services, loads the plug-in and runs its commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace ElreVia.Host
{
  public static class Program
  {
    /// <summary>`ElreViaHost.exe project` opens the main window; `ElreViaHost.exe project [--login] words… [arguments…]` runs a batch command.</summary>
    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.Error.WriteLine("usage: ElreViaHost.exe <project file> [[--login] <batch words…> [arguments…]]");
        return 2;
      }
      try
      {
        if (args.Length == 1)
        {
          Application.EnableVisualStyles();
          Application.Run(HostSession.Open(args[0], true).MainWindow);
          return 0;
        }
        var rest = args.Skip(1).ToList();
        bool login = rest[0] == "--login";
        if (login)
          rest.RemoveAt(0);
        var session = HostSession.Open(args[0], false);
        foreach (var m in session.MessageStorage.Messages)
          Console.WriteLine(MessageStore.Format(m.Category, m.Message));
        session.MessageStorage.Added += (c, m) => Console.WriteLine(MessageStore.Format(c, m));
        if (login)
          session.Login();
        var command = session.FindCommand(rest, out int used);
        if (command == null)
        {
          Console.WriteLine("unknown command: " + string.Join(" ", rest));
          return 2;
        }
        command.ExecuteBatch(rest.Skip(used).ToArray());
        return 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
        return 1;
      }
    }
  }

  /// <summary>One loaded project with all host services; the plug-in's providers resolve services from Current.</summary>
  public class HostSession
  {
    public const int ProjectHandle = 1;
    public static HostSession Current { get; private set; }

    public ProjectFile Project { get; private set; }
    public bool Interactive { get; private set; }
    public LanguageModel LanguageModel { get; private set; }
    public OnlineManager Online { get; private set; }
    public MessageStore MessageStorage { get; private set; }
    public BreakpointManager BreakpointManager { get; private set; }
    public CommandManager CommandManager { get; private set; }
    public Engine Engine { get; private set; }
    /// <summary>Null when not interactive.</summary>
    public Frame Frame { get; private set; }
    /// <summary>Null when not interactive; the caller shows it.</summary>
    public MainWindow MainWindow { get; private set; }
    public Assembly PlugIn { get; private set; }

    readonly List<object> services = new List<object>();
    readonly Dictionary<Guid, List<Type>> registry = new Dictionary<Guid, List<Type>>();
    readonly Dictionary<Type, object> shared = new Dictionary<Type, object>();

    public static HostSession Open(string projectFile, bool interactive)
    {
      var s = Current = new HostSession { Project = ProjectFile.Load(projectFile), Interactive = interactive };
      s.LanguageModel = new LanguageModel(s.Project);
      s.Online = new OnlineManager(s.Project, s.LanguageModel);
      s.MessageStorage = new MessageStore(interactive);
      s.BreakpointManager = new BreakpointManager(s.Project);
      s.Engine = new Engine(s);
      s.services.AddRange(new object[] { s.Engine, s.LanguageModel, s.Online, s.MessageStorage, s.BreakpointManager,
        new ObjectManager(s.Project), new TargetSettings(s.Project), new OptionStorage() });
      PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton = new HostComponentModel();
      s.PlugIn = Assembly.Load("PELTELOR.ElreVia.MemoryTools");
      foreach (var t in s.PlugIn.GetTypes().Concat(typeof(HostSession).Assembly.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
        foreach (TypeGuidAttribute a in t.GetCustomAttributes(typeof(TypeGuidAttribute), false))
          (s.registry.TryGetValue(a.Guid, out var list) ? list : s.registry[a.Guid] = new List<Type>()).Add(t);
      s.CommandManager = new CommandManager(s.All<IStandardCommand>());
      foreach (var error in s.LanguageModel.CheckAttributes(s.All<IAttributeProvider>()))
        s.MessageStorage.AddMessage(HostMessageCategory.Instance, new HostMessage(Severity.ERROR, error));
      if (interactive)
      {
        s.MainWindow = new MainWindow(s);
        s.Frame = new Frame(s);
      }
      return s;
    }

    /// <summary>The host's one service of type T.</summary>
    public T Get<T>() => services.OfType<T>().FirstOrDefault() is T t ? t : throw new InvalidOperationException("The host has no " + typeof(T).Name);

    /// <summary>A new instance of the class registered under the guid (the first one that is a T).</summary>
    public T Create<T>(Guid typeGuid) =>
      (T)Activator.CreateInstance(Types(typeGuid).First(t => typeof(T).IsAssignableFrom(t)), true);

    public IEnumerable<Type> Types(Guid typeGuid) => registry.TryGetValue(typeGuid, out var list) ? list : Enumerable.Empty<Type>();

    /// <summary>The session's shared instances of every registered class that is a T.</summary>
    public List<T> All<T>() =>
      registry.Values.SelectMany(l => l).Distinct().Where(t => typeof(T).IsAssignableFrom(t)).Select(t => (T)Shared(t)).ToList();

    object Shared(Type t) => shared.TryGetValue(t, out var o) ? o : shared[t] = Activator.CreateInstance(t, true);

    /// <summary>The command category registered under the guid, or null.</summary>
    public ICommandCategory Category(Guid typeGuid) => Types(typeGuid).Where(typeof(ICommandCategory).IsAssignableFrom).Select(t => (ICommandCategory)Shared(t)).FirstOrDefault();

    public Guid ActiveApplication => Project.Applications.FirstOrDefault(a => a.Active)?.Guid ?? Guid.Empty;

    public void Login() => Online.Login(ActiveApplication);

    public void Logout() => Online.Logout(ActiveApplication);

    /// <summary>The command whose batch words are the longest prefix of words; used tells how many words it took.</summary>
    public IStandardCommand FindCommand(IList<string> words, out int used)
    {
      for (used = words.Count; used > 0; used--)
      {
        var command = CommandManager.GetBatchCommand(words.Take(used).ToArray());
        if (command != null)
          return command;
      }
      return null;
    }
  }
}
