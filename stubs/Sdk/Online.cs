// Stand-in for the IDE SDK's online types (PELTELOR.ElreVia.Core.Online): the online manager,
// online applications and devices, monitoring and the breakpoint hit-count condition.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
  public enum HitCountCondition { Always, Equal, GreaterEqual, Multiple }

  /// <summary>The state of a monitored value.</summary>
  public enum VarRefState
  {
    InProgress = 0,
    Valid = 1,
    MonitoringSuspended = 2,
    Invalid = 3,
  }

  public enum DeviceOperatingMode { None, Operational, HardwareTest, Debug, Maintenance }

  public enum TargetProperties { ProgramLogging }

  public enum ContentAlignment { Align40, Align41, Align42, Align43 }

  public class OnlineEventArgs : EventArgs
  {
    public OnlineEventArgs(Guid guidObject) { GuidObject = guidObject; }
    public Guid GuidObject { get; }
  }

  public delegate void ApplicationStateChangedEventHandler(object sender, OnlineEventArgs e);
  public delegate void CurrentPositionChangedEventHandler(object sender, OnlineEventArgs e);
  public delegate void OnlineVarRefEventHandler(IOnlineVarRef varRef);
  public delegate void OnChangingPreparedValuesEventHandler(IOnlineVarRef varRef);

  public class NoMonitoringValueException : Exception
  {
    public NoMonitoringValueException(string message) : base(message) { }
  }

  public interface IOnlineManager
  {
    IOnlineApplication GetApplication(Guid applicationGuid);
    event ApplicationStateChangedEventHandler ApplicationStateChanged;
    event EventHandler<OnlineEventArgs> AfterApplicationLogin;
    event EventHandler<OnlineEventArgs> AfterApplicationLogout;
    event CurrentPositionChangedEventHandler CurrentPositionChanged;
  }

  public interface IOnlineApplication
  {
    Guid ApplicationGuid { get; }
    bool IsLoggedIn { get; }
    int ApplicationSessionId { get; }
    IOnlineDevice OnlineDevice { get; }
    void AddMonitoringExpression(IMonitoringExpression expression);
    void RemoveMonitoringExpression(IMonitoringExpression expression);
    void WriteVariables(IOnlineVarRef[] varRefs);
  }

  /// <summary>Reads areas directly; the stand-in host does not offer it.</summary>
  public interface IOnlineApplication22 : IOnlineApplication
  {
    byte[] ReadFromArea(int pointerSize, int areaIndex, int offset, int sizeToRead, out int sizeRead);
    ulong GetAreaStartAddress(int pointerSize, int areaIndex);
  }

  /// <summary>An online application that is a core dump rather than a controller.</summary>
  public interface ICustomOnlineApplication : IOnlineApplication { }

  public interface IOnlineDevice
  {
    ITaggedServiceWriter CreateService(long serviceGroup, int command);
    IEnumerable<IServiceTagReader> ExecuteService(ITaggedServiceWriter service);
  }

  public interface IOnlineDevice5 : IOnlineDevice
  {
    bool HasProperty(TargetProperties property);
  }

  public interface IOnlineDevice17 : IOnlineDevice5
  {
    DeviceOperatingMode OperatingMode { get; }
  }

  public interface IOnlineDevice19 : IOnlineDevice17
  {
    bool SendEchoService(bool bMaxPayload, out TimeSpan responseTime, out int maxPayloadSize);
  }

  public interface IDataTagWriter
  {
    void Write(int value);
  }

  public interface ITaggedServiceWriter
  {
    IDataTagWriter AddDataTag(int tagId, ContentAlignment alignment);
  }

  public interface IServiceTagReader
  {
    long TagId { get; }
    uint ReadUInt();
    ulong ReadULong();
  }

  public interface IMonitoringExpression
  {
    IVarRef VarRef { get; }
    IExpression Expression { get; }
    VarRefState State { get; set; }
    byte[] RawValue { get; set; }
    byte[] PreparedRawValue { get; set; }
    object PreparedValue { get; set; }
    DateTime Timestamp { get; }
    bool MonitoringSuspended { get; }
    IOnlineVarRef CreateOnlineVarRef();
    void ReleaseVarRef(IOnlineVarRef onlineVarRef);
  }

  public interface IMonitoringExpression2 : IMonitoringExpression
  {
    bool Reached { get; set; }
  }

  public interface IMonitoringExpression3 : IMonitoringExpression2
  {
    bool HasMonitoringExpressionTag(object key);
    object GetMonitoringExpressionTag(object key);
    void SetMonitoringExpressionTag(object key, object value);
  }

  public interface IOnlineVarRef
  {
    VarRefState State { get; }
    byte[] RawValue { get; }
    object Value { get; }
    object PreparedValue { get; set; }
    DateTime Timestamp { get; }
    bool Forced { get; set; }
    IExpression Expression { get; }
    object Tag { get; set; }
    void SuspendMonitoring();
    void ResumeMonitoring();
    string GetStateMessage();
    void Release();
    event OnlineVarRefEventHandler Changed;
  }

  public interface IOnlineVarRef2 : IOnlineVarRef
  {
    bool Reached { get; }
    bool FlowControl { get; }
    byte[] PreparedRawValue { get; }
  }

  public interface IOnlineVarRef3 : IOnlineVarRef2
  {
    string WatchListExpression { get; set; }
  }

  public interface IOnlineVarRef4 : IOnlineVarRef3
  {
    IMonitoringExpression3 GetMonitoringExpression();
  }

  public interface IOnlineVarRef5 : IOnlineVarRef4
  {
    bool Writeable { get; }
    void SetPreparedRawValue(byte[] byRaw);
  }

  public interface IOnlineVarRef6 : IOnlineVarRef5
  {
    event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;
  }
}
