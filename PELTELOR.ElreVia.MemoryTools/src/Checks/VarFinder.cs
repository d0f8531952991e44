/*
 * Resolves a memory address to the compiled variables, members and array elements that start
 * exactly there, together with their compiled types. Initialize stores the areas, their start
 * addresses and the compile context, and defers indexing; the first query builds, per area, an
 * offset-sorted list of every absolutely located variable. A query turns the address into an area
 * and offset and takes the indexed variables whose byte range covers that offset. It then descends
 * through user-defined types, their base signatures and array elements, yielding a VarEntry for
 * each item whose own offset matches. GetTypesAt and the Has methods filter that sequence, and
 * Initialize must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class VarFinder
    {
        #region Helper Classes
        /// <summary>
        /// One absolutely located variable: its area offset and byte size, together with the
        /// signature that declares it.
        /// </summary>
        class VariableRoot
        {
            public readonly int Offset;
            public readonly int Size;
            public readonly _ISignature Signature;
            public readonly _IVariable Variable;
            public VariableRoot(int offset, int size, _ISignature signature, _IVariable variable)
            {
                this.Offset = offset;
                this.Size = size;
                this.Signature = signature;
                this.Variable = variable;
            }
        }
        /// <summary>
        /// Offset-sorted roots of one area, used to find the roots whose byte range covers an
        /// offset.
        /// </summary>
        class VariableIntervalMap
        {
            readonly LList<VariableRoot> Roots;

            public VariableIntervalMap(IEnumerable<VariableRoot> roots)
            {
                this.Roots = roots.OrderBy((VariableRoot r) => r.Offset).ToLList();
            }

            public IEnumerable<VariableRoot> Intersecting(int offset)
            {
                // Roots are ascending, so this loop stops at index 0 whenever any root starts at
                // or before offset; otherwise it runs to the end and nothing is yielded.
                int i = 0;
                while (i < Roots.Count)
                {
                    // Roots[i] <= offset
                    if (Roots[i].Offset <= offset)
                        break;

                    ++i;
                }

                // Walks on until a root starts past offset. For example, roots at 0 (size 10), 4
                // (size 2) and 20 (size 4) with offset 5 yield the first two and stop at 20.
                while (i < Roots.Count)
                {
                    if (offset < Roots[i].Offset) // Roots[i] > offset
                        yield break;

                    if (offset < Roots[i].Offset + Roots[i].Size)
                        yield return Roots[i];

                    ++i;
                }
            }
        }
        #endregion

        ICompileContext10 _compileContext;
        /// <summary>
        /// Maps an area index to its roots; built on the first access to Value and reused
        /// afterwards.
        /// </summary>
        Lazy<Dictionary<int /*area*/, VariableIntervalMap>> _lazyRoots;
        LDictionary<int, IArea> _areas;
        LDictionary<int, ulong> _areaStartAddresses;

        /// <summary>
        /// Finds the area whose half-open range [start, start + size) holds the address, skipping
        /// areas without a start address. Example: start 0x2000, size 0x100 and address 0x2010 give
        /// offset 16. On no match, both outputs stay -1.
        /// </summary>
        bool GetAreaOffset(ulong address, out int area, out int offset)
        {
            area = offset = -1;
            foreach (var areaItem in _areas.Values)
                // if no address is there ignore this area.
                if (_areaStartAddresses.ContainsKey(areaItem.Index))
                {
                    ulong startAddress = _areaStartAddresses[areaItem.Index];
                    ulong endAddress = startAddress + (ulong)areaItem.Size;

                    if (address >= startAddress && address < endAddress)
                    {
                        area = areaItem.Index;
                        offset = (int)(address - startAddress);
                        return true;
                    }
                }
            return false;
        }

        public void Initialize(Guid appGuid, LDictionary<int, IArea> areas, LDictionary<int, ulong> areaStartAddresses)
        {
            // Creating the Lazy before the fields are assigned works because CalculateVarRoots
            // runs only on first use; calling Initialize again discards the previous index.
            _lazyRoots = new Lazy<Dictionary<int, VariableIntervalMap>>(CalculateVarRoots);
            _compileContext = APEnvironment.LanguageModelMgr.GetCompileContext(appGuid) as ICompileContext10;
            _areas = areas;
            _areaStartAddresses = areaStartAddresses;
        }

        /// <summary>
        /// Expands a value of type ct located at baseOffset and yields the nested entries that
        /// start at offsetToFind. Types other than user-defined types and IArrayType2 arrays yield
        /// nothing.
        /// </summary>
        IEnumerable<VarEntry> GetVarsForTypeAt(int areaToFind, int offsetToFind, ICompiledType ct, IScope scope, int? baseOffset, string baseName)
        {
            if (ct.Class == TypeClass.USERDEF)
            {
                // Get variables for extend type
                IUserdefType udType = (IUserdefType)ct;
                _ISignature udsign = (_compileContext.GetSignatureById(udType.SignatureId)) as _ISignature;
                if (udsign != null)
                {
                    IEnumerable<VarEntry> varsInType = GetVariablesAt(areaToFind, offsetToFind, udsign, baseOffset, baseName);

                    foreach (VarEntry varEntry in varsInType)
                    {
                        yield return varEntry;
                    }

                    //Check if also base signatures has variables for given offset.
                    int baseId = udsign.BaseSignatureId;
                    // Members declared in base signatures are searched with the same baseOffset,
                    // following the chain until BaseSignatureId is -1.
                    while (baseId != -1)
                    {
                        _ISignature baseSign = (_compileContext.GetSignatureById(baseId)) as _ISignature;
                        IEnumerable<VarEntry> varsInBaseType = GetVariablesAt(areaToFind, offsetToFind, baseSign, baseOffset, baseName);
                        foreach (VarEntry varEntry in varsInBaseType)
                            yield return varEntry;

                        baseId = baseSign.BaseSignatureId;
                    }
                }
            }
            else if ((ct.Class == TypeClass.T_ARRAY) && (ct is IArrayType2))
            {
                // Get variables for each element in array.
                bool isConst;
                IArrayType2 arrayType = ct as IArrayType2;
                int nElements = arrayType.GetNumOfElements((IScope5)scope, out isConst);
                ICompiledType baseType = ct.BaseType;
                if (baseType == null)
                    yield break;
                int baseSize = baseType.Size(scope);
                // Elements lie back to back from the array's offset. Example: an array of four
                // 2-byte elements at 100 named P.arr, searched at 104, yields P.arr[2], since
                // element i starts at 100 + 2 * i.
                int offset = baseOffset.HasValue ? baseOffset.Value : 0;

                for (int i = 0; i < nElements; ++i)
                {
                    string name = String.Format("{0}[{1}]", baseName, i);
                    if (offset == offsetToFind)
                        yield return new VarEntry(name, baseType);


                    // Each element is expanded too, so members of structured elements are found
                    // under names like P.arr[2].a.
                    IEnumerable<VarEntry> varsInBaseType = GetVarsForTypeAt(areaToFind, offsetToFind, baseType, scope, offset, name);
                    foreach (VarEntry varEntry in varsInBaseType)
                        yield return varEntry;
                    
                    baseOffset = baseOffset + baseSize;
                    offset += baseSize;
                }
            }
        }

        /// <summary>
        /// Computes the variable's area offset and returns true only if it lies in areaToFind and
        /// its positive-size byte range covers offsetToFind. A relative location counts only inside
        /// an instance, where baseOffset is given, and is taken to lie in the searched area.
        /// Example: offset 100 with size 4 covers 100 to 103, so 104 is rejected.
        /// </summary>
        bool PreprocessVariable(_IVariable var,
                                        IScope scope,
                                        int areaToFind,
                                        int offsetToFind,
                                        int? baseOffset,
                                        out int offset,
                                        out ICompiledType ct)
        {
            offset = 0;
            ct = null;

            if ((var.DataLocation == null) || (var.CompiledType == null))
            {
                return false;
            }
            int areaFound;
            if (var.DataLocation.IsRelativ)
            {
                if (baseOffset.HasValue)
                {
                    areaFound = areaToFind;
                    offset = baseOffset.Value + var.DataLocation.Offset;
                }
                else
                    return false;
            }
            else
            {
                areaFound = var.DataLocation.Area;
                offset = var.DataLocation.Offset;
            }

            if (areaFound != areaToFind) return false;
            if (offset > offsetToFind) return false; //Too late

            // Get size of each variable to know if it covers wanted offset.
            ct = var.CompiledType;
            int size = ct.Size(scope);
            if (size <= 0) return false;

            if (offsetToFind >= offset + size) return false;
            return true;
        }

        public IEnumerable<VarEntry> GetVariablesAt(ulong address)
        {
            int areaToFind;
            int offsetToFind;
            if (!GetAreaOffset(address, out areaToFind, out offsetToFind))
                yield break;

            VariableIntervalMap intervalMap;
            if (!_lazyRoots.Value.TryGetValue(areaToFind, out intervalMap))
                yield break;

            foreach (var signatureAndVariable in intervalMap.Intersecting(offsetToFind))
            {
                IScope scope = _compileContext.CreateIScope(signatureAndVariable.Signature.Id);
                if (scope == null)
                    continue;

                int offset;
                ICompiledType ct;
                // Roots are absolutely located, so no base offset is passed; the call still
                // confirms the area and the coverage.
                if (!PreprocessVariable(signatureAndVariable.Variable, scope, areaToFind, offsetToFind, null, out offset, out ct))
                    continue;

                // The root keeps its plain name, while nested entries are prefixed with the
                // signature name. For example, a root x declared in S at 100, with member a at
                // relative offset 0, yields x and then S.x.a.
                if (offset == offsetToFind)
                    yield return new VarEntry(signatureAndVariable.Variable.Name, ct);

                //Expand variables if type is userdefined or array
                IEnumerable<VarEntry> varsForUserdefOrArrayType = GetVarsForTypeAt(areaToFind, offsetToFind, ct, scope, offset,
                    signatureAndVariable.Signature.Name + "." + signatureAndVariable.Variable.Name);

                foreach (VarEntry varEntry in varsForUserdefOrArrayType)
                    yield return varEntry;
            } //foreach
        }

        public IEnumerable<ICompiledType2> GetTypesAt(ulong address)
        {
            // Lazily projects the entries to their types and drops those that do not implement
            // ICompiledType2.
            return GetVariablesAt(address).Select(v => v.Type).OfType<ICompiledType2>();
        }

        public bool HasCompatibleTypeAt(IScope2 scope, ICompiledType2 type, ulong address)
        {
            foreach (ICompiledType2 varType in GetTypesAt(address))
            {
                if(varType.IsCompatible(type, scope))
                    return true;

                // blackbox types cause problems.. They work ONLY in combination with array types
                if ((((IType)type).Class == TypeClass.T_ARRAY) &&
                    (((IType)varType).Class == TypeClass.T_ARRAY) &&
                    ((varType.BaseType as ICompiledType2).IsCompatible(type.BaseType, scope)))
                    return true;
            }
            return false;
        }

        public bool HasVariableWithNameAt(string variableName, ulong address)
        {
            foreach (VarEntry varEntry in GetVariablesAt(address))
            {
                // Exact, case-sensitive comparison, so a root matches by its plain name and a
                // nested entry only by its full dotted name.
                if (varEntry.Name == variableName) return true;
            }
            return false;
        }

        public bool HasVariableWithNamePrefixAt(string variableNamePrefix, ulong address)
        {
            foreach (VarEntry varEntry in GetVariablesAt(address))
            {
                // StartsWith without a comparison argument compares using the current culture.
                if (varEntry.Name.StartsWith(variableNamePrefix)) return true;
            }
            return false;
        }

        /// <summary>
        /// Yields entries for the variables of sign that cover offsetToFind, adding relative
        /// offsets to baseOffset and prefixing names with baseName.
        /// </summary>
        IEnumerable<VarEntry> GetVariablesAt(int areaToFind, int offsetToFind, _ISignature sign, int? baseOffset, string baseName)
        {
            IScope scope = _compileContext.CreateIScope(sign.Id);
            if (scope == null)
                yield break;

            var vars = sign.AllVariables;
            // Get properties from and therefore offset of each variable
            foreach (_IVariable var in vars)
            {
                int offset;
                ICompiledType ct;
                if (!PreprocessVariable(var, scope, areaToFind, offsetToFind, baseOffset, out offset, out ct))
                    continue;

                if (offset == offsetToFind)
                    yield return new VarEntry(var.Name, ct);

                //Expand variables if type is userdefined or array
                IEnumerable<VarEntry> varsForUserdefOrArrayType = GetVarsForTypeAt(areaToFind, offsetToFind, ct, scope, offset, baseName + "." + var.Name);
                foreach (VarEntry varEntry in varsForUserdefOrArrayType)
                    yield return varEntry;
            }
        }

        /// <summary>
        /// Builds the per-area index from all signatures. Only variables with a data location, a
        /// compiled type, an absolute location in one of the known areas and a positive size become
        /// roots; relatively located members are reached later through expansion.
        /// </summary>
        Dictionary<int, VariableIntervalMap> CalculateVarRoots()
        {
            Dictionary<int, LList<VariableRoot>> areaToRoots = new Dictionary<int, LList<VariableRoot>>();
            foreach (_ISignature sign in _compileContext.AllSignatures)
            {
                IScope scope = _compileContext.CreateIScope(sign.Id);
                if (scope == null)
                    continue;

                foreach (_IVariable var in sign.AllVariables)
                    if (var.DataLocation != null && var.CompiledType != null && !var.DataLocation.IsRelativ)
                    {
                        int areaFound = var.DataLocation.Area;

                        if (!_areas.ContainsKey(areaFound))
                            continue;
                        int offset = var.DataLocation.Offset;
                        int size = var.CompiledType.Size(scope);
                        if (size > 0)
                        {
                            VariableRoot root = new VariableRoot(offset, size, sign, var);
                            LList<VariableRoot> rootList;
                            if (areaToRoots.TryGetValue(areaFound, out rootList))
                                rootList.Add(root);
                            else
                                areaToRoots[areaFound] = new LList<VariableRoot>() { root };
                        }
                    }
            }
            // Each area's list is sorted by offset inside VariableIntervalMap.
            return areaToRoots.ToDictionary((t) => t.Key, (t) => new VariableIntervalMap(t.Value));
        }
    }
}
