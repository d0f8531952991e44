// Stand-in for the IDE's object manager (the project file's device and applications), its target settings and option storage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceIdentification;
using PELTELOR.ElreVia.DeviceObject;

namespace ElreVia.Host
{
  public class ObjectManager : IObjectManager
  {
    readonly ProjectFile project;
    public ObjectManager(ProjectFile project) { this.project = project; }

    MetaObject Find(int handle, Guid guid)
    {
      if (handle != HostSession.ProjectHandle)
        return null;
      var d = project.Device;
      if (guid == d.Guid)
        return new MetaObject(guid, Guid.Empty, d.Name, new DeviceObject(d));
      var app = project.Applications.FirstOrDefault(a => a.Guid == guid);
      return app == null ? null : new MetaObject(guid, d.Guid, app.Name, new ApplicationObject(app));
    }

    public Guid[] GetAllObjects(int handle) =>
      handle == HostSession.ProjectHandle ? new[] { project.Device.Guid }.Concat(project.Applications.Select(a => a.Guid)).ToArray() : new Guid[0];
    public bool ExistsObject(int handle, Guid guid) => Find(handle, guid) != null;
    public IMetaObjectStub GetMetaObjectStub(int handle, Guid guid) => Find(handle, guid);
    public IMetaObject GetObjectToRead(int handle, Guid guid) => Find(handle, guid);
    public string GetFullName(int handle, Guid guid)
    {
      var o = Find(handle, guid);
      return o == null || o.ParentObjectGuid == Guid.Empty ? o?.Name : project.Device.Name + "." + o.Name;
    }
    public event ObjectEventHandler ObjectAdded { add { } remove { } }
    public event ObjectRemovedEventHandler ObjectRemoved { add { } remove { } }
    public event ObjectRenamedEventHandler ObjectRenamed { add { } remove { } }
  }

  public class MetaObject : IMetaObject
  {
    public MetaObject(Guid guid, Guid parent, string name, IObject o) { ObjectGuid = guid; ParentObjectGuid = parent; Name = name; Object = o; }
    public int ProjectHandle => HostSession.ProjectHandle;
    public Guid ObjectGuid { get; }
    public Guid ParentObjectGuid { get; }
    public string Name { get; }
    public Type ObjectType => Object.GetType();
    public IObject Object { get; }
  }

  public class DeviceObject : IDeviceObject, IDeviceIdentification
  {
    public DeviceObject(DeviceInfo device) { Device = device; }
    public DeviceInfo Device { get; }
    public IDeviceIdentification DeviceIdentification => this;
    public int Type => (int)Device.Type;
    public string Id => Device.Id;
    public string Version => Device.Version;
  }

  public class ApplicationObject : IApplicationObject
  {
    public ApplicationObject(AppInfo application) { Application = application; }
    public AppInfo Application { get; }
  }

  /// <summary>The manager, collection and provider of target settings, and the one device's settings.</summary>
  public class TargetSettings : ITargetSettingsManager, ITargetSettingsCollection, ITargetSettingsProvider, ITargetSettings
  {
    readonly DeviceInfo device;
    public TargetSettings(ProjectFile project) { device = project.Device; }
    public ITargetSettingsCollection Settings => this;
    public ITargetSettings GetTargetSettingsById(IDeviceIdentification id) => id != null && id.Type == device.Type && id.Id == device.Id ? this : null;
    public IRegisteredTargetSetting GetSetting(string path) => new TargetSetting(path);
    public string GetValue(string path) => device.Settings.TryGetValue(path, out var v) ? v : null;
  }

  /// <summary>A setting read from the device's settings; false, 0 or null where absent.</summary>
  public class TargetSetting : IRegisteredTargetSetting
  {
    public TargetSetting(string path) { Path = path; }
    public string Path { get; }
    public bool GetBoolValue(ITargetSettings settings) => GetStringValue(settings) is string s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
    public int GetIntValue(ITargetSettings settings) => GetStringValue(settings) is string s ? (int)ProjectFile.ParseNumber(s) : 0;
    public double GetRealValue(ITargetSettings settings) => GetStringValue(settings) is string s ? double.Parse(s, CultureInfo.InvariantCulture) : 0;
    public string GetStringValue(ITargetSettings settings) => settings?.GetValue(Path);
    public string GetCDATAValue(ITargetSettings settings) => GetStringValue(settings);
    public string Documentation => throw new NotSupportedException();
    public object DefaultValue => throw new NotSupportedException();
    public object RecommendedValue => throw new NotSupportedException();
    public Version CompilerVersion => throw new NotSupportedException();
    public Version RuntimeVersion => throw new NotSupportedException();
    public string RequiredRuntimeComponents => throw new NotSupportedException();
  }

  /// <summary>Options kept in memory for the session.</summary>
  public class OptionStorage : IOptionStorage
  {
    readonly Dictionary<OptionRoot, OptionKey> roots = new Dictionary<OptionRoot, OptionKey>();
    public IOptionKey GetRootKey(OptionRoot root) => roots.TryGetValue(root, out var k) ? k : roots[root] = new OptionKey();
  }

  public class OptionKey : IOptionKey
  {
    readonly Dictionary<string, OptionKey> subKeys = new Dictionary<string, OptionKey>();
    readonly Dictionary<string, object> values = new Dictionary<string, object>();
    public IOptionKey CreateSubKey(string name) => subKeys.TryGetValue(name, out var k) ? k : subKeys[name] = new OptionKey();
    public bool HasValue(string name, Type type) => values.TryGetValue(name, out var v) && type.IsInstanceOfType(v);
    public object this[string name]
    {
      get => values.TryGetValue(name, out var v) ? v : null;
      set => values[name] = value;
    }
  }
}
