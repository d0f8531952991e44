// Stand-in for the IDE SDK's component model (PELTELOR.ElreVia.Core.ComponentModel): dependency
// injection of the IDE's services into a plug-in. The host program sets Singleton.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.ComponentModel
{
  public interface IDependencyInjectable
  {
    void InjectionComplete();
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class InjectSingleInstanceAttribute : Attribute
  {
    public bool Shared { get; set; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class InjectSpecificInstanceAttribute : Attribute
  {
    public InjectSpecificInstanceAttribute(string typeGuid) { TypeGuid = new Guid(typeGuid); }
    public Guid TypeGuid { get; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class InjectMultipleInstancesAttribute : Attribute
  {
    public bool Optional { get; set; }
    public bool Shared { get; set; }
  }

  public interface ISharedSingleInstanceProvider<out T>
  {
    T Value { get; }
  }

  public interface ISingleInstanceProvider<out T>
  {
    T Create();
  }

  public interface ISharedMultipleInstancesProvider<out T>
  {
    IEnumerable<T> Value { get; }
  }

  public interface IComponentModel
  {
    void InjectDependencies(object target, Type type);
  }

  public static class ComponentModel
  {
    /// <summary>The component model of the running host.</summary>
    public static IComponentModel Singleton { get; set; }
  }
}
