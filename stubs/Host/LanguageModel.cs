// Stand-in for the compiler (the IDE's language model manager): it compiles nothing but serves the compile information of the project file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace ElreVia.Host
{
  public class LanguageModel : ILanguageModelManager29, ILMServiceProvider, ICompileService, ILanguageModelUtilities, IPreCompileUtilities8
  {
    readonly ProjectFile _project;
    readonly Dictionary<Guid, CompileContext> _contexts;

    /// <summary>Throws a FormatException naming the place where the project file holds an unknown type or a wrong initial value.</summary>
    public LanguageModel(ProjectFile project)
    {
      _project = project;
      _contexts = project.Applications.ToDictionary(a => a.Guid, a => new CompileContext(a));
    }

    internal CompileContext Context(Guid application) => _contexts.TryGetValue(application, out var context) ? context : null;

    public ICompileContext GetCompileContext(Guid applicationGuid) => Context(applicationGuid);

    /// <summary>The context of the last download: the stand-in downloads what it has compiled, so it is the compile context.</summary>
    public ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid) => Context(applicationGuid);

    public ILanguageModelBuilder CreateLanguageModelBuilder() => new Builder();

    public object ConvertRaw(byte[] raw, ICompiledType type, Guid applicationGuid, ByteOrder byteOrder) =>
      ((ICompiledType4)type).ConvertRaw(raw, byteOrder, Context(applicationGuid)?.CreateGlobalIScope() as IScope5);

    public IScope CreateScope(ISignature signature, Guid applicationGuid) => new Scope(Context(applicationGuid) ?? ((Signature)signature).Ctx, (Signature)signature);

    /// <summary>
    /// This stub ignores the flags: a signature counts as hidden only by its Hidden flag, and a
    /// null signature is not hidden.
    /// </summary>
    public bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags) => signature != null && signature.GetFlag(SignatureFlag.Hidden);

    /// <summary>
    /// The flags are ignored here too, and hiding comes only from the variable's Hidden setting in
    /// the project file.
    /// </summary>
    public bool IsHiddenVariable(IVariable variable, GUIHidingFlags flags) => ((Variable)variable).Info.Hidden;

    public bool IsHiddenVariable(ISignature signature, IVariable variable, GUIHidingFlags flags) => IsHiddenVariable(variable, flags);

    public bool IsUpToDate(Guid applicationGuid, out bool bModified)
    {
      bModified = false;
      return Context(applicationGuid)?.IsUpToDate(out bModified) ?? false;
    }

    public IPrecompileContext GetPrecompileContextOfSignature(ISignature signature) => new Scope(((Signature)signature).Ctx, (Signature)signature);

    /// <summary>The natural alignment of the type: the size of an elementary type, at least 1.</summary>
    public int GetGranularity(IPrecompileContext precompileContext, ICompiledType type) => (type as CType)?.Alignment(precompileContext as Scope) ?? 1;

    /// <summary>The initial value of the variable in its memory; a constant's value is given by literals, so there are no relocations.</summary>
    public byte[] GetInitializationBlob(IScope5 scope, bool bMotorola, IVariable variable, out IRelocationList2 relocations)
    {
      // In this stub the relocations are always null, so an "@" init is written as the plain
      // absolute address from the project file's area start, and a variable with no init yields
      // zeros of its type's size.
      relocations = null;
      var v = (Variable)variable;
      return v.Sig.Ctx.InitialValue(v.Compiled, v.Info.Init, bMotorola ? ByteOrder.Motorola : ByteOrder.Intel) ?? new byte[v.Compiled.Size(scope)];
    }

    /// <summary>"[device.]application.POU.variable[.member...]": the absolute address of the variable, members as ICompoAddressInfo.</summary>
    public IVarRef GetVarReference(string stExpression)
    {
      var parts = (stExpression ?? "").Split('.').Select(p => p.Trim()).ToList();
      if (parts.Count > 3 && Same(parts[0], _project.Device.Name) && !_contexts.Values.Any(c => Same(c.App.Name, parts[0])))
        parts.RemoveAt(0);
      var context = _contexts.Values.FirstOrDefault(c => Same(c.App.Name, parts[0]));
      var variable = parts.Count < 3 ? null : (context?.GetSignature(parts[1]) as Signature)?.Find(parts[2]);
      if (variable == null || variable.Location.IsRelativ)
        return null;
      IAddressInfo address = new AbsoluteAddress(variable.Info.Area, variable.Info.Offset, variable.Compiled.Size(null));
      var type = variable.Compiled;
      // Members resolve only through user-defined types, so an array index, or a member of any
      // other type, gives null in this stub, whereas the IDE also resolves array elements.
      foreach (var member in parts.Skip(3))
      {
        var m = (type is UserdefType u ? context.Sig(u.SignatureId) : null)?.Find(member);
        if (m == null)
          return null;
        address = new CompoAddress(address, m.Info.Offset);
        type = m.Compiled;
      }
      return new VarRef(context.App.Guid, type, address, variable.Info.Constant);
    }

    /// <summary>
    /// This stub's parser yields only literals, whereas the IDE's parser also reads other ST
    /// expressions.
    /// </summary>
    public IExpression ParseExpression(string stExpression) => Literal.Parse(stExpression);

    public ICompileService CompileService => this;

    /// <summary>The areas as they are downloaded: DownloadSize where the project file gives it, else the area's size.</summary>
    public IDownloadInfo GetDownloadInfo(Guid applicationGuid, bool bOnlineChange, bool bCreateBootProject) =>
      new DownloadInfo((Context(applicationGuid)?.App.Areas ?? new List<AreaInfo>())
        .Select(a => (IArea)new Area(a, a.DownloadSize < 0 ? a.Size : (int)a.DownloadSize)).ToArray());

    public IPreCompileUtilities7 PreCompileUtils => this;

    public string AddDeviceApplicationPrefix(string stExpression) =>
      AddDeviceApplicationPrefix(stExpression, _project.Applications.FirstOrDefault(a => a.Active)?.Guid ?? Guid.Empty);

    /// <summary>
    /// Only the application's name is put before the text, with no device name, and an unknown
    /// application leaves the text unchanged.
    /// </summary>
    public string AddDeviceApplicationPrefix(string stExpression, Guid applicationGuid) =>
      Context(applicationGuid) == null ? stExpression : Context(applicationGuid).App.Name + "." + stExpression;

    /// <summary>Checks the values of the attributes in the project that the providers' checked attributes name, as the compiler
    /// does; one error text per refused value.</summary>
    public IEnumerable<string> CheckAttributes(IEnumerable<IAttributeProvider> providers)
    {
      var attributes = providers.SelectMany(p => p.ProvidedAttributes ?? Enumerable.Empty<IAttribute>()).OfType<ICheckedAttribute>().ToList();
      var errors = new List<string>();
      void Check(Dictionary<string, string> values, AttributeScope scope, Signature signature, Variable variable, string where)
      {
        foreach (var value in values)
          foreach (var attribute in attributes.Where(a => a.Name == value.Key))
            if (!attribute.CheckValue(value.Value, scope, signature, variable, out var error))
              errors.Add($"{where}: {error}");
      }
      foreach (var context in _contexts.Values)
        foreach (var signature in context.Signatures)
        {
          var where = context.App.Name + "." + signature.Name;
          Check(signature.Info.Attributes, AttributeScope.Signature, signature, null, where);
          bool fields = signature.POUType == Operator.Struct || signature.POUType == Operator.Fb || signature.POUType == Operator.Union;
          foreach (var variable in signature.Vars)
            Check(variable.Info.Attributes, fields && variable.Location.IsRelativ ? AttributeScope.Field : AttributeScope.DeclarationVariable,
              signature, variable, where + "." + variable.Name);
        }
      return errors;
    }

    /// <summary>"POU.variable" for every visible variable with an absolute address, for the input assistant.</summary>
    public IEnumerable<string> GetVariableExpressions(Guid app) =>
      Context(app)?.Signatures.Where(s => !s.Info.Hidden)
        .SelectMany(s => s.Vars.Where(v => !v.Location.IsRelativ && !v.Info.Hidden).Select(v => s.Name + "." + v.Name)).ToList()
      ?? new List<string>();

    internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    class Builder : ILanguageModelBuilder5
    {
      public IType CreateSimpleType(TypeClass typeClass) => new CType(null, typeClass);
    }

    class DownloadInfo : IDownloadInfo
    {
      public DownloadInfo(IArea[] areas) { Areas = areas; }
      public IArea[] Areas { get; }
    }
  }

  /// <summary>The compile information of one application; it is also its data manager and code generator.</summary>
  public class CompileContext : ICompileContext21, IDataManager4, ICodeGenerator
  {
    internal readonly AppInfo App;
    internal readonly List<Signature> Signatures;
    readonly Dictionary<int, Signature> _byId = new Dictionary<int, Signature>();
    readonly Dictionary<string, Signature> _byName = new Dictionary<string, Signature>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<int, CompiledPOU> _pous = new Dictionary<int, CompiledPOU>();

    public CompileContext(AppInfo app)
    {
      App = app;
      Signatures = app.Signatures.Select(s => new Signature(this, s)).ToList();
      foreach (var s in Signatures)
      {
        if (_byId.ContainsKey(s.Id) || _byName.ContainsKey(s.Name))
          throw new FormatException($"{app.Name}: signature {s.Id} {s.Name} is declared twice");
        _byId[s.Id] = _byName[s.Name] = s;
      }
      foreach (var p in app.Pous)
      {
        if (p.Relocations.Any(r => r.Item2 < 0 || r.Item2 + app.PointerSize > p.Code.Length || app.Areas.All(a => a.Index != r.Item1)))
          throw new FormatException($"{app.Name}: POU {p.Name}: a relocation lies outside its code or names no area");
        _pous[p.Signature] = new CompiledPOU(this, p);
      }
      foreach (var v in Signatures.SelectMany(s => s.Vars))
        Fail(v, () => v.Compiled = ParseType(v.Info.Type));
      foreach (var v in Signatures.SelectMany(s => s.Vars).Where(v => v.Info.Init != null))
        Fail(v, () => InitialValue(v.Compiled, v.Info.Init, ByteOrder));
    }

    void Fail(Variable v, Action action)
    {
      try { action(); }
      catch (Exception e) { throw new FormatException($"{App.Name}: {v.Sig.Name}.{v.Name}: {e.Message}", e); }
    }

    internal ByteOrder ByteOrder => App.Motorola ? ByteOrder.Motorola : ByteOrder.Intel;
    internal Signature Sig(int id) => _byId.TryGetValue(id, out var s) ? s : null;

    /// <summary>The type that the text names: elementary types, STRING(n), WSTRING(n), POINTER TO t, REFERENCE TO t,
    /// ARRAY[a..b, ...] OF t, subranges like INT(0..10), and structures, function blocks, enums and aliases by signature name.</summary>
    internal CType ParseType(string text)
    {
      var s = text.Trim();
      var upper = s.ToUpperInvariant();
      if (upper.StartsWith("POINTER TO "))
        return new CType(this, TypeClass.T_POINTER, ParseType(s.Substring(11)));
      if (upper.StartsWith("REFERENCE TO "))
        return new CType(this, TypeClass.T_REFERENCE, ParseType(s.Substring(13)));
      var array = Regex.Match(s, @"^ARRAY\s*\[(.+?)\]\s*OF\s+(.+)$", RegexOptions.IgnoreCase);
      if (array.Success)
        return new ArrayType(this, ParseType(array.Groups[2].Value), array.Groups[1].Value.Split(',').Select(Range).ToArray());
      var argument = Regex.Match(s, @"^(\w+)\s*[\(\[]\s*(.+?)\s*[\)\]]$");
      if (argument.Success)
      {
        var type = ParseType(argument.Groups[1].Value);
        if (type.Class == TypeClass.T_STRING || type.Class == TypeClass.T_WSTRING)
        {
          type.Length = int.Parse(argument.Groups[2].Value);
          return type;
        }
        var range = Range(argument.Groups[2].Value);
        return new SubrangeType(this, type, range[0], range[1]);
      }
      if (CType.Scalars.TryGetValue(upper, out var scalar))
        return new CType(this, scalar.Item1);
      var signature = GetSignature(s) as Signature ?? throw new FormatException($"unknown type '{s}'");
      switch (signature.POUType)
      {
        case Operator.Enum: return new EnumType(this, signature.Id, ParseType(signature.Info.BaseType));
        case Operator.Alias: return ParseType(signature.Info.BaseType);
        default: return new UserdefType(this, signature.Id);
      }
    }

    static long[] Range(string text)
    {
      var bounds = text.Split(new[] { ".." }, StringSplitOptions.None);
      if (bounds.Length != 2)
        throw new FormatException($"'{text}' is no range");
      return bounds.Select(ProjectFile.ParseNumber).ToArray();
    }

    /// <summary>The members of an instance: the relative, not temporary variables of the signature and of its bases.</summary>
    internal IEnumerable<Variable> Members(Signature signature)
    {
      for (; signature != null; signature = signature.BaseSignatureId == -1 ? null : Sig(signature.BaseSignatureId))
        foreach (var v in signature.Vars.Where(v => v.Location.IsRelativ && !v.Info.Temp))
          yield return v;
    }

    /// <summary>The size the project file gives, or the end of the last member rounded up to the alignment.</summary>
    internal int SizeOf(int signatureId)
    {
      var signature = Sig(signatureId);
      if (signature.Info.Size >= 0)
        return signature.Info.Size;
      int end = Members(signature).Select(v => v.Info.Offset + v.Compiled.Size(null)).DefaultIfEmpty(0).Max();
      int alignment = AlignmentOf(signatureId);
      return (end + alignment - 1) / alignment * alignment;
    }

    internal int AlignmentOf(int signatureId) => Members(Sig(signatureId)).Select(v => v.Compiled.Alignment(null)).DefaultIfEmpty(1).Max();

    /// <summary>Whether the signature is the other one, derives from it or implements it.</summary>
    internal bool DerivesFrom(int signatureId, int otherId)
    {
      var signature = Sig(signatureId);
      return signatureId == otherId || signature != null
        && (signature.BaseSignatureId != -1 && DerivesFrom(signature.BaseSignatureId, otherId) || signature.InterfaceIds.Any(i => DerivesFrom(i, otherId)));
    }

    /// <summary>The value of the enumerator by its name (with or without the enum's name before a dot), or null.</summary>
    internal long? EnumValue(int enumId, string name)
    {
      name = name.Substring(name.LastIndexOf('.') + 1).Trim();
      long value = 0;
      foreach (var v in Sig(enumId).Vars)
      {
        if (v.Info.Init != null)
          value = Literal.Parse(v.Info.Init).SignedLong;
        if (LanguageModel.Same(v.Name, name))
          return value;
        value++;
      }
      return null;
    }

    /// <summary>The absolute address of "@area:offset" or "@pou:signatureId" (the code of that POU), with the project file's area start.</summary>
    internal ulong Address(string item)
    {
      var (area, offset) = AreaOffset(item);
      var info = App.Areas.FirstOrDefault(a => a.Index == area) ?? throw new FormatException($"'{item}': no area {area}");
      return info.Start + (ulong)offset;
    }

    internal (int, int) AreaOffset(string item)
    {
      var parts = item.Trim().TrimStart('@').Split(':');
      if (parts.Length != 2)
        throw new FormatException($"'{item}' is no address");
      if (!LanguageModel.Same(parts[0], "pou"))
        return (int.Parse(parts[0]), (int)ProjectFile.ParseNumber(parts[1]));
      var location = (GetCompiledPOUById(int.Parse(parts[1])) ?? throw new FormatException($"'{item}': no compiled POU")).CompiledCode.Location;
      return (location.Area, location.Offset);
    }

    /// <summary>The initial value of a variable of the type: its own init and those of the members of structures and array
    /// elements; null where nothing sets a byte.</summary>
    internal byte[] InitialValue(CType type, string init, ByteOrder byteOrder)
    {
      var buffer = new byte[type.Size(null)];
      return Fill(buffer, 0, type, init, byteOrder) ? buffer : null;
    }

    bool Fill(byte[] buffer, int offset, CType type, string init, ByteOrder byteOrder)
    {
      bool any = false;
      if (type is UserdefType user)
        foreach (var m in Members(Sig(user.SignatureId)))
          any |= Fill(buffer, offset + m.Info.Offset, m.Compiled, m.Info.Init, byteOrder);
      else if (type is ArrayType array)
      {
        var items = Items(init);
        int size = array.Base.Size(null);
        for (int i = 0; i < array.Count; i++)
          any |= Fill(buffer, offset + i * size, array.Base, i < items.Count ? items[i] : null, byteOrder);
      }
      else if (init != null)
      {
        Put(buffer, offset, type, init.Trim(), byteOrder);
        any = true;
      }
      return any;
    }

    void Put(byte[] buffer, int offset, CType type, string item, ByteOrder byteOrder)
    {
      int size = type.Size(null);
      ulong bits;
      long? enumValue = type is EnumType e ? EnumValue(e.SignatureId, item) : null;
      if (item.StartsWith("@"))
        bits = Address(item);
      else if (enumValue.HasValue)
        bits = (ulong)enumValue.Value;
      else
      {
        var literal = Literal.Parse(item);
        switch (type.Class == TypeClass.ENUM || type.Class == TypeClass.SUBRANGE ? type.Base.Class : type.Class)
        {
          case TypeClass.T_REAL: bits = BitConverter.ToUInt32(BitConverter.GetBytes((float)literal.RealValue), 0); break;
          case TypeClass.T_LREAL: bits = (ulong)BitConverter.DoubleToInt64Bits(literal.RealValue); break;
          case TypeClass.T_STRING:
            var bytes = CType.Latin1.GetBytes(literal.StringValue ?? throw new FormatException($"'{item}' is no string"));
            Array.Copy(bytes, 0, buffer, offset, Math.Min(bytes.Length, type.Length));
            return;
          case TypeClass.T_WSTRING:
            var text = literal.StringValue ?? throw new FormatException($"'{item}' is no string");
            for (int i = 0; i < Math.Min(text.Length, type.Length); i++)
              CType.Write(buffer, offset + 2 * i, 2, text[i], byteOrder);
            return;
          default: bits = literal.KindOf == KindOfLiteral.Boolean ? (literal.Bool ? 1UL : 0) : literal.UnsignedLong; break;
        }
      }
      CType.Write(buffer, offset, size, bits, byteOrder);
    }

    /// <summary>The items of an array's init: separated by commas outside quotes, optionally in brackets.</summary>
    internal static List<string> Items(string init)
    {
      var items = new List<string>();
      var s = (init ?? "").Trim();
      if (s.Length == 0)
        return items;
      if (s.StartsWith("[") && s.EndsWith("]"))
        s = s.Substring(1, s.Length - 2);
      var item = new StringBuilder();
      char quote = '\0', previous = '\0';
      foreach (var c in s)
      {
        if (c == ',' && quote == '\0')
        {
          items.Add(item.ToString().Trim());
          item.Clear();
          continue;
        }
        if ((c == '\'' || c == '"') && previous != '$')
          quote = quote == c ? '\0' : quote == '\0' ? c : quote;
        item.Append(previous = c);
      }
      items.Add(item.ToString().Trim());
      return items;
    }

    public Guid ApplicationGuid => App.Guid;
    public int PointerSize => App.PointerSize;
    public ICodeGenerator Codegenerator => this;
    public bool MotorolaByteOrder => App.Motorola;
    public ISignature GetSignatureById(int id) => Sig(id);
    public ISignature GetSignature(string stName) => _byName.TryGetValue(stName ?? "", out var s) ? s : null;
    public IEnumerable<ISignature> AllSignatures => Signatures;
    public ISignature[] GetAllSignaturesFlatEx() => Signatures.ToArray<ISignature>();
    public ICompiledPOU GetCompiledPOUById(int id) => _pous.TryGetValue(id, out var p) ? p : null;
    public ICompiledPOU[] GetAllCompiledPOUsEx() => _pous.Values.ToArray<ICompiledPOU>();
    public IScope CreateIScope(int signatureId) => Sig(signatureId) == null ? null : new Scope(this, Sig(signatureId));
    public IScope CreateGlobalIScope() => new Scope(this, null);
    public IDataManager4 GetDataManager() => this;

    /// <summary>
    /// The up-to-date state comes only from the project file's flag, and bModified is always its
    /// opposite.
    /// </summary>
    public bool IsUpToDate(out bool bModified)
    {
      bModified = !App.UpToDate;
      return App.UpToDate;
    }

    /// <summary>The library's name: the part of its path before the first comma ("Standard, 3.5.1.0 (System)").</summary>
    public string GetLibraryNamespace(string stLibraryPath) => stLibraryPath?.Split(',')[0].Trim();

    /// <summary>The table is the variable VFTABLE__&lt;class id&gt;, an array whose init holds one "@pou:&lt;method id&gt;" (or the
    /// method's code address as "@area:offset") per slot; null where the class has none.</summary>
    public IVirtualFunctionTable2 GetVirtualFunctionTable(int signatureId)
    {
      // In this stub, virtual function tables come only from a variable of this name in the
      // project file, and a slot whose item is no "@" address, or matches no POU's code location,
      // gets -1.
      var table = Signatures.SelectMany(s => s.Vars).FirstOrDefault(v => v.Name == "VFTABLE__" + signatureId);
      return table == null ? null : new VirtualFunctionTable(this, signatureId, Items(table.Info.Init).Select(MethodId).ToArray());
    }

    int MethodId(string item)
    {
      if (!item.StartsWith("@"))
        return -1;
      var location = AreaOffset(item);
      return _pous.Values.FirstOrDefault(p => p.Info.Area == location.Item1 && p.Info.Offset == location.Item2)?.SignatureId ?? -1;
    }

    public IEnumerable<IArea> Areas => App.Areas.Select(a => new Area(a, a.Size));
    public IEnumerable<IDataSegment> DataSegments => App.Segments.Select(s => new Segment(s));

    internal static DataSegmentFlags Flags(string text) =>
      string.IsNullOrWhiteSpace(text) ? DataSegmentFlags.None : (DataSegmentFlags)Enum.Parse(typeof(DataSegmentFlags), text.Replace('|', ','), true);
  }

  public class Signature : ISignature6, _ISignature
  {
    internal readonly CompileContext Ctx;
    internal readonly SignatureInfo Info;
    internal readonly Variable[] Vars;
    readonly SignatureFlag _flags;

    public Signature(CompileContext ctx, SignatureInfo info)
    {
      Ctx = ctx;
      Info = info;
      Vars = info.Vars.Select(v => new Variable(this, v)).ToArray();
      POUType = (Operator)Enum.Parse(typeof(Operator), info.Kind, true);
      _flags = (info.Hidden ? SignatureFlag.Hidden : SignatureFlag.None)
        | (string.IsNullOrWhiteSpace(info.Flags) ? SignatureFlag.None : (SignatureFlag)Enum.Parse(typeof(SignatureFlag), info.Flags.Replace('|', ','), true));
    }

    public int Id => Info.Id;
    public string Name => Info.Name;
    public string OrgName => Info.Name;
    public Operator POUType { get; }
    public IVariable[] All => Vars.ToArray<IVariable>();
    public IEnumerable<_IVariable> AllVariables => Vars;
    public int BaseSignatureId => Info.Base;
    public int ParentSignatureId => Info.Parent;
    public int[] InterfaceIds => Info.Interfaces;
    public Guid ObjectGuid => Info.ObjectGuid;
    public string LibraryPath => string.IsNullOrEmpty(Info.Library) ? null : Info.Library;
    public bool IsCompiledLibraryObject => LibraryPath != null;
    public bool GetFlag(SignatureFlag flag) => (_flags & flag) != 0;
    public bool HasAttribute(string stName) => Info.Attributes.ContainsKey(stName);
    public string GetAttributeValue(string stName) => Info.Attributes.TryGetValue(stName, out var value) ? value : null;

    /// <summary>The variable of this signature or of its bases.</summary>
    internal Variable Find(string name) =>
      Vars.FirstOrDefault(v => LanguageModel.Same(v.Name, name)) ?? (BaseSignatureId == -1 ? null : Ctx.Sig(BaseSignatureId)?.Find(name));

    public override string ToString() => Name;
  }

  public class Variable : IVariable, _IVariable
  {
    internal readonly Signature Sig;
    internal readonly VarInfo Info;
    internal readonly DataLocation Location;
    internal CType Compiled;

    public Variable(Signature signature, VarInfo info)
    {
      Sig = signature;
      Info = info;
      Location = new DataLocation(info.Area, info.Offset);
    }

    public int Id => Info.Id;
    public string Name => Info.Name;
    public string OrgName => Info.Name;
    public ICompiledType CompiledType => Compiled;
    public ICompiledType Type => Compiled;
    public ICompiledType OriginalType => Compiled;
    public IDataLocation DataLocation => Location;

    /// <summary>The init of the project file; its literal value is that of a literal or an enumerator, none for an address.</summary>
    public IExpression Initial
    {
      get
      {
        if (Info.Init == null)
          return null;
        long? enumValue = Compiled is EnumType e ? Sig.Ctx.EnumValue(e.SignatureId, Info.Init) : null;
        Literal literal = null;
        try { literal = Literal.Parse(enumValue.HasValue ? enumValue.ToString() : Info.Init); }
        catch (FormatException) { }
        return new Expr(Compiled, literal);
      }
    }

    /// <summary>
    /// Only Constant and Temp are answered, and every other flag is false in this stub.
    /// </summary>
    public bool HasFlag(VarFlag flag) => flag == VarFlag.Constant ? Info.Constant : flag == VarFlag.Temp && Info.Temp;
    public bool HasAttribute(string stName) => Info.Attributes.ContainsKey(stName);
    public string GetAttributeValue(string stName) => Info.Attributes.TryGetValue(stName, out var value) ? value : null;
  }

  /// <summary>The scope of a signature, or the global scope (the variables of the GVLs); also its precompile context.</summary>
  public class Scope : IScope5, IPrecompileContext
  {
    internal readonly CompileContext Ctx;
    readonly Signature _signature;

    public Scope(CompileContext ctx, Signature signature) { Ctx = ctx; _signature = signature; }

    public IVariable[] FindVariable(string stName) =>
      (_signature != null ? new[] { _signature } : Ctx.Signatures.Where(s => s.POUType == Operator.Gvl))
        .Select(s => s.Find(stName)).Where(v => v != null).ToArray<IVariable>();
  }

  public class CompiledPOU : ICompiledPOU4, ICompiledCode, IRelocationList2
  {
    internal readonly PouInfo Info;
    readonly CompileContext _ctx;

    public CompiledPOU(CompileContext ctx, PouInfo info) { _ctx = ctx; Info = info; }

    public string Name => string.IsNullOrEmpty(Info.Name) ? _ctx.Sig(Info.Signature)?.Name : Info.Name;
    public int SignatureId => Info.Signature;
    public ICompiledCode CompiledCode => this;
    public IDataLocation Location => new DataLocation(Info.Area, Info.Offset);
    public long CodeSize => Info.Code.Length;
    public IRelocationList RelocationList => this;
    public void GetCode(System.IO.BinaryWriter writer) => writer.Write(Info.Code);

    public IEnumerable<IRelocationAreaList> RelocationAreaLists =>
      Info.Relocations.GroupBy(r => r.Item1).Select(g => new RelocationArea(g.Key, g.Select(r => r.Item2).ToList()));

    /// <summary>
    /// Only the two absolute flags can be true, and only for a program or function block POU that
    /// the project file marks absolute.
    /// </summary>
    public bool GetFlag(CompiledPOUFlags flag)
    {
      var kind = _ctx.Sig(Info.Signature)?.POUType;
      return Info.Absolute && (flag == CompiledPOUFlags.fAbsoluteProgram && kind == Operator.Program || flag == CompiledPOUFlags.fAbsoluteFunctionBlock && kind == Operator.Fb);
    }

    class RelocationArea : IRelocationAreaList
    {
      public RelocationArea(int area, List<int> offsets) { Area = area; Relocations = offsets.Select(o => new Relocation { Offset = o }).ToList(); }
      public int Area { get; }
      public IEnumerable<IRelocation> Relocations { get; }
    }

    class Relocation : IRelocation
    {
      public int Offset { get; set; }
    }
  }

  public class VirtualFunctionTable : IVirtualFunctionTable2
  {
    readonly CompileContext _ctx;
    readonly int _classId;

    public VirtualFunctionTable(CompileContext ctx, int classId, int[] methodIds) { _ctx = ctx; _classId = classId; MethodIds = methodIds; }

    public int[] MethodIds { get; }

    /// <summary>The offset of the instance's __INTERFACEPOINTER__&lt;interface id&gt; member, -1 where it has none.</summary>
    public int GetInterfaceOffsetInInstance(int interfaceId, ICompileContext compileContext) =>
      _ctx.Members(_ctx.Sig(_classId)).FirstOrDefault(v => v.Name == "__INTERFACEPOINTER__" + interfaceId)?.Info.Offset ?? -1;
  }

  /// <summary>An area as the compiler knows it: addresses in it are offsets, so it starts at 0; the controller decides where it lies.</summary>
  public class Area : IArea
  {
    public Area(AreaInfo info, int size) { Index = info.Index; Size = size; Flags = CompileContext.Flags(info.Flags); }
    public int Index { get; }
    public int Size { get; }
    public DataSegmentFlags Flags { get; }
    public long StartAddress => 0;
  }

  public class Segment : IDataSegment
  {
    readonly SegmentInfo _info;
    public Segment(SegmentInfo info) { _info = info; }
    public int Area => _info.Area;
    public long Address => _info.Address;
    public long Size => _info.Size;
    public long SizeAllocated => _info.Allocated;
    public long MaxContiguosMemory => _info.MaxContiguous;
    public DataSegmentFlags Flags => CompileContext.Flags(_info.Flags);
    public IEnumerable<IMemManGap> Gaps => _info.Gaps.Select(g => new Gap { Offset = g.Item1, Size = g.Item2 });

    class Gap : IMemManGap
    {
      public long Offset { get; set; }
      public long Size { get; set; }
    }
  }
}
