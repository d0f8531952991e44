// Stand-in for the IDE SDK's option storage (PELTELOR.ElreVia.Core.Options) and the base class of
// serializable option values (PELTELOR.ElreVia.Core).
using System;

namespace PELTELOR.ElreVia.Core.Options
{
  public enum OptionRoot { User, Project }

  public interface IOptionKey
  {
    IOptionKey CreateSubKey(string stName);
    bool HasValue(string stName, Type type);
    object this[string stName] { get; set; }
  }

  public interface IOptionStorage
  {
    IOptionKey GetRootKey(OptionRoot root);
  }
}

namespace PELTELOR.ElreVia.Core
{
  /// <summary>Base class of objects that the IDE can store; storage is by value in the stand-in.</summary>
  public abstract class GenericObject2 { }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
  public sealed class StorageVersionAttribute : Attribute
  {
    public StorageVersionAttribute(string version) { Version = version; }
    public string Version { get; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class DefaultSerializationAttribute : Attribute
  {
    public DefaultSerializationAttribute(string name) { Name = name; }
    public string Name { get; }
  }
}
