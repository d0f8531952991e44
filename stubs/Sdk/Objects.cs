// Stand-in for the IDE SDK's object manager types (PELTELOR.ElreVia.Core.Objects), and the
// device and application object interfaces that the plug-in tests object types against.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
  public interface IObject { }

  public interface IMetaObjectStub
  {
    int ProjectHandle { get; }
    Guid ObjectGuid { get; }
    Guid ParentObjectGuid { get; }
    string Name { get; }
    Type ObjectType { get; }
  }

  public interface IMetaObject : IMetaObjectStub
  {
    IObject Object { get; }
  }

  public class ObjectEventArgs : EventArgs
  {
    public ObjectEventArgs(int nProjectHandle, Guid objectGuid) { ProjectHandle = nProjectHandle; ObjectGuid = objectGuid; }
    public int ProjectHandle { get; }
    public Guid ObjectGuid { get; }
  }

  public class ObjectRemovedEventArgs : ObjectEventArgs
  {
    public ObjectRemovedEventArgs(IMetaObject metaObject) : base(metaObject.ProjectHandle, metaObject.ObjectGuid) { MetaObject = metaObject; }
    public IMetaObject MetaObject { get; }
  }

  public class ObjectRenamedEventArgs : ObjectEventArgs
  {
    public ObjectRenamedEventArgs(int nProjectHandle, Guid objectGuid, string stOldName) : base(nProjectHandle, objectGuid) { OldName = stOldName; }
    public string OldName { get; }
  }

  public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
  public delegate void ObjectRemovedEventHandler(object sender, ObjectRemovedEventArgs e);
  public delegate void ObjectRenamedEventHandler(object sender, ObjectRenamedEventArgs e);

  public interface IObjectManager
  {
    Guid[] GetAllObjects(int nProjectHandle);
    bool ExistsObject(int nProjectHandle, Guid objectGuid);
    IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);
    IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);
    string GetFullName(int nProjectHandle, Guid objectGuid);
    event ObjectEventHandler ObjectAdded;
    event ObjectRemovedEventHandler ObjectRemoved;
    event ObjectRenamedEventHandler ObjectRenamed;
  }
}

namespace PELTELOR.ElreVia.DeviceObject
{
  public interface IDeviceObject : Core.Objects.IObject
  {
    DeviceIdentification.IDeviceIdentification DeviceIdentification { get; }
  }
}

namespace PELTELOR.ElreVia.DeviceIdentification
{
  public interface IDeviceIdentification
  {
    int Type { get; }
    string Id { get; }
    string Version { get; }
  }
}

namespace PELTELOR.ElreVia.ApplicationObject
{
  public interface IApplicationObject : Core.Objects.IObject { }
}
