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
  public class ReleasedAttribute : Attribute { }
  public sealed class ReleasedClassAttribute : ReleasedAttribute { }
  public sealed class ReleasedInterfaceAttribute : ReleasedAttribute { }
  public sealed class ReleasedDelegateAttribute : ReleasedAttribute { }
  public sealed class ReleasedEnumAttribute : ReleasedAttribute { }
  public sealed class ReleasedStructAttribute : ReleasedAttribute { }
  public sealed class ReleasedMemberAttribute : ReleasedAttribute { }
}
