/*
 * Registers the memory_check attribute with the language model: the GUID-tagged provider builds a
 * new one-element array holding a fresh MemoryCheckAttribute on each read.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using  PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    [TypeGuid("{7ECA6883-F12C-46FA-B049-7C1C8C4F2008}")]
    class Attributes : IAttributeProvider
    {
        public IEnumerable<IAttribute> ProvidedAttributes
        {
            get
            {
                return new IAttribute[] { new MemoryCheckAttribute() };
            }
        }
    }
}
