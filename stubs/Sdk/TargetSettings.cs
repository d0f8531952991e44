// Stand-in for the IDE SDK's target settings (PELTELOR.ElreVia.Core.TargetSettings).
using System;

namespace PELTELOR.ElreVia.Core.TargetSettings
{
  /// <summary>The settings of one device: values by path.</summary>
  public interface ITargetSettings
  {
    string GetValue(string stPath);
  }

  public interface ITargetSettingsCollection
  {
    ITargetSettings GetTargetSettingsById(DeviceIdentification.IDeviceIdentification deviceId);
  }

  public interface ITargetSettingsManager
  {
    ITargetSettingsCollection Settings { get; }
  }

  public interface IRegisteredTargetSetting
  {
    string Path { get; }
    string Documentation { get; }
    object DefaultValue { get; }
    object RecommendedValue { get; }
    Version CompilerVersion { get; }
    Version RuntimeVersion { get; }
    string RequiredRuntimeComponents { get; }
    bool GetBoolValue(ITargetSettings deviceSettings);
    int GetIntValue(ITargetSettings deviceSettings);
    double GetRealValue(ITargetSettings deviceSettings);
    string GetStringValue(ITargetSettings deviceSettings);
    string GetCDATAValue(ITargetSettings deviceSettings);
  }

  public interface ITargetSettingsProvider
  {
    IRegisteredTargetSetting GetSetting(string stPath);
  }

  /// <summary>Marks a component that reads target settings.</summary>
  public interface ITargetSettingsUser { }
}
