// Stand-in for the IDE's online manager and the controller: a simulated device per application whose memory is filled at login.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace ElreVia.Host
{
  public class OnlineManager : IOnlineManager
  {
    readonly Dictionary<Guid, OnlineApplication> _applications;

    public OnlineManager(ProjectFile project, LanguageModel lm)
    {
      _applications = project.Applications.ToDictionary(a => a.Guid, a => new OnlineApplication(a, lm.Context(a.Guid)));
    }

    /// <summary>One object per application, also while logged out; null for an unknown application.</summary>
    public IOnlineApplication GetApplication(Guid applicationGuid) => _applications.TryGetValue(applicationGuid, out var app) ? app : null;

    public void Login(Guid app)
    {
      _applications[app].Load();
      Raise(app, AfterApplicationLogin);
    }

    public void Logout(Guid app)
    {
      _applications[app].Memory = null;
      Raise(app, AfterApplicationLogout);
    }

    void Raise(Guid app, EventHandler<OnlineEventArgs> after)
    {
      ApplicationStateChanged?.Invoke(this, new OnlineEventArgs(app));
      after?.Invoke(this, new OnlineEventArgs(app));
    }

    public event ApplicationStateChangedEventHandler ApplicationStateChanged;
    public event EventHandler<OnlineEventArgs> AfterApplicationLogin;
    public event EventHandler<OnlineEventArgs> AfterApplicationLogout;

    /// <summary>The simulated controller does not step, so the position never changes.</summary>
    public event CurrentPositionChangedEventHandler CurrentPositionChanged { add { } remove { } }
  }

  /// <summary>An application on the simulated controller; it is also its device.</summary>
  public class OnlineApplication : IOnlineApplication, IOnlineDevice19
  {
    const int AreaAddressTag = 20, ErrorTag = 0xFF7F;
    readonly AppInfo _app;
    readonly CompileContext _ctx;
    /// <summary>The memory per area index; null while logged out.</summary>
    internal Dictionary<int, byte[]> Memory;

    public OnlineApplication(AppInfo app, CompileContext ctx) { _app = app; _ctx = ctx; }

    /// <summary>Downloads: the POUs' code with the relocations applied (the pointer at a relocation holds an offset in the
    /// relocation's area; the area's start is added), the initial values of the absolute variables, then the Poke bytes.</summary>
    internal void Load()
    {
      var memory = _app.Areas.ToDictionary(a => a.Index, a => new byte[a.Size]);
      foreach (var pou in _app.Pous.Where(p => memory.ContainsKey(p.Area)))
      {
        var code = (byte[])pou.Code.Clone();
        foreach (var relocation in pou.Relocations)
        {
          var offset = CType.Read(code, relocation.Item2, _app.PointerSize, _ctx.ByteOrder);
          CType.Write(code, relocation.Item2, _app.PointerSize, Start(relocation.Item1) + offset, _ctx.ByteOrder);
        }
        Copy(code, memory[pou.Area], pou.Offset);
      }
      foreach (var v in _ctx.Signatures.SelectMany(s => s.Vars).Where(v => memory.ContainsKey(v.Info.Area)))
      {
        var value = _ctx.InitialValue(v.Compiled, v.Info.Init, _ctx.ByteOrder);
        if (value != null)
          Copy(value, memory[v.Info.Area], v.Info.Offset);
      }
      foreach (var poke in _app.Pokes.Where(p => memory.ContainsKey(p.Area)))
        Copy(poke.Bytes, memory[poke.Area], poke.Offset);
      Memory = memory;
    }

    static void Copy(byte[] source, byte[] area, int offset) => Array.Copy(source, 0, area, offset, Math.Max(0, Math.Min(source.Length, area.Length - offset)));

    ulong Start(int area) => _app.Areas.First(a => a.Index == area).Start;

    public Guid ApplicationGuid => _app.Guid;
    public bool IsLoggedIn => Memory != null;
    public int ApplicationSessionId => _app.SessionId;
    public IOnlineDevice OnlineDevice => this;

    /// <summary>Reads the bytes at the expression's absolute address at once (up to the area's end); Invalid where there are none.</summary>
    public void AddMonitoringExpression(IMonitoringExpression expression)
    {
      var address = expression.VarRef?.AddressInfo as IAbsoluteAddressInfo;
      byte[] area = null;
      if (address == null || Memory == null || !Memory.TryGetValue(address.Area, out area) || address.Offset < 0 || address.Offset >= area.Length || address.Size < 0)
      {
        expression.State = VarRefState.Invalid;
        return;
      }
      var raw = new byte[Math.Min(address.Size, area.Length - address.Offset)];
      Array.Copy(area, address.Offset, raw, 0, raw.Length);
      expression.RawValue = raw;
    }

    public void RemoveMonitoringExpression(IMonitoringExpression expression) { }

    /// <summary>Writes the prepared byte of each reference at its absolute address.</summary>
    public void WriteVariables(IOnlineVarRef[] varRefs)
    {
      foreach (var expression in varRefs.OfType<IOnlineVarRef4>().Select(r => r.GetMonitoringExpression()).Where(e => e != null))
        if (expression.VarRef?.AddressInfo is IAbsoluteAddressInfo address && expression.PreparedValue is byte value && Memory != null
            && Memory.TryGetValue(address.Area, out var area) && address.Offset >= 0 && address.Offset < area.Length)
          area[address.Offset] = value;
    }

    public ITaggedServiceWriter CreateService(long serviceGroup, int command) => new Service(serviceGroup, command);

    /// <summary>Answers the area-address service (group 2, command 56, tags 17 session id and 19 area) with the area's start
    /// (tag 20); anything else, another session or an unknown area with the error tag.</summary>
    public IEnumerable<IServiceTagReader> ExecuteService(ITaggedServiceWriter service)
    {
      var s = service as Service;
      var area = s != null && s.Group == 2 && s.Command == 56 && IsLoggedIn && s.Tags.TryGetValue(17, out var session) && session == _app.SessionId
        && s.Tags.TryGetValue(19, out var index) ? _app.Areas.FirstOrDefault(a => a.Index == index) : null;
      return new[] { area == null ? new Reply(ErrorTag, 0) : new Reply(AreaAddressTag, area.Start) };
    }

    /// <summary>The device offers the memory view's area access (the "logger" property the plug-in asks for).</summary>
    public bool HasProperty(TargetProperties property) => property == TargetProperties.ProgramLogging;

    public DeviceOperatingMode OperatingMode => DeviceOperatingMode.Operational;

    public bool SendEchoService(bool bMaxPayload, out TimeSpan responseTime, out int maxPayloadSize)
    {
      responseTime = TimeSpan.Zero;
      maxPayloadSize = _app.Payload;
      return true;
    }

    /// <summary>A service request; AddDataTag returns the request itself, whose Write sets the value of the tag last added.</summary>
    class Service : ITaggedServiceWriter, IDataTagWriter
    {
      internal readonly long Group;
      internal readonly int Command;
      internal readonly Dictionary<int, int> Tags = new Dictionary<int, int>();
      int _tag;

      public Service(long group, int command) { Group = group; Command = command; }

      public IDataTagWriter AddDataTag(int tagId, ContentAlignment alignment)
      {
        _tag = tagId;
        return this;
      }

      public void Write(int value) => Tags[_tag] = value;
    }

    class Reply : IServiceTagReader
    {
      readonly ulong _value;
      public Reply(long tag, ulong value) { TagId = tag; _value = value; }
      public long TagId { get; }
      public uint ReadUInt() => (uint)_value;
      public ulong ReadULong() => _value;
    }
  }
}
