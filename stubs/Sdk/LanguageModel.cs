// Stand-in for the IDE SDK's language model (PELTELOR.ElreVia.Core.LanguageModel): the compile
// information that the compiler keeps for an application, as the plug-in reads it.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
  public enum ByteOrder { Intel = 0, Motorola = 1 }

  public enum KindOfLiteral { Boolean, Signed, Unsigned, Real, String }

  [Flags]
  public enum VarRefFlag { None = 0, Constant = 1, HasMonitoringSideEffect = 2 }

  [Flags]
  public enum AttributeScope { None = 0, Field = 1, DeclarationVariable = 2, Signature = 4 }

  [Flags]
  public enum DataSegmentFlags { None = 0, Code = 1, AppSegment = 2, Remanent = 4, Reserved = 8, fCode = 16, All = 31 }

  public enum TypeClass
  {
    T_BOOL, T_BYTE, T_WORD, T_DWORD, T_LWORD,
    T_SINT, T_INT, T_DINT, T_LINT,
    T_USINT, T_UINT, T_UDINT, T_ULINT,
    T_REAL, T_LREAL,
    T_STRING, T_WSTRING,
    T_POINTER, T_REFERENCE, T_ARRAY,
    USERDEF, ENUM, SUBRANGE,
    TYPE_VOID, PVoid,
    T_TIME, T_DATE, T_TOD, T_DT,
  }

  [Flags]
  public enum GUIHidingFlags
  {
    None = 0, Debug = 1, ControlFlowMonitoring = 2, Overlapping = 4, CallStackWindow = 8, MemoryWindow = 16,
    HideVisu = 32, SymbolicHidden = 64, AllowedForArea = 128, All = 255,
  }

  [Flags]
  public enum SignatureFlag { None = 0, Interface = 1, Macro = 2, Hidden = 4 }

  /// <summary>The kind of a POU.</summary>
  public enum Operator { None, Program, Function, Fb, Method, Interface, Struct, Enum, Gvl, Union, Alias }

  [Flags]
  public enum VarFlag { None = 0, Constant = 1, Temp = 2, Input = 4, Output = 8 }

  [Flags]
  public enum CompiledPOUFlags { None = 0, fAbsoluteProgram = 1, fAbsoluteFunctionBlock = 2 }

  public interface IArea
  {
    int Index { get; }
    int Size { get; }
    DataSegmentFlags Flags { get; }
    long StartAddress { get; }
  }

  public interface IScope
  {
    IVariable[] FindVariable(string stName);
  }
  public interface IScope2 : IScope { }
  public interface IScope5 : IScope2 { }
  public interface IPrecompileScope { }
  public interface IPrecompileContext { }

  public interface ICodeGenerator
  {
    bool MotorolaByteOrder { get; }
  }

  public interface ICompileContext
  {
    Guid ApplicationGuid { get; }
    int PointerSize { get; }
    ICodeGenerator Codegenerator { get; }
    ISignature GetSignatureById(int id);
    ISignature GetSignature(string stName);
    IEnumerable<ISignature> AllSignatures { get; }
    ISignature[] GetAllSignaturesFlatEx();
    ICompiledPOU GetCompiledPOUById(int id);
    ICompiledPOU[] GetAllCompiledPOUsEx();
    IScope CreateIScope(int signatureId);
    IScope CreateGlobalIScope();
    IDataManager4 GetDataManager();
    bool IsUpToDate(out bool bModified);
    string GetLibraryNamespace(string stLibraryPath);
    IVirtualFunctionTable2 GetVirtualFunctionTable(int signatureId);
  }
  public interface ICompileContext8 : ICompileContext { }
  public interface ICompileContext10 : ICompileContext8 { }
  public interface ICompileContext12 : ICompileContext10 { }
  public interface ICompileContext21 : ICompileContext12 { }
  public interface ILMCompiledApplicationSet { }

  public interface ISignature
  {
    int Id { get; }
    string Name { get; }
    string OrgName { get; }
    Operator POUType { get; }
    IVariable[] All { get; }
    int BaseSignatureId { get; }
    int ParentSignatureId { get; }
    int[] InterfaceIds { get; }
    Guid ObjectGuid { get; }
    string LibraryPath { get; }
    bool GetFlag(SignatureFlag flag);
    bool HasAttribute(string stName);
    string GetAttributeValue(string stName);
  }
  public interface ISignature6 : ISignature
  {
    bool IsCompiledLibraryObject { get; }
  }

  public interface IVariable
  {
    int Id { get; }
    string Name { get; }
    string OrgName { get; }
    ICompiledType CompiledType { get; }
    ICompiledType Type { get; }
    ICompiledType OriginalType { get; }
    IDataLocation DataLocation { get; }
    /// <summary>The initial value as declared, or null.</summary>
    IExpression Initial { get; }
    bool HasFlag(VarFlag flag);
    bool HasAttribute(string stName);
    string GetAttributeValue(string stName);
  }

  public interface ICompiledType
  {
    TypeClass Class { get; }
    ICompiledType BaseType { get; }
    int Size(IScope scope);
  }
  public interface ICompiledType2 : ICompiledType
  {
    bool IsCompatible(ICompiledType type, IScope scope);
  }
  public interface ICompiledType4 : ICompiledType2
  {
    bool CanConvertRaw(byte[] raw, ByteOrder byteOrder, IScope5 scope);
    object ConvertRaw(byte[] raw, ByteOrder byteOrder, IScope5 scope);
  }
  public interface ICompiledType5 : ICompiledType4 { }
  public interface IType : ICompiledType5 { }

  public interface IUserdefType : ICompiledType5
  {
    int SignatureId { get; }
  }
  public interface IEnumType2 : ICompiledType5
  {
    int SignatureId { get; }
  }
  public interface ISubrangeType2 : ICompiledType5
  {
    long LowerBound { get; }
    long UpperBound { get; }
  }
  public interface IArrayType2 : ICompiledType5
  {
    ICompiledType Base { get; }
    int GetNumOfElements(IScope5 scope, out bool bSuccess);
    int[] ToDimensionIndexes(int nIndex, IScope5 scope, out bool bSuccess);
  }

  public interface IDataLocation
  {
    int Area { get; }
    int Offset { get; }
    bool IsRelativ { get; }
  }

  public interface IAddressInfo { }
  public interface IAbsoluteAddressInfo : IAddressInfo
  {
    int Area { get; }
    int Offset { get; }
    byte BitOffset { get; }
    int Size { get; }
  }
  public interface ICompoAddressInfo : IAddressInfo
  {
    IAddressInfo Base { get; }
    int Offset { get; }
  }
  public interface IDeRefAccessInfo : IAddressInfo
  {
    IAddressInfo Base { get; }
  }
  public interface IPropertyAddressInfo : IAddressInfo
  {
    int OffsetGet { get; }
    int OffsetSet { get; }
  }
  public interface IPropertyAddressInfoExtended : IAddressInfo
  {
    int VFTableOffsetGet { get; }
    int VFTableOffsetSet { get; }
  }
  public interface IComplexAddressInfo : IAddressInfo { }
  public interface IStackRelativeAddressInfo : IAddressInfo { }
  public interface IArrayAccessAddressInfo : IAddressInfo { }
  public interface IBitAddressInfo : IAddressInfo { }

  public interface ISourcePosition { }
  public interface IBreakpoint { }
  public interface IExprVisitor { }
  public interface ICodeGeneratorAttributes { }

  public interface IExpression
  {
    ICompiledType Type { get; }
    /// <summary>The constant value of the expression, or null where it is none.</summary>
    ILiteralValue Literal(IScope scope);
  }
  public interface IExpression5 : IExpression { }

  public interface IVarRef
  {
    Guid ApplicationGuid { get; }
    IExpression WatchExpression { get; }
    IAddressInfo AddressInfo { get; }
    object ConstantValue { get; }
    ISourcePosition Position { get; }
    bool GetFlag(VarRefFlag flag);
  }

  public interface ILiteralValue
  {
    KindOfLiteral KindOf { get; }
    long SignedLong { get; }
    ulong UnsignedLong { get; }
    bool Bool { get; }
  }

  public interface IRelocation
  {
    int Offset { get; }
  }
  public interface IRelocationAreaList
  {
    int Area { get; }
    IEnumerable<IRelocation> Relocations { get; }
  }
  public interface IRelocationList
  {
    IEnumerable<IRelocationAreaList> RelocationAreaLists { get; }
  }
  public interface IRelocationList2 : IRelocationList { }

  /// <summary>The code generator's own relocation of one address in code.</summary>
  public interface ICodeRelocater2
  {
    void DoRelocation(System.IO.Stream code, IRelocation relocation, int nAreaAddress);
  }

  public interface ICompiledCode
  {
    IDataLocation Location { get; }
    long CodeSize { get; }
    IRelocationList RelocationList { get; }
    void GetCode(System.IO.BinaryWriter writer);
  }

  public interface ICompiledPOU
  {
    string Name { get; }
    int SignatureId { get; }
    ICompiledCode CompiledCode { get; }
  }
  public interface ICompiledPOU4 : ICompiledPOU
  {
    bool GetFlag(CompiledPOUFlags flag);
  }

  public interface IVirtualFunctionTable2
  {
    /// <summary>The signature id of the method in each slot, -1 for an empty slot.</summary>
    int[] MethodIds { get; }
    int GetInterfaceOffsetInInstance(int interfaceId, ICompileContext compileContext);
  }

  public interface IMemManGap
  {
    long Offset { get; }
    long Size { get; }
  }

  public interface IDataSegment
  {
    int Area { get; }
    long Address { get; }
    long Size { get; }
    long SizeAllocated { get; }
    long MaxContiguosMemory { get; }
    DataSegmentFlags Flags { get; }
    IEnumerable<IMemManGap> Gaps { get; }
  }

  public interface IDataManager4
  {
    IEnumerable<IArea> Areas { get; }
    IEnumerable<IDataSegment> DataSegments { get; }
  }

  public interface IDownloadInfo
  {
    IArea[] Areas { get; }
  }

  public interface ICompileService
  {
    IDownloadInfo GetDownloadInfo(Guid applicationGuid, bool bOnlineChange, bool bCreateBootProject);
  }

  public interface ILMServiceProvider
  {
    ICompileService CompileService { get; }
  }

  public interface ILanguageModelBuilder
  {
    IType CreateSimpleType(TypeClass typeClass);
  }
  public interface ILanguageModelBuilder5 : ILanguageModelBuilder { }

  public interface ILanguageModelManager
  {
    ICompileContext GetCompileContext(Guid applicationGuid);
    ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid);
    ILanguageModelBuilder CreateLanguageModelBuilder();
    object ConvertRaw(byte[] raw, ICompiledType type, Guid applicationGuid, ByteOrder byteOrder);
    IScope CreateScope(ISignature signature, Guid applicationGuid);
    bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags);
    bool IsHiddenVariable(IVariable variable, GUIHidingFlags flags);
    bool IsHiddenVariable(ISignature signature, IVariable variable, GUIHidingFlags flags);
    bool IsUpToDate(Guid applicationGuid, out bool bModified);
    IPrecompileContext GetPrecompileContextOfSignature(ISignature signature);
    int GetGranularity(IPrecompileContext precompileContext, ICompiledType type);
    byte[] GetInitializationBlob(IScope5 scope, bool bMotorola, IVariable variable, out IRelocationList2 relocations);
    IVarRef GetVarReference(string stExpression);
    /// <summary>Parses an expression such as a literal (DINT#5, 16#FF, 'text').</summary>
    IExpression ParseExpression(string stExpression);
  }
  public interface ILanguageModelManager21 : ILanguageModelManager { }
  public interface ILanguageModelManager29 : ILanguageModelManager21 { }

  /// <summary>An attribute that the compiler accepts in pragmas.</summary>
  public interface IAttribute
  {
    string Name { get; }
    string Description { get; }
    AttributeScope Scope { get; }
  }

  /// <summary>An attribute whose values the compiler has checked by its provider.</summary>
  public interface ICheckedAttribute : IAttribute
  {
    bool CheckValue(string stValue, AttributeScope scope, ISignature signature, IVariable variable, out string stError);
  }

  public interface IAttributeProvider
  {
    IEnumerable<IAttribute> ProvidedAttributes { get; }
  }
}

namespace PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces
{
  using PELTELOR.ElreVia.Core.LanguageModel;

  /// <summary>A literal as the compiler parsed it; ConstantType is set by a typed literal (DINT#5).</summary>
  public interface _ILiteralExpression
  {
    TypeClass? ConstantType { get; }
    ILiteralValue LiteralValue { get; }
    long LongValue { get; }
    ulong ULongValue { get; }
    double RealValue { get; }
    string StringValue { get; }
  }

  public interface _IVariable
  {
    string Name { get; }
    ICompiledType CompiledType { get; }
    IDataLocation DataLocation { get; }
  }

  public interface _ISignature
  {
    int Id { get; }
    string Name { get; }
    int BaseSignatureId { get; }
    IEnumerable<_IVariable> AllVariables { get; }
  }
}

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
  public interface IPreCompileUtilities7
  {
    string AddDeviceApplicationPrefix(string stExpression);
  }

  public interface IPreCompileUtilities8 : IPreCompileUtilities7
  {
    string AddDeviceApplicationPrefix(string stExpression, Guid applicationGuid);
  }

  public interface ILanguageModelUtilities
  {
    IPreCompileUtilities7 PreCompileUtils { get; }
  }
}

namespace PELTELOR.ElreVia.InputAssistant
{
  public interface IInputAssistantCategory
  {
    string Name { get; }
  }

  public interface IWatchVariablesInputAssistantCategory : IInputAssistantCategory { }

  public interface IInputAssistantService
  {
    /// <summary>Shows the input assistant and returns the chosen expression, or null.</summary>
    string Invoke(IInputAssistantCategory[] categories, string stInitialText, string stFilter, System.Windows.Forms.IWin32Window owner,
      object context, object arguments, int nProjectHandle, Guid applicationGuid);
  }
}
