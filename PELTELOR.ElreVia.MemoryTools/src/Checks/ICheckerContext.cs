using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// context information used by checkable instances
    /// </summary>
    internal interface ICheckerContext
    {
        /// <summary>
        /// the size of a pointer on the target
        /// </summary>
        int PointerSize { get; }

        /// <summary>
        /// the byte order of the target
        /// </summary>
        ByteOrder ByteOrder { get; }

        bool IsValidAddress(ulong address);

        ulong GetAbsoluteAddress(int area, int offset);

        ulong GetAbsoluteAddress(int area, ulong offset);

        bool HasCompatibleTypeAt(IScope2 scope, ICompiledType2 type, ulong address);

        bool HasVariableWithNameAt(string variableName, ulong address);

        bool HasVariableWithNamePrefixAt(string variableNamePrefix, ulong address);

        bool InstanceImplementsInterface(int instanceID, int interfaceID);

        IEnumerable<VarEntry> GetVariablesAt(ulong address);

        ICodeRelocater2 Relocator { get; }

        bool IsBufferAddress(ulong address);

        int GetInterfaceOffset(IVirtualFunctionTable2 vftable, int id);
    }
}
