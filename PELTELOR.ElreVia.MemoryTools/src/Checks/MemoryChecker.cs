using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.MemoryTools.Common;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
	/// Checks the system integrity based on the variables/pou's code and data
	/// </summary>
	internal class MemoryChecker : ICheckerContext
	{
        public const int MonitoringServiceOverhead = 16;

		#region Internal Interface
		/// <summary>
		/// Stays at its default until PrepareChecks copies it from the compile context, so
		/// checkables created before that would see zero; AddItemForVar also uses it as the size of
		/// interface and VFTable pointers.
		/// </summary>
		public int PointerSize { get; private set; }
		/// <summary>
		/// Derived from the code generator's Motorola flag in PrepareChecks; AddItemForVar passes
		/// it as a big-endian flag when building initialization blobs.
		/// </summary>
		public ByteOrder ByteOrder { get; private set; }
        /// <summary>
        /// Obtained with an as-cast, so it is null when the code generator does not implement
        /// ICodeRelocater2.
        /// </summary>
        public ICodeRelocater2 Relocator { get; private set; }
        #endregion

        #region Regular Expression Patterns
        /// <summary>
        /// Each of these patterns captures a run of decimal digits in the "id" group, which callers
        /// parse as a signature id.
        /// </summary>
        static readonly Regex ImplicitFunctionPointerIDRegex = new Regex("SIGNATURE__(?<id>\\d+)__FP__ADDRESS");
        static readonly Regex InterfacePointerRegex = new Regex("__INTERFACEPOINTER__(?<id>\\d+)");
        static readonly Regex VFTablePattern = new Regex("VFTABLE__(?<id>\\d+)");
        #endregion

        #region Member variables

        /// <summary>
        /// Set at the start of Check and cleared in its finally block; PrepareChecks reports
        /// progress and polls for abort through it, so it may only run inside Check.
        /// </summary>
        private IProgressCallback _progress;
        /// <summary>
        /// Maps an area index to that area's items keyed by offset; AddItem creates the inner
        /// collection on first use, and Check walks areas and offsets in this order to share loaded
        /// data.
        /// </summary>
        private readonly LDictionary<int, CheckablesByOffset> _checkablesPerArea = new LDictionary<int, CheckablesByOffset>();
        /// <summary>
        /// Filled by TrackCustomBuffers with the address and size of each variable marked as a
        /// buffer; IsBufferAddress queries it.
        /// </summary>
        private readonly CustomBuffers _buffers = new CustomBuffers();
        /// <summary>
        /// Initialized in PrepareChecks with the valid areas, then used to answer which variables
        /// lie at a pointer's target address.
        /// </summary>
        private readonly VarFinder _varFinder = new VarFinder();
        #endregion

        /// <summary>
        /// Name of the generated signature whose pointer variables get function-pointer checks;
        /// IsSignToIgnore exempts it from the name-based hiding below.
        /// </summary>
        const string ImplicitFunctionPointerSignName = "IMPLICIT_FUNCTION_POINTERS";
        const string InstanceVFTablePointer = "__VFTABLEPOINTER";
        const string ImplicitDefinitionsSignName = "IMPLICIT__DEFINITIONS";

        /// <summary>
        /// Formatted with the owning signature id and the variable id, e.g. signature 12 and
        /// variable 3 give "__BlobInit__12__3"; the ArrayData form is used for array types.
        /// </summary>
        static readonly string ConstantBlobInitFormat = "__BlobInit__{0}__{1}";
        static readonly string ConstArrayDataFormat = "__ArrayData__{0}__{1}";

        #region Internal Methods

        Guid _appGuid;

		/// <summary>
		/// Holds only areas whose start address read as non-zero, so a ContainsKey test here
		/// doubles as a check that the area can be read.
		/// </summary>
		LDictionary<int, IArea> _areas;
        LDictionary<int, ulong> _areaStartAddresses;

        public MemoryChecker(Guid appGuid)
        {
            _appGuid = appGuid;
        }

        /// <summary>
        /// Asks the compile context for the offset of the interface with the given id inside an
        /// instance laid out by this VFTable; the context is fetched again on each call.
        /// </summary>
        public int GetInterfaceOffset( IVirtualFunctionTable2 vftable, int id)
        {
            var compileContext = APEnvironment.LanguageModelMgr.GetCompileContext(_appGuid);
            return vftable.GetInterfaceOffsetInInstance(id, compileContext);
        }

        /// <summary>
        /// Resolves the code address of a POU for the given stringID (which should be a SignatureId)
        /// </summary>
        /// <param name="comcon"></param>
        /// <param name="stringId"></param>
        /// <param name="sign"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        private bool TryGetFunctionPointerAddress(
            ICompileContext10 comcon,
            string stringId,
            out ISignature sign, 
            out ulong address)
        {
            // Returns false when the signature is missing, is an interface, or has no compiled
            // POU; it throws when the id does not parse or the POU has no usable code location,
            // which AddItemForVar lets propagate to the per-variable catch in PrepareChecks.
            address = 0;

            int id;
            if (int.TryParse(stringId, out id))
            {
                sign = comcon.GetSignatureById(id);
                if (sign == null)
                {
                    return false;
                }

                if (sign.GetFlag(SignatureFlag.Interface))
                    return false;

                var pou = comcon.GetCompiledPOUById(id);
                if (pou == null)
                {
                    return false;
                }

                // get address of the POU
                if (pou.CompiledCode != null && pou.CompiledCode.Location != null)
                {
                    var area = pou.CompiledCode.Location.Area;
                    var offset = pou.CompiledCode.Location.Offset;

                    // The address is the area start plus the code offset, e.g. start 0x20000 and
                    // offset 0x40 give 0x20040; areas skipped for a zero start address cannot be
                    // resolved.
                    if (_areaStartAddresses.ContainsKey(area) && offset >= 0)
                    {
                        address = _areaStartAddresses[area] + (ulong)offset;
                        return true;
                    }
                }
            }

            // fail if the id can't be parsed or the CodeLocation is not present or contains invalid data
            throw new Exception("Internal error checking implicit function pointer");
        }           
        
        /// <summary>
        /// Groups an item under its area and offset so Check can load each area once and walk its
        /// items by offset.
        /// </summary>
        private void AddItem(ICheckable item)
        {
            var area = item.Area;
            var offset = item.Offset;
            if (!_checkablesPerArea.ContainsKey(area))
            {
                _checkablesPerArea[area] = new CheckablesByOffset();
            }
            _checkablesPerArea[area].Add(offset, item);
        }

        /// <summary>
        /// Returns 2 only when the target settings exist and the code generator GUID setting equals
        /// the value compared here, otherwise 0; the result is passed to the const-blob checks of
        /// code and variable initializers.
        /// </summary>
        internal static int GetRelocationDisplacement(Guid guidApplication)
        {
            var ts = PELTELOR.ElreVia.MemoryTools.Common.Utilities.GetTargetSettings(guidApplication);
            if (ts != null && APEnvironment.TargetSettingsProvider.GetSetting("codegenerator\\codegenerator-guid").GetStringValue(ts)
                == "{976AE257-C47E-4874-B5E9-5090FB4B8D5B}")
            {
                return 2;
            }
            return 0;
        }
            

        /// <summary>
        /// Creates the checkables for one variable located at area and offset, recursing into
        /// user-defined members. baseName is the dotted path of the enclosing instance, so nested
        /// members are reported as full paths; one variable can produce several items (an
        /// initializer blob, a VFTable entry and a typed item).
        /// </summary>
        private void AddItemForVar(ICompileContext10 comcon, IScope scope, ISignature sign, IVariable var, int area, int offset, int nRelocationDisplacement, string baseName = null)
		{
            string name;
            if (baseName == null)
            {
                // A top-level variable is named after its signature, e.g. "PLC_PRG.counter";
                // recursive calls pass the parent's name instead, giving "PLC_PRG.fb1.counter".
                name = sign.OrgName + "." + var.OrgName;
            }
            else
            {
                name = baseName + "." + var.OrgName;
            }

            var type = var.CompiledType;

            int size = type.Size(scope);

		    var ct4 = type as ICompiledType4;
		    var scope5 = scope as IScope5;

		    ICheckable item;

            // For variables with constant initial data, the expected bytes come either from the
            // generated initializer POU's code or, when no such signature exists, from the
            // initialization blob the language model builds with its relocations.
            if (CheckableConstBlob.ShouldPerformCheck(var, type, scope))
            {
                ICheckable constBlobItem = null;
                string blobSignName = string.Format( type.Class == TypeClass.T_ARRAY ? ConstArrayDataFormat : ConstantBlobInitFormat,  sign.Id, var.Id);
                // find generated function for const blob initialization and take its code as the blob
                var blobInitSign = comcon.GetSignature(blobSignName);
                // If the initializer signature exists but has no compiled POU or code, no blob
                // item is added at all, rather than falling back to the variable's blob.
                if (blobInitSign != null)
                {
                    var initPou = comcon.GetCompiledPOUById(blobInitSign.Id);
                    if (initPou != null && initPou.CompiledCode != null)
                    {
                        constBlobItem = CheckableConstBlob.CreateForCPOU(this, name, area, offset, size, initPou, 0);
                    }
                }
                else
                {
                    // get initialization blob from the var
                    IRelocationList2 relocations;
                    byte[] initBlob = APEnvironment.LanguageModelMgr.GetInitializationBlob(scope5, ByteOrder == ByteOrder.Motorola, var, out relocations);
                    constBlobItem = new CheckableConstBlob(this, name, area, offset, size, initBlob, relocations, nRelocationDisplacement, true);
                } 
                   
                if (constBlobItem != null)
                {
                    AddItem(constBlobItem);
                }
            }

            int id;
            // if var is a class's VFTABLE, check it under the name of the VFTABLE's signature
            if (VFTablePattern.IsMatch(var.Name) && int.TryParse(VFTablePattern.Match(var.Name).Groups["id"].Value, out id))
            {
                // An id of -1 is skipped; a matching VFTable variable is additionally checked as a
                // table under the VFTable signature's name, separate from the type-based item
                // below.
                if (id != -1)
                {
                    var vftableSign = comcon.GetSignatureById(id);
                    if (vftableSign != null)
                    {
                        name = vftableSign.OrgName;
                        var vftable = new CheckableVFTable(this, name, area, offset, size, vftableSign);
                        AddItem(vftable);
                    }
                }
            }


            // Reset so that only the case chosen below decides the typed item; cases that leave it
            // null add nothing beyond the blob and VFTable items.
            item = null;

            switch (type.Class)
            {
                case TypeClass.T_BOOL:
                    item = new CheckableBool(this, name, area, offset, size);
                    break;
                case TypeClass.T_STRING:
                    item = new CheckableString(this, name, area, offset, size);
                    break;
                case TypeClass.T_WSTRING:
                    item = new CheckableWString(this, name, area, offset, size);
                    break;
                case TypeClass.ENUM:
                    // Enum checks require the newer type and scope interfaces; the enum signature
                    // may stay null when the type is not an IEnumType2.
                    if (ct4 != null && scope5 != null)
                    {
                        var enumType = ct4 as IEnumType2;
                        ISignature enumSign = null;
                        if (enumType != null)
                        {
                            enumSign = comcon.GetSignatureById(enumType.SignatureId);
                        }
                        item = new CheckableEnumType(this, name, area, offset, size, ct4, enumSign, scope5);
                    }
                    break;
                case TypeClass.SUBRANGE:
                    {
                        var srType = type as ISubrangeType2;
                        if (srType != null && srType is ICompiledType4 && scope is IScope5)
                        {
                            item = new CheckableSubRangeType(this, name, area, offset, size, srType, scope5);
                        }
                        break;
                    }
                case TypeClass.T_POINTER:
                case TypeClass.T_REFERENCE:
                    {
                        // Pointer handling is chosen in order: implicit function pointers,
                        // implicit definitions, handle types, the instance VFTable pointer,
                        // interface pointers, and finally ordinary data pointers typed by their
                        // base type.
                        if (sign.Name == ImplicitFunctionPointerSignName)
                        {
                            if (ImplicitFunctionPointerIDRegex.IsMatch(var.Name))
                            {
                                var stringId = ImplicitFunctionPointerIDRegex.Match(var.Name).Groups["id"].Value;

                                ulong address;
                                ISignature funcSign;
                                // On success the item is named after the target function's
                                // signature and holds the expected code address computed from its
                                // POU location.
                                if (TryGetFunctionPointerAddress(comcon, stringId, out funcSign, out address))
                                {
                                    var funcSignName = funcSign.OrgName;
                                    item = new CheckableImplicitFunctionPointer(this, funcSignName, area, offset, size, address);
                                }
                            }
                        }
                        else if (sign.Name == ImplicitDefinitionsSignName)
                        {
                            // no need to check __IMPLICIT_DEFINITIONS signatures because basic types 
                            // (like LREAL) are defined here with IMPLICIT_FUNCTION_POINTER_ADDRESS__...
                            // which are better checkable
                            // Those variables are also initialized with a function pointer which can't be 
                            // checked by the core dump
                            item = null;
                        }
                        else if (var.OriginalType.ToString().EndsWith("RTS_IEC_HANDLE"))
                        {
                            // variables of type "RTS_IEC_HANDLE" are treated as constant data placeholders
                            // created by the codegen; they can't be checked statically, so they are ignored
                            item = null;
                        }
                        else if (var.Name == InstanceVFTablePointer)
                        {

                            // Macro signatures get no VFTable pointer check; for others the item
                            // is named after the enclosing instance path and keyed to the
                            // signature id so the expected table can be looked up.
                            if (!sign.GetFlag(SignatureFlag.Macro))
                            {
                                // Pointer to the start of the VFTable entry for this instance's class
                                name = baseName;
                                item = new CheckableInstanceVFTablePointer(this, name, area, offset, size, PointerSize, sign.Id);
                            }
                        }
                        else if (InterfacePointerRegex.IsMatch(var.Name))
                        {
                            int interfaceId;
                            // The id from the variable name must parse and not be -1; the item is
                            // built only when that signature exists and lacks the interface flag,
                            // and its size is the pointer size rather than the compiled type size.
                            if (int.TryParse(InterfacePointerRegex.Match(var.Name).Groups["id"].Value, out interfaceId)
                                && interfaceId != -1)
                            {
                                    var interfaceSign = comcon.GetSignatureById(interfaceId);
                                    if (interfaceSign != null && !interfaceSign.GetFlag(SignatureFlag.Interface))
                                    {
                                        item = new CheckableVFTablePointer(this, name, area, offset, PointerSize, PointerSize, interfaceId);
                                    }
                            }
                        }
                        else
                        {
                            var precomcon = APEnvironment.LanguageModelMgr.GetPrecompileContextOfSignature(sign);
                            // Granularity starts at 1 and is replaced by the language model's
                            // value for the base type when a precompile context is found; zero or
                            // negative is treated as an internal error and thrown.
                            var granularity = 1;
                            if (precomcon != null)
                            {
                                granularity = APEnvironment.LanguageModelMgr.GetGranularity(precomcon, type.BaseType);
                            }
                            if (granularity <= 0)
                            { // should never happen
                                throw new Exception(string.Format("Could not determine granularity for type {0} referenced by {1}.{2}",
                                    type.ToString(), sign.OrgName, var.OrgName));
                            }
                            // When the base type is not an ICompiledType2 or none of the cases
                            // below assigns an item, the plain data-pointer check at the end
                            // applies.
                            var baseType = type.BaseType as ICompiledType2;
                            if (baseType != null)
                            {
                                if (baseType.Class == TypeClass.USERDEF)
                                {
                                    var userType = (IUserdefType)baseType;
                                    var typeSign = comcon.GetSignatureById(userType.SignatureId);
                                    if (typeSign != null && !typeSign.GetFlag(SignatureFlag.Interface))
                                    {
                                        // Function-block targets get a typed check whose last flag
                                        // says whether the instance data is part of the
                                        // application, which is assumed only when the type comes
                                        // from no library; interface targets get an
                                        // interface-pointer check.
                                        if (typeSign.POUType == Operator.Fb && scope is IScope2)
                                        {
                                            // in libraries the code of the referenced instance object is not contained in data
                                            bool dataIsInCode = string.IsNullOrEmpty(typeSign.LibraryPath);
                                            item = new CheckableTypedDataPointer(this, name, area, offset, size, granularity, 
                                                baseType, (IScope2)scope, dataIsInCode);
                                        }
                                        else if (typeSign.POUType == Operator.Interface)
                                        {
                                            item = new CheckableInterfacePointer(this, name, area, offset, size, 
                                                PointerSize, typeSign.Id);
                                        }
                                    }
                                }
                                else if (baseType.Class == TypeClass.T_POINTER)
                                {
                                    // this is an object reference to a pointer var where we don't know if the child
                                    // pointer is a pointer to some void type or an abstract object. The codegen only knows
                                    // void pointers, so the child var will always be sizeof(pointer) 
                                    granularity = PointerSize;
                                    item = new CheckableDataPointer(this, name, area, offset, size, granularity, false);
                                }
                                else if (baseType.Class == TypeClass.T_BYTE)
                                {
                                    // pointers to BYTE are added like other data pointers with byte granularity
                                    granularity = 1;
                                    item = new CheckableDataPointer(this, name, area, offset, size, granularity, false);
                                }
                                else
                                {
                                    item = new CheckableTypedDataPointer(this, name, area, offset, size, granularity, 
                                        baseType, (IScope2)scope, false);
                                }
                            }
                            // Fallback for pointers whose target type is unknown or unmatched:
                            // only the granularity and the address can be checked.
                            if (item == null)
                            {
                                // default pointer checks - we don't know anything about the type, only the granularity
                                // the worst we can do is to ensure the pointer points to valid address
                                item = new CheckableDataPointer(this, name, area, offset, size, granularity, false);
                            }
                        }
                        break;
                    }
                case TypeClass.USERDEF:
                    // for each member we want to add a checkable
                    var userdefType = (IUserdefType)type;
                    // A missing signature for a user-defined type throws, which PrepareChecks
                    // catches and reports for this variable without stopping the run.
                    var userdefSign = comcon.GetSignatureById(userdefType.SignatureId);
                    if (userdefSign == null)
                    {
                        throw new Exception(string.Format("Can't find signature for user defined type {0}", userdefType));
                    }
                    
                    // Members of base signatures are visited too; each member gets a scope of its
                    // own declaring signature so its type sizes resolve correctly.
                    foreach (var signAndVar in PELTELOR.ElreVia.MemoryTools.Common.Utilities.FindAllVarsInclInherited(comcon, userdefSign))
                    {
                        ISignature innerSign = signAndVar.Item1;
                        var innerScope = comcon.CreateIScope(innerSign.Id);
                        IVariable innerVar = signAndVar.Item2;

                        // only relative members are of interest; the VFTable pointer of an inherited
                        // parent signature is ignored for the check
                        var isInherited = innerSign.Id != userdefSign.Id;
                        if (innerVar.DataLocation != null && innerVar.DataLocation.IsRelativ &&
                          !(isInherited && innerVar.Name == InstanceVFTablePointer))
                            {
                            if(!IsVarToIgnore(innerSign, innerVar))
                                {
                                    // Member offsets are relative to the instance, e.g. an
                                    // instance at offset 100 with a member at relative offset 8
                                    // yields an item at offset 108 in the same area.
                                    var innerOffset = offset + innerVar.DataLocation.Offset;
                                    AddItemForVar(comcon, innerScope, innerSign, innerVar, area, innerOffset, 
                                        nRelocationDisplacement, name);
                                }

                            }
                        
                        
                    }
                    break;
                default:
                    item = null;
                    break;
            }

            if (item != null)
            {
                AddItem(item);
            }
		}   

        /// <summary>
        /// Walks a signature's variables and records every variable marked as a buffer, recursing
        /// into user-defined members with their computed absolute address; baseAddress is the
        /// instance address for relative members.
        /// </summary>
        private void TrackCustomBuffers(ICompileContext10 comcon, ISignature sign, UInt64 baseAddress = 0)
        {
            foreach (IVariable var in sign.All)
            {
                if (var == null || var.DataLocation == null)
                {
                    // e.g. virtual vars from constant arrays
                    continue;
                }

                ulong address;
                if (var.DataLocation.IsRelativ)
                {
                    // A relative member's address is the instance address plus its offset; for
                    // top-level calls baseAddress is 0, so the result is just the offset.
                    address = baseAddress + (ulong)var.DataLocation.Offset;
                }
                else
                {
                    // Area 65535 is the auto area and is skipped silently, as are areas whose
                    // start address could not be read.
                    if (var.DataLocation.Area == 65535 || !_areaStartAddresses.ContainsKey(var.DataLocation.Area))
                    {
                        // auto area variables and areas skipped for an invalid start address
                        continue;
                    }
                    address = GetAbsoluteAddress(var.DataLocation.Area, var.DataLocation.Offset);
                }

                if (var.CompiledType != null)
                {
                    if (var.CompiledType.Class == TypeClass.USERDEF)
                    {
                        var userType = var.CompiledType as IUserdefType;
                        if (userType != null)
                        {
                            var userSign = comcon.GetSignatureById(userType.SignatureId);
                            if (userSign != null)
                            {
                                TrackCustomBuffers(comcon, userSign, address);
                            }
                        }
                    }
                    // pragma buffer has precedence over automatic pointer checking
                    else if (var.HasAttribute(MemoryCheckAttribute.NAME))
                    {
                        // The recorded size is the compiled type size in the declaring signature's
                        // scope, e.g. an ARRAY[0..99] OF BYTE adds a 100-byte range at its
                        // address.
                        if (var.GetAttributeValue(MemoryCheckAttribute.NAME) ==
                            MemoryCheckAttributeValue.is_buffer.ToString())
                        {
                            var scope = comcon.CreateIScope(sign.Id);
                            ulong size = (ulong)var.CompiledType.Size(scope);
                            _buffers.Add(address, size);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs over every signature so that IsBufferAddress can answer for any pointer target
        /// before the checks start.
        /// </summary>
        private void TrackCustomBuffers(ICompileContext10 comcon)
        {
            foreach (var sign in comcon.AllSignatures)
            {
                TrackCustomBuffers(comcon, sign);
            }
        }

        /// <summary>
        /// Resolves the project that owns the signature, the primary project or the library whose
        /// Id equals the signature's library path, and reports whether any enabled breakpoint
        /// exists on the signature's object in that project.
        /// </summary>
        private bool HasActiveBreakpoints(ISignature sign)
        {
            int handle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
           
            //library?
            if(!string.IsNullOrEmpty(sign.LibraryPath))
            {
                foreach(var p in APEnvironment.Engine.Projects.Projects)
                {
                    if(p.Id == sign.LibraryPath)
                    {
                        handle = p.Handle;
                        break;
                    }
                }
            }
            

            // A negative handle means no usable project, so the signature counts as having no
            // breakpoints.
            if (handle < 0)
            {
                return false;
            }
            return APEnvironment.BreakpointManager.GetBreakpoints(_appGuid, handle, sign.ObjectGuid).Any(b => b.IsEnabled);
        }
        
        /// <summary>
        /// The tests are ordered: an explicit ignore attribute wins, the implicit function-pointer
        /// signature is kept even though its name contains "IMPLICIT", and the remaining rules only
        /// apply when hidden symbols are to be hidden.
        /// </summary>
        public static bool IsSignToIgnore(ISignature sign)
        {
            bool ret = false;
            if (sign.HasAttribute(MemoryCheckAttribute.NAME) &&
                sign.GetAttributeValue(MemoryCheckAttribute.NAME) ==
                    MemoryCheckAttributeValue.ignore.ToString())
            {
                ret = true;
            }
            else if(sign.Name == ImplicitFunctionPointerSignName)
            {
                // do not skip because there are interesting pointers in it
                ret = false;
            }
            else if (GlobalState.hideHiddenSymbols && 
                APEnvironment.LanguageModelMgr.IsHiddenSignature(sign, GUIHidingFlags.HideVisu | GUIHidingFlags.SymbolicHidden))
            {
                ret = true;
            }
            else if (GlobalState.hideHiddenSymbols)
            {
                // Name-based fallback for generated signatures the hiding query did not flag, e.g.
                // any name containing "VISU" or "__SYMBOLS", or a library path starting with
                // "visu".
                if (sign.Name.Contains("IMPLICIT")
                    || sign.Name.Contains("VISU")
                    || sign.Name.Contains("ALARM")
                    || sign.Name.Contains("__SYMBOLS")
                    || (sign.LibraryPath != null && sign.LibraryPath.StartsWith("visu"))
                    )
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// A variable is ignored when its signature is, when it carries the ignore attribute, or
        /// when the language model reports it hidden for all hiding flags.
        /// </summary>
        public static bool IsVarToIgnore(ISignature sign, IVariable var)
        {
            if (IsSignToIgnore(sign))
            {
                return true;
            }

            if (var.HasAttribute(MemoryCheckAttribute.NAME))
            {
                if (var.GetAttributeValue(MemoryCheckAttribute.NAME) ==
                    MemoryCheckAttributeValue.ignore.ToString())
                {
                    return true;
                }
            }

            if (APEnvironment.LanguageModelMgr.IsHiddenVariable(var, GUIHidingFlags.All))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Fills the member variables with data needed by the MemoryChecker
		/// </summary>
		/// <returns>is successful</returns>
        private bool PrepareChecks()
        {
            // Get compile context
            var comcon = APEnvironment.LanguageModelMgr.GetCompileContext(_appGuid) as ICompileContext10;
            // Without a compile context nothing can be located, so earlier messages are replaced
            // by this single error and the run stops.
            if (comcon == null)
            {
                Messages.Clear();
                Messages.GenericError(string.Format(Strings.ErrNoCompileContextFound, _appGuid));
                return false;
            }

            // These must be set before any checkable is created, since item constructors and blob
            // building read them through this context.
            PointerSize = comcon.PointerSize;
            ByteOrder = comcon.Codegenerator.MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel;
            Relocator = comcon.Codegenerator as ICodeRelocater2;

		    // Visibility is ignored here so that every area of the application is considered; an
		    // empty list aborts the preparation.
		    var areaItems = Common.Utilities.GetAreaList(_appGuid, ignoreVisibility:true);
		    if (areaItems.Length == 0)
		    {
                Messages.GenericError(Strings.ErrLoadingAreas);
                return false;
            }

            // A missing online application throws rather than returning false; Check's catch turns
            // it into an "Unexpected error" message.
            var onlineApplication = APEnvironment.OnlineMgr.GetApplication(_appGuid);
            if (onlineApplication == null)
            {
                throw new Exception(Strings.ErrOnlineApplicationNotFound);
            }

            // build the dictionaries of the areas and their start addresses
			_areas = new LDictionary<int,IArea>();
            _areaStartAddresses = new LDictionary<int,ulong>();

            foreach (var item in areaItems)
            {
                // An area whose start address reads as 0 is left out of both dictionaries, so its
                // variables are later reported as in an invalid area and its code is not checked.
                var areaStartAddress = DataLoader.GetAreaStartAddress(onlineApplication, PointerSize, item.Index);
                if (areaStartAddress == 0)
                {
                    // invalid address, skip here
                    continue;
                }

                _areas[item.Index] = item;
                _areaStartAddresses[item.Index] = areaStartAddress;
            }

            // Initialize a VarFinder in case we need to find variables at pointer target addresses 
		    _varFinder.Initialize(_appGuid, _areas, _areaStartAddresses);


		    // Buffers are recorded before the items are built so the full buffer set is in place
		    // when Check later runs the items.
		    TrackCustomBuffers(comcon);

            // The total is the number of signatures, and the counter below advances for ignored
            // signatures too, so progress reaches the total.
            var signCount = comcon.AllSignatures.Count();
            var signCounter = 0;
            _progress.NextTask("Analyzing application", signCount, "signature(s)");

            // relocation displacement depends on the code generator of the target
            int nRelocationDisplacement = GetRelocationDisplacement(_appGuid);

            foreach(var sign in comcon.GetAllSignaturesFlatEx())
            {
                // Aborting here returns false, so Check stops before running any item.
                if (_progress.Aborting)
                {
                    Messages.GenericInfo(Strings.InfoAbortedByUser);
                    return false;
                }
                _progress.TaskProgress(signCounter.ToString(), 1);

                var scope = comcon.CreateIScope(sign.Id);   

                if (!IsSignToIgnore(sign))
                {   
                    var cp = comcon.GetCompiledPOUById(sign.Id);

                    // if signature is an interface or application or if it ain't have no allocated POU - ignore
                    // if we breakpoint a POU, we can't be sure about the data inside it, so we ignore
                    // ignore __RELOCATE__CODE and all POUs that end with __TOREMOVE

                    if (!((sign.GetFlag(SignatureFlag.Interface))
                        || (cp == null) || (cp.CompiledCode == null) || (cp.CompiledCode.Location == null) ||
                        (cp.Name == "__RELOCATE__CODE") || (cp.Name.EndsWith("__TOREMOVE")) ||
                        HasActiveBreakpoints(sign))) 
                    {
                        // check the code of the POU as a constant blob
                        var codeLocation = cp.CompiledCode.Location;
                        int codeArea = codeLocation.Area;
                        // A negative code area means the code location belongs to something
                        // located relative to another object, such as a sub-instance, and is not
                        // checked from here.
                        if(codeArea < 0)
                        {
                            // e.g. cp is an sub-instance of a function block
                            // can't check instance code location here, need to check from the outside
                        }
                        else if (_areas.ContainsKey(codeArea)) // areas skipped for an invalid start address aren't read
                        {
                            int codeOffset = codeLocation.Offset;

                            // The POU's compiled code is compared as a constant blob of CodeSize
                            // bytes at its code location, with the target's relocation
                            // displacement applied.
                            ICheckable checkableCode = CheckableConstBlob.CreateForCPOU(this, cp.Name, codeArea, codeOffset,
                                (int) cp.CompiledCode.CodeSize, cp, nRelocationDisplacement);
                            
                            if (checkableCode != null)
                            {
                                AddItem(checkableCode);
                            }
                        }

                    }

                    // Variables without a data location, such as virtual ones, have nothing in
                    // memory to check.
                    foreach (var var in sign.All)
                    {
                        if(var.DataLocation == null)
                            continue;
                     

                        // we don't like relative variables (this would require us to relativate all space for all instances) - 
                        // so we only add absolute variables 
                        if (var.DataLocation.IsRelativ == false)
                        {
                            int varArea = var.DataLocation.Area;
                            int varOffset = var.DataLocation.Offset;

                            // Absolute variables in an unread area are skipped; only those outside
                            // the auto area 65535 produce an info message.
                            if (!_areas.ContainsKey(varArea))
                            {
                                if (varArea != 65535) //Ignore autoarea variables
                                {
                              
                                    Messages.GenericInfo(string.Format(Strings.InfoSkippingVarInvalidArea, sign.OrgName, var.OrgName, varArea));
                                }
                                continue;
                            }

                            if(!IsVarToIgnore(sign, var))
                                {
                                    // A failure for one variable is reported with its name and the
                                    // run continues with the next variable.
                                    try
                                    {
                                        AddItemForVar(comcon, scope, sign, var, varArea, varOffset, nRelocationDisplacement);
                                    }
                                    catch (Exception e)
                                    {
                                        Messages.GenericError(string.Format(Strings.InfoSkippingVarUnexpectedError, 
                                            sign.OrgName, var.OrgName, e));
                                    }
                                }
                        }

                    }
                }
                signCounter++;
            }

            return true;

		}

        /// <summary>
        /// Checks all constraints and messages are added to Messages
        /// </summary>
        public void Check()
        {
            // Messages from any earlier run are cleared; the finally block shows the collected
            // messages however the method exits.
            Messages.Clear();
            try
            {
                // The lengthy operation must exist before PrepareChecks, which reports progress
                // and polls for abort through it.
                _progress = APEnvironment.Engine.StartLengthyOperation();
                _progress.Abortable = true;

                // check whether application was built
                if (!Common.Utilities.CoreDumpIsLoaded(Common.Utilities.ActiveApp) )
                {
                    
                    bool modified;
                    // The build state only matters when checking against a live application; with
                    // a core dump loaded the check proceeds even if the application changed.
                    if (!(APEnvironment.LanguageModelMgr.IsUpToDate(_appGuid, out modified)))
                    {
                        Messages.GenericError(Strings.ErrApplicationNotUpToDate);
                        return;
                    }
                }
  

                if (!PrepareChecks())
                {
                    return;
                }

                // The progress total is the number of stored items across all areas, not the
                // number of variables.
                var constraintCount = _checkablesPerArea.Values.Sum(v => v.Count);

                _progress.NextTask("Checking constraints", constraintCount, "item(s)");

                var errorCount = 0;
                var itemCheckCount = 0;

                var then = DateTime.Now;
                foreach (var area in _checkablesPerArea.Keys)
                {
                    // cache data for different constraints in the same area
                    // ReSharper disable once UseObjectOrCollectionInitializer
                    var areaDataLoader = new ChunkedDataLoader(_appGuid, _areas[area], PointerSize);
                    foreach (var offsetAndItem in _checkablesPerArea[area])
                    {
                        if (_progress.Aborting)
                        {
                            Messages.GenericInfo(Strings.InfoAbortedByUser);
                            return;
                        }
                        _progress.TaskProgress(itemCheckCount.ToString(), 1);
                        itemCheckCount++;

                        var offset = offsetAndItem.Key;
                        var item = offsetAndItem.Value;
                        if (_progress.Aborting)
                        {
                            Messages.GenericInfo(Strings.InfoAbortedByUser);
                            return;
                        }

                        bool result;
                        // The loader may return fewer bytes than requested when the item is too
                        // large for one read; that shorter result selects the chunked path below.
                        var data = areaDataLoader.GetData(this, offset, item.Size);

                        // ====================================================
                        // Chunked loading of constraint data:
                        // 
                        // some of the data may be too large to load in one single lmDumpImage
                        // in this case we will check the data by parts aligned to pointer size
                        // 
                        if (data.Length < item.Size)
                        {
                            // Only items implementing ICheckableByChunk may be larger than one
                            // read; any other type fails the cast and ends the run through the
                            // outer catch.
                            var chunkItem = (ICheckableByChunk)item;
                            int chunkOffset = 0;
                            while (true)
                            {
                                // A null result means the item needs more bytes; a value ends the
                                // loop as that item's verdict, so a chunked item must eventually
                                // return one.
                                var chunkResult = chunkItem.CheckChunk(data, chunkOffset);
                                if (chunkResult.HasValue)
                                {
                                    result = chunkResult.Value;
                                    break;
                                }
                                chunkOffset += data.Length;
                                // check can't be performed, load next chunks without the remainder to
                                // avoid byte alignment checks unaligned addresses
                                if (data.Length > PointerSize && !chunkResult.HasValue
                                    && data.Length % PointerSize != 0)
                                {
                                    // Example with a pointer size of 4: a 1030-byte chunk leaves
                                    // remainder 2, so the next read starts at 1028 and repeats the
                                    // last 2 bytes, keeping chunk starts pointer-aligned.
                                    var remainder = data.Length%PointerSize;
                                    chunkOffset -= remainder;
                                }
                                // The next read starts at the advanced offset and asks only for
                                // the bytes still needed, e.g. an item of 3000 bytes at chunk
                                // offset 1028 requests 1972 more.
                                data = areaDataLoader.GetData(this, offset + chunkOffset, item.Size - chunkOffset);

                            }
                        }
                        // normal constraint - all data needed is available
                        else
                        {
                            // The item receives exactly the bytes at its offset and returns false
                            // on a mismatch.
                            result = item.Check(data);
                        }
                        // ====================================================

                        if (!result)
                        {
                            // Items report their own messages; only the count of failures is kept
                            // here for the summary.
                            errorCount++;
                        }
                    } 
                }

                Messages.GenericInfo(string.Format(Strings.InfoNItemsCheckedMErrors, itemCheckCount, errorCount));
                var now = DateTime.Now;
                Messages.GenericInfo(string.Format(@"Check took {0}.", now-then));
            }
            catch (Exception e)
            {
                Messages.GenericError("Unexpected error: " + e.Message );
            }
            finally
            {
                // The operation is finished and cleared even after an early return or an
                // exception, so the next Check starts a fresh one.
                if (_progress != null)
                {
                    _progress.Finish();
                }
                _progress = null;
                Messages.Show();
            }
        }

        public bool IsValidAddress(ulong address)
        {
            // An address is valid when it lies in any read area's half-open range, e.g. start
            // 0x1000 and size 0x100 accept 0x10FF but not 0x1100.
            foreach (var area in _areas.Values)
            {
                var startAddress = _areaStartAddresses[area.Index];
                var endAddress = startAddress + (ulong) area.Size;

                if (address >= startAddress && address < endAddress)
                {
                    // validate checks only applid for app areas => must be valid
                    return true;
                }
            }
            return false;
        }

        public ulong GetAbsoluteAddress(int area, int offset)
        {
            return GetAbsoluteAddress(area, (ulong)offset);
        }

        public ulong GetAbsoluteAddress(int area, ulong offset)
        {
            // Only areas with a recorded start address can be resolved; other area indexes are not
            // in the dictionary.
            return _areaStartAddresses[area] + offset;
        }

        public IEnumerable<VarEntry> GetVariablesAt(ulong address)
        {
            // These lookups depend on the VarFinder set up in PrepareChecks, so checkables may
            // only call them during Check.
            return _varFinder.GetVariablesAt(address);
        }

        public bool HasVariableWithNameAt(string variableName, ulong address)
        {
            return _varFinder.HasVariableWithNameAt(variableName, address);
        }

        public bool HasVariableWithNamePrefixAt(string variableNamePrefix, ulong address)
        {
            return _varFinder.HasVariableWithNamePrefixAt(variableNamePrefix, address);
        }

        public bool HasCompatibleTypeAt(IScope2 scope, ICompiledType2 type, ulong address)
        {
            return _varFinder.HasCompatibleTypeAt(scope, type, address);
        }

        #endregion

        #region Static

        /// <summary>
        /// Get the current online application
        /// </summary>
        /// <returns>IOnlineApplication or null if no log in</returns>
        public static IOnlineApplication GetActiveOnlineApp(bool silent)
        {
            // Returns null with a message, unless silent is set, when there is no primary project,
            // no active application, or the application is not logged in.
            IProject prj = APEnvironment.Engine.Projects.PrimaryProject;
            if(prj == null)
            {
                if (!silent)
                {
                    Messages.GenericError(Strings.ErrNoPrimaryProject);
                }
                return null;
            }
            
            var appGuid = prj.ActiveApplication;
            
            if (appGuid == Guid.Empty)
            {
                if (!silent)
                {
                    Messages.GenericError(Strings.ErrNoActiveApplication);
                }
                return null;
            }

            // make sure we're logged in
            var app = APEnvironment.OnlineMgr.GetApplication(appGuid);
            if (app == null || !app.IsLoggedIn)
            {
                if (!silent)
                {
                    Messages.GenericError(Strings.ErrAppplicationNotLoggedIn);
                }
                return null;
            }

            return app;
        }

        public static void CheckOnlineApp(IOnlineApplication onlineApp)
        {
            // Each call uses a fresh checker, so items, buffers and areas from an earlier run are
            // not reused.
            var checker = new MemoryChecker(onlineApp.ApplicationGuid);
            checker.Check();
        }

        #endregion

        public bool IsBufferAddress(ulong address)
        {
            // True when the address falls in a range recorded by TrackCustomBuffers.
            return _buffers.IsBufferAddress(address);
        }

        public bool InstanceImplementsInterface(int instanceID, int interfaceID)
        {
            
            // Follows the inheritance chain of the instance and the chain of each interface it
            // lists, returning true at the first match; a missing signature ends that path with
            // false.
            var comcon = APEnvironment.LanguageModelMgr.GetCompileContext(_appGuid);
            // get instance and interfaces
            var instanceSign = comcon.GetSignatureById(instanceID);
            if (instanceSign == null)
            {
                return false;
            }

            // -1 marks a signature without a base; otherwise the base is compared directly and
            // then searched recursively for the interface.
            if (instanceSign.BaseSignatureId != -1)
            {
                if (instanceSign.BaseSignatureId == interfaceID)
                {
                    return true;
                }
                else if (InstanceImplementsInterface(instanceSign.BaseSignatureId, interfaceID))
                {
                    return true;
                }
            }
             
            // Each listed interface is compared directly first; it is only searched further when
            // it has a base signature of its own.
            foreach (var interfaceSignID in instanceSign.InterfaceIds)
            {
                // is instance interface
                if (interfaceSignID == interfaceID)
                {
                    return true;
                }

                // also checks inherited
                var interfaceSign = comcon.GetSignatureById(interfaceSignID);
                if (interfaceSign == null)
                {
                    continue;
                }
                if (interfaceSign.BaseSignatureId != -1)
                {
                    if (InstanceImplementsInterface(interfaceSignID, interfaceID))
                    {
                        return true;
                    }
                }
             }
            return false;
        }
    }

}
