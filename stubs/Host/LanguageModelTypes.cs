// Stand-in for the compiler's compiled types, IEC literals, expressions and address infos, made from the project file's type texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;

namespace ElreVia.Host
{
  /// <summary>A compiled type. Ctx is null for the types of the builder, which know no signatures.</summary>
  public class CType : IType
  {
    /// <summary>The elementary types: name, size and whether they are signed integers.</summary>
    internal static readonly Dictionary<string, Tuple<TypeClass, int, bool>> Scalars = new Dictionary<string, Tuple<TypeClass, int, bool>>
    {
      ["BOOL"] = S(TypeClass.T_BOOL, 1, false), ["BYTE"] = S(TypeClass.T_BYTE, 1, false), ["WORD"] = S(TypeClass.T_WORD, 2, false),
      ["DWORD"] = S(TypeClass.T_DWORD, 4, false), ["LWORD"] = S(TypeClass.T_LWORD, 8, false), ["SINT"] = S(TypeClass.T_SINT, 1, true),
      ["INT"] = S(TypeClass.T_INT, 2, true), ["DINT"] = S(TypeClass.T_DINT, 4, true), ["LINT"] = S(TypeClass.T_LINT, 8, true),
      ["USINT"] = S(TypeClass.T_USINT, 1, false), ["UINT"] = S(TypeClass.T_UINT, 2, false), ["UDINT"] = S(TypeClass.T_UDINT, 4, false),
      ["ULINT"] = S(TypeClass.T_ULINT, 8, false), ["REAL"] = S(TypeClass.T_REAL, 4, false), ["LREAL"] = S(TypeClass.T_LREAL, 8, false),
      ["STRING"] = S(TypeClass.T_STRING, 0, false), ["WSTRING"] = S(TypeClass.T_WSTRING, 0, false),
    };
    static Tuple<TypeClass, int, bool> S(TypeClass c, int size, bool signed) => Tuple.Create(c, size, signed);
    internal static string NameOf(TypeClass c) => Scalars.FirstOrDefault(kv => kv.Value.Item1 == c).Key;
    internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

    internal readonly CompileContext Ctx;
    /// <summary>The characters of a STRING or WSTRING.</summary>
    internal int Length = 80;

    public CType(CompileContext ctx, TypeClass typeClass, ICompiledType baseType = null) { Ctx = ctx; Class = typeClass; BaseType = baseType; }

    public TypeClass Class { get; }
    /// <summary>The target of a pointer or reference, the element of an array, the base of an enum or subrange.</summary>
    public ICompiledType BaseType { get; }
    internal CType Base => (CType)BaseType;
    internal bool IsScalar => NameOf(Class) != null && Class != TypeClass.T_STRING && Class != TypeClass.T_WSTRING;
    internal bool IsPointer => Class == TypeClass.T_POINTER || Class == TypeClass.T_REFERENCE || Class == TypeClass.PVoid;

    int PointerSize(IScope scope) => Ctx?.PointerSize ?? (scope as Scope)?.Ctx.PointerSize ?? 8;

    public virtual int Size(IScope scope)
    {
      if (IsPointer) return PointerSize(scope);
      switch (Class)
      {
        case TypeClass.T_STRING: return Length + 1;
        case TypeClass.T_WSTRING: return 2 * (Length + 1);
        case TypeClass.ENUM: case TypeClass.SUBRANGE: return Base.Size(scope);
        default: return NameOf(Class) == null ? 0 : Scalars[NameOf(Class)].Item2;
      }
    }

    /// <summary>The natural alignment: the size of an elementary type, of the element of an array, of the largest member of a structure.</summary>
    internal virtual int Alignment(IScope scope) =>
      Class == TypeClass.T_STRING ? 1 : Class == TypeClass.T_WSTRING ? 2 : Math.Max(1, Size(scope));

    public virtual bool IsCompatible(ICompiledType type, IScope scope)
    {
      var other = type as CType;
      return other != null && other.Class == Class && (BaseType == null || other.BaseType != null && Base.IsCompatible(other.BaseType, scope));
    }

    public bool CanConvertRaw(byte[] raw, ByteOrder byteOrder, IScope5 scope) =>
      raw != null && (Class == TypeClass.ENUM || Class == TypeClass.SUBRANGE ? Base.CanConvertRaw(raw, byteOrder, scope)
        : Class == TypeClass.T_STRING || Class == TypeClass.T_WSTRING || IsPointer && Ctx == null ? raw.Length > 0
        : (IsScalar || IsPointer) && raw.Length >= Size(scope));

    /// <summary>The .NET value of the raw bytes: bool, sbyte ... ulong, float, double, string; pointers as ulong.</summary>
    public object ConvertRaw(byte[] raw, ByteOrder byteOrder, IScope5 scope)
    {
      if (!CanConvertRaw(raw, byteOrder, scope))
        throw new ArgumentException($"Cannot convert {raw?.Length ?? 0} bytes to {this}");
      switch (Class)
      {
        case TypeClass.ENUM: case TypeClass.SUBRANGE: return Base.ConvertRaw(raw, byteOrder, scope);
        case TypeClass.T_STRING: return Latin1.GetString(raw.TakeWhile(b => b != 0).ToArray());
        case TypeClass.T_WSTRING:
          var chars = Enumerable.Range(0, raw.Length / 2).Select(i => (char)Read(raw, 2 * i, 2, byteOrder)).TakeWhile(c => c != 0);
          return new string(chars.ToArray());
        case TypeClass.T_BOOL: return raw[0] != 0;
        case TypeClass.T_REAL: return BitConverter.ToSingle(BitConverter.GetBytes((uint)Read(raw, 0, 4, byteOrder)), 0);
        case TypeClass.T_LREAL: return BitConverter.Int64BitsToDouble((long)Read(raw, 0, 8, byteOrder));
      }
      ulong u = Read(raw, 0, Math.Min(8, IsPointer ? Math.Min(raw.Length, Size(scope)) : Size(scope)), byteOrder);
      switch (Class)
      {
        case TypeClass.T_BYTE: case TypeClass.T_USINT: return (byte)u;
        case TypeClass.T_WORD: case TypeClass.T_UINT: return (ushort)u;
        case TypeClass.T_DWORD: case TypeClass.T_UDINT: return (uint)u;
        case TypeClass.T_SINT: return (sbyte)u;
        case TypeClass.T_INT: return (short)u;
        case TypeClass.T_DINT: return (int)u;
        case TypeClass.T_LINT: return (long)u;
        default: return u;
      }
    }

    internal static ulong Read(byte[] raw, int offset, int size, ByteOrder byteOrder)
    {
      ulong value = 0;
      for (int i = 0; i < size; i++)
        value |= (ulong)raw[offset + i] << (8 * (byteOrder == ByteOrder.Intel ? i : size - 1 - i));
      return value;
    }

    internal static void Write(byte[] buffer, int offset, int size, ulong value, ByteOrder byteOrder)
    {
      for (int i = 0; i < size && offset + i < buffer.Length; i++)
        buffer[offset + i] = (byte)(value >> (8 * (byteOrder == ByteOrder.Intel ? i : size - 1 - i)));
    }

    public override string ToString()
    {
      switch (Class)
      {
        case TypeClass.T_STRING: case TypeClass.T_WSTRING: return Length == 80 ? NameOf(Class) : $"{NameOf(Class)}({Length})";
        case TypeClass.T_POINTER: return "POINTER TO " + (BaseType?.ToString() ?? "BYTE");
        case TypeClass.T_REFERENCE: return "REFERENCE TO " + BaseType;
        case TypeClass.PVoid: return "PVOID";
        default: return NameOf(Class) ?? Class.ToString();
      }
    }
  }

  /// <summary>A structure, function block, union or interface, by its signature.</summary>
  public class UserdefType : CType, IUserdefType
  {
    public UserdefType(CompileContext ctx, int signatureId) : base(ctx, TypeClass.USERDEF) { SignatureId = signatureId; }
    public int SignatureId { get; }
    public override int Size(IScope scope) => Ctx.SizeOf(SignatureId);
    internal override int Alignment(IScope scope) => Ctx.AlignmentOf(SignatureId);
    /// <summary>An instance of this type may stand where the other type is expected: the same, a derived or an implementing type.</summary>
    public override bool IsCompatible(ICompiledType type, IScope scope) => type is UserdefType u && Ctx.DerivesFrom(SignatureId, u.SignatureId);
    public override string ToString() => Ctx.GetSignatureById(SignatureId).Name;
  }

  public class EnumType : CType, IEnumType2
  {
    public EnumType(CompileContext ctx, int signatureId, CType baseType) : base(ctx, TypeClass.ENUM, baseType) { SignatureId = signatureId; }
    public int SignatureId { get; }
    public override bool IsCompatible(ICompiledType type, IScope scope) => type is EnumType e && e.SignatureId == SignatureId;
    public override string ToString() => Ctx.GetSignatureById(SignatureId).Name;
  }

  public class SubrangeType : CType, ISubrangeType2
  {
    public SubrangeType(CompileContext ctx, CType baseType, long lower, long upper) : base(ctx, TypeClass.SUBRANGE, baseType) { LowerBound = lower; UpperBound = upper; }
    public long LowerBound { get; }
    public long UpperBound { get; }
    public override string ToString() => $"{BaseType}({LowerBound}..{UpperBound})";
  }

  public class ArrayType : CType, IArrayType2
  {
    internal readonly long[][] Dims;
    public ArrayType(CompileContext ctx, CType element, long[][] dims) : base(ctx, TypeClass.T_ARRAY, element) { Dims = dims; }
    ICompiledType IArrayType2.Base => BaseType;
    internal int Count => (int)Dims.Aggregate(1L, (n, d) => n * (d[1] - d[0] + 1));
    public override int Size(IScope scope) => Count * Base.Size(scope);
    internal override int Alignment(IScope scope) => Base.Alignment(scope);
    public override bool IsCompatible(ICompiledType type, IScope scope) => base.IsCompatible(type, scope) && (type as ArrayType)?.Count == Count;
    public int GetNumOfElements(IScope5 scope, out bool bSuccess) { bSuccess = true; return Count; }

    /// <summary>The index per dimension of the n-th element; the last dimension runs fastest.</summary>
    public int[] ToDimensionIndexes(int nIndex, IScope5 scope, out bool bSuccess)
    {
      var result = new int[Dims.Length];
      for (int d = Dims.Length - 1; d >= 0; d--)
      {
        long length = Dims[d][1] - Dims[d][0] + 1;
        result[d] = (int)(Dims[d][0] + nIndex % length);
        nIndex = (int)(nIndex / length);
      }
      bSuccess = true;
      return result;
    }

    public override string ToString() => $"ARRAY[{string.Join(", ", Dims.Select(d => d[0] + ".." + d[1]))}] OF {BaseType}";
  }

  /// <summary>An expression of a known type; its literal value is null where it has none (an address, a variable).</summary>
  public class Expr : IExpression5
  {
    readonly ILiteralValue _value;
    public Expr(ICompiledType type, ILiteralValue value) { Type = type; _value = value; }
    public ICompiledType Type { get; }
    public ILiteralValue Literal(IScope scope) => _value;
  }

  /// <summary>An IEC literal as the compiler parses it: TRUE, 42, -7, 16#FF, 2#1010_0101, 1.5, 1e3, 'text', "wide", DINT#5, REAL#1.5.</summary>
  public class Literal : IExpression5, _ILiteralExpression, ILiteralValue
  {
    public TypeClass? ConstantType { get; private set; }
    public KindOfLiteral KindOf { get; private set; }
    public long SignedLong { get; private set; }
    public ulong UnsignedLong { get; private set; }
    public bool Bool { get; private set; }
    public double RealValue { get; private set; }
    public string StringValue { get; private set; }
    public long LongValue => SignedLong;
    public ulong ULongValue => UnsignedLong;
    public ILiteralValue LiteralValue => this;
    ILiteralValue IExpression.Literal(IScope scope) => this;
    bool _based, _wide;

    public ICompiledType Type => new CType(null, ConstantType ?? (KindOf == KindOfLiteral.Boolean ? TypeClass.T_BOOL : KindOf == KindOfLiteral.Signed ? TypeClass.T_LINT
      : KindOf == KindOfLiteral.Unsigned ? TypeClass.T_ULINT : KindOf == KindOfLiteral.Real ? TypeClass.T_LREAL : _wide ? TypeClass.T_WSTRING : TypeClass.T_STRING));

    static readonly Regex TypedPattern = new Regex(@"^([A-Za-z_]\w*)#(.+)$");
    static readonly Regex BasedPattern = new Regex(@"^(2|8|16)#([0-9A-Fa-f][0-9A-Fa-f_]*)$");
    static readonly Regex IntPattern = new Regex(@"^([+-]?)(\d[\d_]*)$");
    static readonly Regex RealPattern = new Regex(@"^[+-]?\d[\d_]*(\.\d[\d_]*([eE][+-]?\d+)?|[eE][+-]?\d+)$");

    /// <summary>Parses a literal; FormatException for anything else.</summary>
    public static Literal Parse(string text)
    {
      var s = (text ?? "").Trim();
      var typed = TypedPattern.Match(s);
      if (typed.Success)
      {
        Tuple<TypeClass, int, bool> scalar;
        if (!CType.Scalars.TryGetValue(typed.Groups[1].Value.ToUpperInvariant(), out scalar))
          throw new FormatException($"Unknown type of literal '{s}'");
        return Parse(typed.Groups[2].Value).As(scalar, s);
      }
      var upper = s.ToUpperInvariant();
      if (upper == "TRUE" || upper == "FALSE")
        return new Literal { KindOf = KindOfLiteral.Boolean, ConstantType = TypeClass.T_BOOL, Bool = upper == "TRUE", SignedLong = upper == "TRUE" ? 1 : 0, UnsignedLong = upper == "TRUE" ? 1UL : 0 };
      if (s.Length >= 2 && (s[0] == '\'' || s[0] == '"') && s[s.Length - 1] == s[0])
        return new Literal { KindOf = KindOfLiteral.String, _wide = s[0] == '"', ConstantType = s[0] == '"' ? TypeClass.T_WSTRING : TypeClass.T_STRING, StringValue = Unescape(s.Substring(1, s.Length - 2), s[0] == '"') };
      var based = BasedPattern.Match(s);
      var integer = IntPattern.Match(s);
      if (based.Success || integer.Success)
      {
        var digits = (based.Success ? based.Groups[2].Value : integer.Groups[2].Value).Replace("_", "");
        int radix = based.Success ? int.Parse(based.Groups[1].Value) : 10;
        ulong value = 0;
        foreach (var c in digits)
        {
          int digit = Convert.ToInt32(c.ToString(), 16);
          if (digit >= radix)
            throw new FormatException($"Invalid digit in literal '{s}'");
          value = checked(value * (ulong)radix + (ulong)digit);
        }
        bool negative = integer.Success && integer.Groups[1].Value == "-";
        if (negative && value > 1UL + long.MaxValue)
          throw new FormatException($"Literal '{s}' is too small");
        var result = new Literal { _based = based.Success, UnsignedLong = negative ? unchecked(0 - value) : value };
        result.SignedLong = unchecked((long)result.UnsignedLong);
        // a based number is a bit pattern, so unsigned; a decimal is signed unless it exceeds LINT
        result.KindOf = based.Success || !negative && value > long.MaxValue ? KindOfLiteral.Unsigned : KindOfLiteral.Signed;
        result.RealValue = result.KindOf == KindOfLiteral.Unsigned ? value : (double)result.SignedLong;
        result.Bool = value != 0;
        return result;
      }
      if (RealPattern.IsMatch(s))
      {
        double d = double.Parse(s.Replace("_", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
        return new Literal { KindOf = KindOfLiteral.Real, RealValue = d, SignedLong = (long)d, UnsignedLong = (ulong)(long)d, Bool = d != 0 };
      }
      throw new FormatException($"'{s}' is no literal");
    }

    /// <summary>This untyped literal as a literal of the elementary type; the value must fit the type.</summary>
    Literal As(Tuple<TypeClass, int, bool> scalar, string text)
    {
      var type = scalar.Item1;
      var error = new FormatException($"'{text}' is no valid {CType.NameOf(type)} literal");
      if (ConstantType.HasValue && !(KindOf == KindOfLiteral.String || KindOf == KindOfLiteral.Boolean && type == TypeClass.T_BOOL))
        throw error;
      bool integer = KindOf == KindOfLiteral.Signed || KindOf == KindOfLiteral.Unsigned;
      switch (type)
      {
        case TypeClass.T_BOOL:
          if (!(KindOf == KindOfLiteral.Boolean || integer && UnsignedLong <= 1)) throw error;
          KindOf = KindOfLiteral.Boolean;
          break;
        case TypeClass.T_REAL: case TypeClass.T_LREAL:
          if (!integer && KindOf != KindOfLiteral.Real) throw error;
          KindOf = KindOfLiteral.Real;
          break;
        case TypeClass.T_STRING: case TypeClass.T_WSTRING:
          if (KindOf != KindOfLiteral.String) throw error;
          _wide = type == TypeClass.T_WSTRING;
          break;
        default:
          if (!integer) throw error;
          int bits = 8 * scalar.Item2;
          ulong max = bits == 64 ? ulong.MaxValue : (1UL << bits) - 1;
          bool negative = KindOf == KindOfLiteral.Signed && SignedLong < 0;
          if (scalar.Item3 && !_based)
          {
            long high = (long)(max >> 1), low = -high - 1;
            if (negative ? SignedLong < low : UnsignedLong > (ulong)high) throw error;
          }
          else if (negative || UnsignedLong > max)
            throw error;
          if (scalar.Item3 && bits < 64 && (UnsignedLong >> (bits - 1) & 1) == 1)
            SignedLong = (long)(UnsignedLong | ~max);
          else if (!scalar.Item3)
            SignedLong = (long)UnsignedLong;
          UnsignedLong = unchecked((ulong)SignedLong) & max;
          KindOf = scalar.Item3 || UnsignedLong <= long.MaxValue ? KindOfLiteral.Signed : KindOfLiteral.Unsigned;
          RealValue = scalar.Item3 ? SignedLong : (double)UnsignedLong;
          break;
      }
      ConstantType = type;
      return this;
    }

    /// <summary>Resolves the $ escapes: $$, $', $", $L, $N, $P, $R, $T and $hh (STRING) or $hhhh (WSTRING).</summary>
    static string Unescape(string s, bool wide)
    {
      var sb = new StringBuilder();
      for (int i = 0; i < s.Length; i++)
      {
        if (s[i] != '$' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
        char c = char.ToUpperInvariant(s[++i]);
        int hex = wide ? 4 : 2;
        if (Uri.IsHexDigit(c) && i + hex <= s.Length)
        {
          sb.Append((char)Convert.ToInt32(s.Substring(i, hex), 16));
          i += hex - 1;
        }
        else
          sb.Append(c == 'L' || c == 'N' ? '\n' : c == 'P' ? '\f' : c == 'R' ? '\r' : c == 'T' ? '\t' : s[i]);
      }
      return sb.ToString();
    }
  }

  public class DataLocation : IDataLocation
  {
    public DataLocation(int area, int offset) { Area = area; Offset = offset; }
    public int Area { get; }
    public int Offset { get; }
    public bool IsRelativ => Area < 0;
  }

  public class AbsoluteAddress : IAbsoluteAddressInfo
  {
    public AbsoluteAddress(int area, int offset, int size) { Area = area; Offset = offset; Size = size; }
    public int Area { get; }
    public int Offset { get; }
    public byte BitOffset => 0xFF;
    public int Size { get; }
  }

  /// <summary>A member of a structured variable: the member's offset within the variable at Base.</summary>
  public class CompoAddress : ICompoAddressInfo
  {
    public CompoAddress(IAddressInfo baseAddress, int offset) { Base = baseAddress; Offset = offset; }
    public IAddressInfo Base { get; }
    public int Offset { get; }
  }

  public class VarRef : IVarRef
  {
    readonly bool _constant;
    public VarRef(Guid application, ICompiledType type, IAddressInfo address, bool constant)
    {
      ApplicationGuid = application; WatchExpression = new Expr(type, null); AddressInfo = address; _constant = constant;
    }
    public Guid ApplicationGuid { get; }
    public IExpression WatchExpression { get; }
    public IAddressInfo AddressInfo { get; }
    public object ConstantValue => null;
    public ISourcePosition Position => null;
    public bool GetFlag(VarRefFlag flag) => flag == VarRefFlag.Constant && _constant;
  }
}
