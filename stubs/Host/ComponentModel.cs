// Stand-in for the IDE's component model: injects providers of the host's services into a plug-in's properties.
using System;
using System.Collections.Generic;
using System.Reflection;
using PELTELOR.ElreVia.Core.ComponentModel;

namespace ElreVia.Host
{
  public class HostComponentModel : IComponentModel
  {
    public void InjectDependencies(object target, Type type)
    {
      foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
      {
        var arg = p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : null;
        object provider = null;
        if (p.IsDefined(typeof(InjectSingleInstanceAttribute)))
          provider = Activator.CreateInstance(typeof(SharedProvider<>).MakeGenericType(arg));
        else if (p.GetCustomAttribute<InjectSpecificInstanceAttribute>() is InjectSpecificInstanceAttribute specific)
          provider = Activator.CreateInstance(typeof(SpecificProvider<>).MakeGenericType(arg), specific.TypeGuid);
        else if (p.IsDefined(typeof(InjectMultipleInstancesAttribute)))
          provider = Activator.CreateInstance(typeof(MultipleProvider<>).MakeGenericType(arg));
        if (provider != null)
          p.GetSetMethod(true).Invoke(target, new[] { provider });
      }
      (target as IDependencyInjectable)?.InjectionComplete();
    }

    // Each provider resolves from the current session at each access: the plug-in keeps its providers for the whole process.
    class SharedProvider<T> : ISharedSingleInstanceProvider<T>
    {
      public T Value => HostSession.Current.Get<T>();
    }

    class SpecificProvider<T> : ISingleInstanceProvider<T>
    {
      readonly Guid typeGuid;
      public SpecificProvider(Guid typeGuid) { this.typeGuid = typeGuid; }
      public T Create() => HostSession.Current.Create<T>(typeGuid);
    }

    class MultipleProvider<T> : ISharedMultipleInstancesProvider<T>
    {
      public IEnumerable<T> Value => HostSession.Current.All<T>();
    }
  }
}
