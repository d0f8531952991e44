// Stand-in for the IDE SDK's component attributes (PELTELOR.ElreVia.Core.Components).
using System;

namespace PELTELOR.ElreVia.Core.Components
{
  /// <summary>Registers a class with the component model under a guid.</summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
  public sealed class TypeGuidAttribute : Attribute
  {
    public TypeGuidAttribute(string guid) { Guid = new Guid(guid); }
    public Guid Guid { get; }
  }

  /// <summary>Marks a released type of the SDK; no behaviour.</summary>
  public sealed class ReleasedClassAttribute : Attribute { }
  public sealed class ReleasedInterfaceAttribute : Attribute { }
  public sealed class ReleasedDelegateAttribute : Attribute { }
}
