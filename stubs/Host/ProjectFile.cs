// Stand-in for the IDE's project: the plain XML project file that the host reads at start. It holds
// the device with its target settings and, per application, the compile information that the
// compiler would keep (areas, segments, signatures, variables, compiled POUs) and the breakpoints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElreVia.Host
{
  public class ProjectFile
  {
    public string Path;
    public string Name;
    public DeviceInfo Device;
    public List<AppInfo> Applications = new List<AppInfo>();

    public static ProjectFile Load(string path)
    {
      var root = XDocument.Load(path).Root;
      var dev = root.Element("Device");
      var device = new DeviceInfo
      {
        Name = Str(dev, "name", "Device"), Guid = Guid.Parse(Str(dev, "guid", Guid.NewGuid().ToString())),
        Type = Int(dev, "type", 4096), Id = Str(dev, "id", "0000 0001"), Version = Str(dev, "version", "1.0.0.0"),
        Settings = dev.Elements("Setting").ToDictionary(s => Str(s, "path", ""), s => Str(s, "value", "")),
      };
      var project = new ProjectFile { Path = path, Name = Str(root, "name", "Project"), Device = device };
      foreach (var a in dev.Elements("Application"))
        project.Applications.Add(AppInfo.Parse(a));
      return project;
    }

    internal static string Str(XElement e, string name, string fallback) => (string)e.Attribute(name) ?? fallback;
    internal static bool Bool(XElement e, string name, bool fallback) => e.Attribute(name) == null ? fallback : bool.Parse((string)e.Attribute(name));

    /// <summary>Reads a decimal, 0x… or 16#… number.</summary>
    internal static long Int(XElement e, string name, long fallback)
    {
      var s = (string)e.Attribute(name);
      return string.IsNullOrEmpty(s) ? fallback : ParseNumber(s);
    }

    internal static long ParseNumber(string s)
    {
      s = s.Trim();
      if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || s.StartsWith("16#"))
        return (long)ulong.Parse(s.Substring(s[0] == '0' ? 2 : 3).Replace("_", ""), NumberStyles.HexNumber);
      return long.Parse(s, CultureInfo.InvariantCulture);
    }

    internal static byte[] Bytes(string hex) =>
      (hex ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();

    internal static Dictionary<string, string> Attributes(XElement e) =>
      e.Elements("Attribute").ToDictionary(a => Str(a, "name", ""), a => Str(a, "value", ""));
  }

  public class DeviceInfo
  {
    public string Name;
    public Guid Guid;
    public long Type;
    public string Id;
    public string Version;
    public Dictionary<string, string> Settings;
  }

  public class AppInfo
  {
    public string Name;
    public Guid Guid;
    public bool Active;
    public bool UpToDate;
    public int PointerSize;
    public bool Motorola;
    public int SessionId;
    public int Payload;
    public List<AreaInfo> Areas = new List<AreaInfo>();
    public List<SegmentInfo> Segments = new List<SegmentInfo>();
    public List<SignatureInfo> Signatures = new List<SignatureInfo>();
    public List<PouInfo> Pous = new List<PouInfo>();
    public List<BreakpointInfo> Breakpoints = new List<BreakpointInfo>();
    public List<PokeInfo> Pokes = new List<PokeInfo>();

    internal static AppInfo Parse(XElement a)
    {
      var app = new AppInfo
      {
        Name = ProjectFile.Str(a, "name", "Application"), Guid = Guid.Parse(ProjectFile.Str(a, "guid", Guid.NewGuid().ToString())),
        Active = ProjectFile.Bool(a, "active", false), UpToDate = ProjectFile.Bool(a, "upToDate", true),
        PointerSize = (int)ProjectFile.Int(a, "pointerSize", 4), Motorola = ProjectFile.Str(a, "byteOrder", "Intel") == "Motorola",
        SessionId = (int)ProjectFile.Int(a, "sessionId", 1), Payload = (int)ProjectFile.Int(a, "payload", 1024),
      };
      foreach (var e in a.Elements("Area"))
        app.Areas.Add(new AreaInfo
        {
          Index = (int)ProjectFile.Int(e, "index", 0), Size = (int)ProjectFile.Int(e, "size", 0), Start = (ulong)ProjectFile.Int(e, "start", 0),
          Flags = ProjectFile.Str(e, "flags", "None"), DownloadSize = ProjectFile.Int(e, "downloadSize", -1),
        });
      foreach (var e in a.Elements("Segment"))
        app.Segments.Add(new SegmentInfo
        {
          Area = (int)ProjectFile.Int(e, "area", 0), Address = ProjectFile.Int(e, "address", 0), Size = ProjectFile.Int(e, "size", 0),
          Allocated = ProjectFile.Int(e, "allocated", 0), MaxContiguous = ProjectFile.Int(e, "maxContiguous", 0), Flags = ProjectFile.Str(e, "flags", "None"),
          Gaps = e.Elements("Gap").Select(g => Tuple.Create(ProjectFile.Int(g, "offset", 0), ProjectFile.Int(g, "size", 0))).ToList(),
        });
      foreach (var e in a.Elements("Signature"))
        app.Signatures.Add(new SignatureInfo
        {
          Id = (int)ProjectFile.Int(e, "id", 0), Name = ProjectFile.Str(e, "name", ""), Kind = ProjectFile.Str(e, "kind", "Program"),
          ObjectGuid = Guid.Parse(ProjectFile.Str(e, "objectGuid", Guid.Empty.ToString())), Base = (int)ProjectFile.Int(e, "base", -1),
          Parent = (int)ProjectFile.Int(e, "parent", -1), BaseType = ProjectFile.Str(e, "type", "INT"),
          Interfaces = ProjectFile.Str(e, "interfaces", "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray(),
          Library = ProjectFile.Str(e, "library", ""), Hidden = ProjectFile.Bool(e, "hidden", false), Size = (int)ProjectFile.Int(e, "size", -1),
          Flags = ProjectFile.Str(e, "flags", ""),
          Attributes = ProjectFile.Attributes(e),
          Vars = e.Elements("Var").Select((v, i) => new VarInfo
          {
            Id = (int)ProjectFile.Int(v, "id", i), Name = ProjectFile.Str(v, "name", ""), Type = ProjectFile.Str(v, "type", "INT"),
            Area = (int)ProjectFile.Int(v, "area", -1), Offset = (int)ProjectFile.Int(v, "offset", 0), Init = (string)v.Attribute("init"),
            Constant = ProjectFile.Bool(v, "constant", false), Temp = ProjectFile.Bool(v, "temp", false), Hidden = ProjectFile.Bool(v, "hidden", false),
            Attributes = ProjectFile.Attributes(v),
          }).ToList(),
        });
      foreach (var e in a.Elements("Pou"))
        app.Pous.Add(new PouInfo
        {
          Signature = (int)ProjectFile.Int(e, "signature", 0), Name = ProjectFile.Str(e, "name", ""), Area = (int)ProjectFile.Int(e, "area", -1),
          Offset = (int)ProjectFile.Int(e, "offset", 0), Code = ProjectFile.Bytes((string)e.Attribute("code")), Absolute = ProjectFile.Bool(e, "absolute", false),
          Relocations = e.Elements("Relocation").Select(r => Tuple.Create((int)ProjectFile.Int(r, "area", 0), (int)ProjectFile.Int(r, "offset", 0))).ToList(),
        });
      foreach (var e in a.Elements("Breakpoint"))
        app.Breakpoints.Add(new BreakpointInfo { Pou = ProjectFile.Str(e, "pou", ""), Position = ProjectFile.Int(e, "position", 0), Enabled = ProjectFile.Bool(e, "enabled", true) });
      foreach (var e in a.Elements("Poke"))
        app.Pokes.Add(new PokeInfo { Area = (int)ProjectFile.Int(e, "area", 0), Offset = (int)ProjectFile.Int(e, "offset", 0), Bytes = ProjectFile.Bytes((string)e.Attribute("bytes")) });
      return app;
    }
  }

  public class AreaInfo { public int Index; public int Size; public ulong Start; public string Flags; public long DownloadSize; }

  public class SegmentInfo { public int Area; public long Address; public long Size; public long Allocated; public long MaxContiguous; public string Flags; public List<Tuple<long, long>> Gaps; }

  /// <summary>Kind: Program, Function, Fb, Method, Interface, Struct, Enum, Gvl, Union, Alias. Flags: further SignatureFlag names (Interface, Macro).</summary>
  public class SignatureInfo
  {
    public int Id; public string Name; public string Kind; public Guid ObjectGuid; public int Base; public int Parent; public int[] Interfaces;
    public string BaseType; public string Library; public bool Hidden; public int Size; public string Flags; public Dictionary<string, string> Attributes; public List<VarInfo> Vars;
  }

  /// <summary>Area -1: the offset is relative to the instance. Init: a literal, an enum value's name, @area:offset for an address,
  /// @pou:signatureId for the code address of a compiled POU; for an array the elements' values separated by commas.</summary>
  public class VarInfo
  {
    public int Id; public string Name; public string Type; public int Area; public int Offset; public string Init;
    public bool Constant; public bool Temp; public bool Hidden; public Dictionary<string, string> Attributes;
  }

  /// <summary>Code: hex bytes; each relocation is (area, offset in the code) of a pointer that holds an offset in that area.</summary>
  public class PouInfo { public int Signature; public string Name; public int Area; public int Offset; public byte[] Code; public bool Absolute; public List<Tuple<int, int>> Relocations; }

  public class BreakpointInfo { public string Pou; public long Position; public bool Enabled; }

  /// <summary>Bytes that the controller holds at area:offset after login, whatever the compile information says.</summary>
  public class PokeInfo { public int Area; public int Offset; public byte[] Bytes; }
}
