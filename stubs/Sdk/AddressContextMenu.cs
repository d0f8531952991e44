// Stand-in for the IDE SDK's address context-menu extensions (PELTELOR.ElreVia): other plug-ins
// add items for an address to the memory view's context menu through these.
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia
{
  public interface IAddressContextMenuExtension
  {
    string LocalizedName { get; }
    Icon Icon { get; }
    bool IsEnabled { get; }
    void Process();
  }

  public interface IAddressContextMenuExtensionProvider
  {
    IEnumerable<IAddressContextMenuExtension> GetExtensionsForAbsoluteAddress(ILMCompiledApplicationSet compileContext, ulong absoluteAddress, int pointerSize);
    IEnumerable<IAddressContextMenuExtension> GetExtensionsForAddress(ILMCompiledApplicationSet compileContext, int areaIndex, ulong offset);
  }
}
