// Stand-in for the IDE's breakpoint manager: the project file's breakpoints and those created through it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace ElreVia.Host
{
  public class BreakpointManager : IBPManager7
  {
    readonly List<Breakpoint> breakpoints = new List<Breakpoint>();

    public BreakpointManager(ProjectFile project)
    {
      foreach (var app in project.Applications)
        foreach (var bp in app.Breakpoints)
        {
          var sig = app.Signatures.FirstOrDefault(s => s.Name.Equals(bp.Pou, StringComparison.OrdinalIgnoreCase))
            ?? app.Signatures.FirstOrDefault(s => s.Id == app.Pous.FirstOrDefault(p => p.Name == bp.Pou)?.Signature);
          // Breakpoints read from the project file are marked set without raising BreakpointSet,
          // and they get no instance paths, so IsEnabledForInstance holds for every instance while
          // they are enabled.
          breakpoints.Add(new Breakpoint(app.Guid, HostSession.ProjectHandle, sig?.ObjectGuid ?? Guid.Empty, bp.Position, null)
            { IsSet = true, IsEnabled = bp.Enabled });
        }
    }

    Breakpoint Add(Guid app, int handle, Guid obj, long position, IEnumerable<string> instancePaths, string[] tasks,
      HitCountCondition condition, int hitCount, bool watchpoint = false, string stCondition = null, string code = null, string log = null)
    {
      var bp = new Breakpoint(app, handle, obj, position, instancePaths)
      {
        Tasks = tasks, HitCountCondition = condition, HitCount = hitCount, Watchpoint = watchpoint, Condition = stCondition,
        CodeToExecute = code, LogMessageFormat = log, IsEnabled = true,
      };
      breakpoints.Add(bp);
      return bp;
    }

    static string[] Paths(string path) => path == null ? null : new[] { path };

    public IBP CreateBreakpoint(Guid app, int handle, Guid obj, long position, string instancePath, string[] tasks, HitCountCondition condition, int hitCount) =>
      Add(app, handle, obj, position, Paths(instancePath), tasks, condition, hitCount);
    public IBP2 CreateBreakpoint(Guid app, int handle, Guid obj, long position, string instancePath, string[] tasks, HitCountCondition condition, int hitCount, bool watchpoint) =>
      Add(app, handle, obj, position, Paths(instancePath), tasks, condition, hitCount, watchpoint);
    public IBP3 CreateBreakpoint(Guid app, int handle, Guid obj, long position, string instancePath, string[] tasks, HitCountCondition condition, int hitCount, bool watchpoint,
      string stCondition) => Add(app, handle, obj, position, Paths(instancePath), tasks, condition, hitCount, watchpoint, stCondition);
    public IBP4 CreateBreakpoint(Guid app, int handle, Guid obj, long position, string instancePath, string[] tasks, HitCountCondition condition, int hitCount, bool watchpoint,
      string stCondition, string code, string log) => Add(app, handle, obj, position, Paths(instancePath), tasks, condition, hitCount, watchpoint, stCondition, code, log);
    public IBP6 CreateBreakpoint(Guid app, int handle, Guid obj, long position, IEnumerable<string> instancePaths, string[] tasks, HitCountCondition condition, int hitCount,
      bool watchpoint, string stCondition, string code, string log) => Add(app, handle, obj, position, instancePaths, tasks, condition, hitCount, watchpoint, stCondition, code, log);

    /// <summary>
    /// In this stub, setting only records the breakpoint if it is new, marks it set and raises
    /// BreakpointSet, and the result is always true.
    /// </summary>
    public bool SetBreakpoint(IBP bp)
    {
      var b = (Breakpoint)bp;
      if (!breakpoints.Contains(b))
        breakpoints.Add(b);
      b.IsSet = true;
      BreakpointSet?.Invoke(this, new BPEventArgs(b));
      return true;
    }

    public void ClearBreakpoint(IBP bp)
    {
      var b = (Breakpoint)bp;
      breakpoints.Remove(b);
      b.IsSet = false;
      BreakpointCleared?.Invoke(this, new BPEventArgs(b));
    }

    public bool EnableBreakpoint(IBP bp) { Change(bp, true); return true; }
    public void DisableBreakpoint(IBP bp) => Change(bp, false);
    void Change(IBP bp, bool enabled)
    {
      ((Breakpoint)bp).IsEnabled = enabled;
      BreakpointChanged?.Invoke(this, new BPEventArgs(bp));
    }

    public IBP[] GetBreakpoints() => breakpoints.ToArray<IBP>();
    public IBP[] GetBreakpoints(Guid app) => breakpoints.Where(b => b.ApplicationGuid == app).ToArray<IBP>();
    public IBP[] GetBreakpoints(Guid app, int handle, Guid obj) =>
      breakpoints.Where(b => b.ApplicationGuid == app && b.ProjectHandle == handle && b.ObjectGuid == obj).ToArray<IBP>();
    public IBP[] GetBreakpoints(Guid app, int handle, Guid obj, string instancePath) =>
      GetBreakpoints(app, handle, obj).Where(b => instancePath == null || !((Breakpoint)b).InstancePaths.Any() || ((Breakpoint)b).InstancePaths.Contains(instancePath)).ToArray();

    public event BPEventHandler BreakpointSet;
    public event BPEventHandler BreakpointCleared;
    public event BPEventHandler BreakpointChanged;
    /// <summary>
    /// These four events drop their handlers and never fire in this stub, whereas the IDE's
    /// breakpoint manager raises them during online debugging.
    /// </summary>
    public event EventHandler CurrentStatementChanged { add { } remove { } }
    public event EventHandler ActiveExecutionpointsRestored { add { } remove { } }
    public event EventHandler<OnlineEventArgs> ExecutionpointsRestored { add { } remove { } }
    public event EventHandler<OnlineEventArgs> BeforeCheckExecutionpointsRemainActive { add { } remove { } }

    /// <summary>
    /// Positions, stepping, the current statement, hit-count updates, watch variables, the checksum
    /// and data breakpoints all throw NotSupportedException in this stub, where the IDE's manager
    /// serves them.
    /// </summary>
    public bool GetBreakpointPositions(int handle, Guid obj, out long[] positions, out int[] lengths) => throw new NotSupportedException();
    public bool GetBreakpointPositions(Guid app, int handle, Guid obj, out long[] positions, out int[] lengths) => throw new NotSupportedException();
    public bool GetImplicitReturnPosition(int handle, Guid obj, out long position, out int length) => throw new NotSupportedException();
    public bool IsBreakpointPosition(int handle, Guid obj, long position, out long start, out int length) => throw new NotSupportedException();
    public bool IsBreakpointPosition(Guid app, int handle, Guid obj, long position, out long start, out int length) => throw new NotSupportedException();
    public bool CanStepInto(Guid app) => throw new NotSupportedException();
    public bool CanStepOver(Guid app) => throw new NotSupportedException();
    public bool CanStepOut(Guid app) => throw new NotSupportedException();
    public bool CanRunToCursor(Guid app) => throw new NotSupportedException();
    public void StepInto(Guid app) => throw new NotSupportedException();
    public void StepOver(Guid app) => throw new NotSupportedException();
    public void StepOut(Guid app) => throw new NotSupportedException();
    public void RunToCursor(Guid app) => throw new NotSupportedException();
    public bool GetCurrentStatement(Guid app, out int handle, out Guid obj, out long position, out int length, out string instancePath, out string task, out int hitCount) =>
      throw new NotSupportedException();
    public bool GetStatementOnCallstack(Guid app, out int handle, out Guid obj, out long position, out int length, out string instancePath, out string task, out int hitCount,
      out bool onTop) => throw new NotSupportedException();
    public IBPHelper CreateBreakpointHelper() => throw new NotSupportedException();
    public void UpdateBreakpointHitCount(Guid app, ushort area, uint offset, bool reached, bool executed, int hitCount) => throw new NotSupportedException();
    public IVarRef AddWatchVariable(IBP4 bp, string expression) => throw new NotSupportedException();
    public void RemoveWatchVariable(IBP4 bp, string expression) => throw new NotSupportedException();
    public uint GetExecutionpointsCRC(Guid app) => throw new NotSupportedException();
    public IBP5 CreateDataBreakpoint(Guid app, int handle, string data, int dataLength, string[] tasks, HitCountCondition condition, int hitCount, bool watchpoint,
      string stCondition, string code, string log) => throw new NotSupportedException();
  }

  public class Breakpoint : IBP7
  {
    public Breakpoint(Guid app, int handle, Guid obj, long position, IEnumerable<string> instancePaths)
    {
      ApplicationGuid = app; ProjectHandle = handle; ObjectGuid = obj; Position = position; InstancePaths = instancePaths?.ToList() ?? new List<string>();
    }
    public Guid ApplicationGuid { get; }
    public int ProjectHandle { get; }
    public Guid ObjectGuid { get; }
    public long Position { get; }
    public IEnumerable<string> InstancePaths { get; }
    public string InstancePath => InstancePaths.FirstOrDefault();
    public string[] Tasks { get; set; }
    public HitCountCondition HitCountCondition { get; set; }
    public int HitCount { get; set; }
    public bool IsSet { get; set; }
    public bool IsEnabled { get; set; }
    public bool Watchpoint { get; set; }
    public string Condition { get; set; }
    public string CodeToExecute { get; set; }
    public string LogMessageFormat { get; set; }
    public bool IsEnabledForInstance(string instancePath) => IsEnabled && (!InstancePaths.Any() || InstancePaths.Contains(instancePath));

    /// <summary>
    /// The remaining members throw NotSupportedException in this stub, so callers can use only the
    /// identity, position, instance paths and the settable properties above.
    /// </summary>
    public int Length => throw new NotSupportedException();
    public bool IsHit => throw new NotSupportedException();
    public bool IsPending => throw new NotSupportedException();
    public int CurrentHitCount => throw new NotSupportedException();
    public Image BPImage => throw new NotSupportedException();
    public IVarRef AddWatchVariable(string expression) => throw new NotSupportedException();
    public void RemoveWatchVariable(string expression) => throw new NotSupportedException();
    public string[] GetWatchedVariables() => throw new NotSupportedException();
    public ISignature GetSignature() => throw new NotSupportedException();
    public bool Reached => throw new NotSupportedException();
    public bool Executed => throw new NotSupportedException();
    public DateTime LastExecuted => throw new NotSupportedException();
    public string Data => throw new NotSupportedException();
    public int DataLength => throw new NotSupportedException();
    public bool IsDataBreakpoint() => throw new NotSupportedException();
    public bool Visible { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public ICollection<string> Tags => throw new NotSupportedException();
    public bool Locked { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public bool StepIntoBreakpoint { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
  }
}
