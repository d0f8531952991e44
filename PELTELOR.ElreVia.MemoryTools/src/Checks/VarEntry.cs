/*
 * Pairs a variable name with its compiled type; both are set once in the constructor and cannot
 * change afterwards.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class VarEntry
    {
        public string Name { get; }
        public PELTELOR.ElreVia.Core.LanguageModel.ICompiledType Type { get; }

        public VarEntry(string name, ICompiledType type)
        {
            Name = name;
            Type = type;
        }
    }
}
